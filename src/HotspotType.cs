/// <summary>
/// Stored as its number in the catalogue, so members keep their order.
/// </summary>
public enum HotspotType
{
    Translation,
    Audio,
    Image,
    XRay,
    Restore,
    Zoom,
    Video
}
