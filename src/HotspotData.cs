using System;

/// <summary>
/// A hotspot of an artefact; the id matches the Hotspot on the artefact's model.
/// </summary>
[Serializable]
public class HotspotData
{
    public string id;
    public HotspotType type;
}
