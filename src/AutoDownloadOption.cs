/// <summary>
/// Saved as its number by Settings; WiFi is the default.
/// </summary>
public enum AutoDownloadOption
{
    Never = 0,
    WiFi = 1,
    Always = 2
}
