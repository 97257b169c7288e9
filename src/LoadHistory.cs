/// <summary>
/// The artefacts shown, so navigation can return to the one viewed before the globe.
/// </summary>
public class LoadHistory
{
    public static readonly LoadHistory Instance = new LoadHistory();

    private string _latestId;
    private ArtefactData _latestData;
    private ArtefactData _previousData;

    /// <summary>
    /// Data is null for the globe. Showing the latest one again adds no entry.
    /// </summary>
    public void AddNewArtefactWithData(string id, ArtefactData data)
    {
        if (id == _latestId)
        {
            return;
        }
        _previousData = _latestData;
        _latestId = id;
        _latestData = data;
    }

    /// <summary>
    /// The data of the one shown before the latest; null if there was none or it was the globe.
    /// </summary>
    public ArtefactData GetPreviousData()
    {
        return _previousData;
    }
}
