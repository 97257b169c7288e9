using System;

/// <summary>
/// Where an artefact comes from, in degrees.
/// </summary>
[Serializable]
public class LocationData
{
    public float latitude;
    public float longitude;
}
