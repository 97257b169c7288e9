/*
 * Records which artefact and hotspot ids the user has visited and keeps them in PlayerPrefs as
 * JSON beside a version number. Load runs in Awake; each visit or clear rewrites the whole
 * history. Queries return false while no history is loaded, and visits are ignored then.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class UserProgress : Singleton<UserProgress> {
    public delegate void ClearedUserProgress();
    public event ClearedUserProgress OnClearedUserProgress;

    public delegate void VisitedHotspot(string id);
    public event VisitedHotspot OnVisitedHotspot;

    [Serializable]
    private class UserHistory {
        [SerializeField]
        private List<string> _visitedArtefacts = new List<string>();

        [SerializeField]
        private List<string> _visitedHotspots = new List<string>();

        public bool HasVisitedArtefact(string id) {
            return _visitedArtefacts.Contains(id);
        }

        public bool HasVisitedHotspot(string id) {
            return _visitedHotspots.Contains(id);
        }

        public void VisitArtefact(string id) {
            // Repeat visits are ignored, so each id appears at most once.
            if (!_visitedArtefacts.Contains(id)) {
                _visitedArtefacts.Add(id);
            }
        }

        public void VisitHotspot(string id) {
            if (!_visitedHotspots.Contains(id)) {
                _visitedHotspots.Add(id);
            }
        }
    }

    private const string KEY_VERSION = "userHistorySerializedVersion";
    private const string KEY_HISTORY = "userHistory";
    private const int CURRENT_VERSION = 1;

    private UserHistory _history;

    protected override void Awake() {
        base.Awake();
        Load();
    }

    public bool HasVisitedArtefact(string id) {
        return (_history != null) && _history.HasVisitedArtefact(id);
    }

    public bool HasVisitedHotspot(string id) {
        return (_history != null) && _history.HasVisitedHotspot(id);
    }

    public void VisitArtefact(string id) {
        // Null or empty ids are ignored and nothing is saved.
        if ((_history == null) || string.IsNullOrEmpty(id)) {
            return;
        }

        _history.VisitArtefact(id);
        Save();
    }

    public void VisitHotspot(string id) {
        if ((_history == null) || string.IsNullOrEmpty(id)) {
            return;
        }

        _history.VisitHotspot(id);
        Save();

        // The event fires on every visit call, including repeat visits to an id already stored.
        if (OnVisitedHotspot != null) {
            OnVisitedHotspot(id);
        }
    }

    public void Clear() {
        // Replaces the history with an empty one and saves it at once.
        _history = new UserHistory();
        Save();

        if (OnClearedUserProgress != null) {
            OnClearedUserProgress();
        }
    }

    public void Load() {
        if (PlayerPrefs.HasKey(KEY_HISTORY)) {
            try {
                // A missing version key reads as 0; a mismatch only logs a warning and the data is
                // still parsed.
                int version = (PlayerPrefs.HasKey(KEY_VERSION)) ? PlayerPrefs.GetInt(KEY_VERSION) : 0;
                string serializedData = PlayerPrefs.GetString(KEY_HISTORY);
                if (version != CURRENT_VERSION) {
                    Debug.LogWarningFormat("Version mismatch, expected:{0} got:{1}", CURRENT_VERSION, version);
                }

                _history = JsonUtility.FromJson<UserHistory>(serializedData);
            } catch (Exception e) {
                // Data that fails to parse is logged and replaced by an empty history, which is
                // written out on the next save.
                Debug.LogException(e);
                _history = new UserHistory();
            }
        } else {
            _history = new UserHistory();
        }
    }

    public void Save() {
        string serializedData = JsonUtility.ToJson(_history);
        // The version is written with each save, so a later Load sees the current version.
        PlayerPrefs.SetInt(KEY_VERSION, CURRENT_VERSION);
        PlayerPrefs.SetString(KEY_HISTORY, serializedData);
        PlayerPrefs.Save();
    }
}
