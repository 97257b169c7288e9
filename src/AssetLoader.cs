using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AssetBundles;

/// <summary>
/// Holds the artefact catalogue and loads artefact models out of their asset bundles
/// ("artefacts/&lt;id&gt;"). Starts the download manager on Start.
/// </summary>
public class AssetLoader : Singleton<AssetLoader>
{
    public delegate void LoadStartEvent(ArtefactData data, AssetBundleLoadAssetOperation operation);

    /// <summary> Raised when a model starts loading; data is null for the globe. </summary>
    public event LoadStartEvent EventLoadStart;

    /// <summary> The content server; the platform folder is appended to it. </summary>
    public string remoteURL;

    [Serializable]
    private class Catalogue
    {
        public List<EpisodeData> episodes = new List<EpisodeData>();
    }

    private List<EpisodeData> _episodes;
    private bool _initialising;
    private Action<bool> _onInit;

    public bool IsLoaded { get; private set; }
    /// <summary> Every bundle the manifest lists. </summary>
    public string[] assetBundles { get; private set; }
    /// <summary> The data of the model loaded last; null for the globe. </summary>
    public ArtefactData current { get; private set; }

    public static string GetOfflineDataPath()
    {
        return Application.persistentDataPath;
    }

    protected override void Awake()
    {
        base.Awake();
        TextAsset text = Resources.Load("Catalogue") as TextAsset;
        _episodes = JsonUtility.FromJson<Catalogue>(text.text).episodes;
        for (int i = 0; i < _episodes.Count; i++)
        {
            foreach (ArtefactData artefact in _episodes[i].artefacts)
                artefact.episode = i;
        }
    }

    void Start()
    {
        Init(null);
    }

    /// <summary> Loads the manifest; may be called again after a failure. </summary>
    public void Init(Action<bool> onComplete)
    {
        if (IsLoaded)
        {
            if (onComplete != null)
                onComplete(true);
            return;
        }
        _onInit += onComplete;
        if (_initialising)
            return;
        _initialising = true;

        AssetBundleDownloadManager manager = AssetBundleDownloadManager.instance;
        if (manager.IsDone && manager.Success)
            OnManagerInit(true);
        else
            manager.Init(remoteURL, OnManagerInit);
    }

    void OnManagerInit(bool success)
    {
        _initialising = false;
        if (success)
        {
            assetBundles = AssetBundleDownloadManager.instance.manifest.GetAllAssetBundles();
            IsLoaded = true;
        }
        Action<bool> callbacks = _onInit;
        _onInit = null;
        if (callbacks != null)
            callbacks(success);
        if (success)
            AssetBundleDownloadManager.instance.StartPreloading(assetBundles);
    }

    public void LoadArtefact(string id, Transform parent, Action<bool, Artefact> onComplete)
    {
        StartCoroutine(RoutineLoadArtefact(id, parent, onComplete));
    }

    IEnumerator RoutineLoadArtefact(string id, Transform parent, Action<bool, Artefact> onComplete)
    {
        while (!IsLoaded)
            yield return null;

        AssetBundleLoadAssetOperation operation = AssetBundleManager.LoadAssetAsync("artefacts/" + id, id, typeof(GameObject));
        current = GetArtefactDataForID(id);
        if (EventLoadStart != null)
            EventLoadStart(current, operation);
        yield return operation;

        GameObject prefab = operation.GetAsset<GameObject>();
        Artefact artefact = (prefab != null) ? Instantiate(prefab, parent).GetComponent<Artefact>() : null;
        if (artefact == null)
        {
            Debug.LogErrorFormat("[AssetLoader] Failed to load artefact {0}", id);
            yield break;
        }
        onComplete(true, artefact);
    }

    public void UnloadArtefact(string id)
    {
        AssetBundleManager.UnloadAssetBundle("artefacts/" + id);
    }

    /// <summary> Null for ids not in the catalogue, such as the globe. </summary>
    public ArtefactData GetArtefactDataForID(string id)
    {
        foreach (EpisodeData episode in _episodes)
        {
            foreach (ArtefactData artefact in episode.artefacts)
            {
                if (artefact.id == id)
                    return artefact;
            }
        }
        return null;
    }

    public List<EpisodeData> GetEpisodeDataList()
    {
        return _episodes;
    }

    public EpisodeData GetEpisodeAt(int index)
    {
        return _episodes[index];
    }
}
