using System;

/// <summary>
/// One catalogue entry, loaded with JsonUtility. The loaded instances are shared, so callers
/// compare them by reference.
/// </summary>
[Serializable]
public class ArtefactData
{
    public string id;
    public string title;
    public string date;
    public string origin;
    public string materials;
    public string dimensions;
    public string museumName;
    public string museumURL;
    public string museumInfo;
    public string description;
    /// <summary>
    /// Null shows the default copyright line; empty shows none.
    /// </summary>
    public string modelCopyright;
    /// <summary>
    /// Index of its episode in AssetLoader.GetEpisodeDataList, set by AssetLoader.
    /// </summary>
    public int episode;
    public HotspotData[] hotspots;
    public LocationData locationData;
}
