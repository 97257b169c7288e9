/*
 * Holds app-wide options as 0/1 ints in PlayerPrefs behind a lazily created singleton that
 * survives scene loads. Each setter writes and saves at once, and each getter reads back with its
 * own default: voice over, first visit and music/SFX default to on, the other flags to off, and
 * auto-download to WiFi. The AR and music/SFX setters raise static events, and the auto-download
 * setter stops or restarts asset bundle downloads.
 */
using UnityEngine;


using DG.Tweening;

using AssetBundles;


public class Settings : MonoBehaviour {
    private static Settings instance;
    public delegate void AREnabled(bool allowed);
    public static event AREnabled OnAREnabled;

    public delegate void MusicAndSFXEnabled(bool enabled);

    public static event MusicAndSFXEnabled OnMusicAndSFXEnabled;

    /// <summary>
    /// Unity's overloaded bool test on instance also treats a destroyed instance as missing, so one
    /// is created again.
    /// </summary>
    public static Settings Instance {
        get {
            if (!instance) {

                var go = new GameObject("Settings");
                instance = go.AddComponent<Settings>();
                instance.Init();
                DontDestroyOnLoad(instance);
            }

            return instance;
        }
    }

    private void Init() {
        // Each time the instance is created the axis flag is written back to off, so a value saved
        // in an earlier run is not kept.
        SetGlobeAxisEnabled(false);

        AllowCameraPlugin.OnCameraPermissionFinished += OnCameraPermissionFinished;
    }

    void OnDestroy() {
        AllowCameraPlugin.OnCameraPermissionFinished -= OnCameraPermissionFinished;
    }

    void OnCameraPermissionFinished(bool allowed) {
    }

    //AR
    public void SetAREnabled(bool enabled, bool dispatchEvent = true) {
        int value = 0;
        if (enabled) {
            value = 1;
        }
        PlayerPrefs.SetInt("AREnabled", value);
        PlayerPrefs.Save();

        if (OnAREnabled != null && dispatchEvent) {
            OnAREnabled(IsAREnabled());
        }
    }

    public bool IsAREnabled() {
        bool enabled;
        // A missing key counts as off.
        if (PlayerPrefs.GetInt("AREnabled", 0) == 0) {
            enabled = false;
        } else {
            enabled = true;
        }

        return enabled;
    }

    /// <summary>
    /// The answer comes from the camera plugin each call and is not stored.
    /// </summary>
    public bool IsCameraAccessAllowed() {
        bool allowed = AllowCameraPlugin.Instance.HasCameraPermissions();

        return allowed;
    }

    //AXIS
    public void SetGlobeAxisEnabled(bool enabled) {
        int value = 0;
        if (enabled) {
            value = 1;
        }
        PlayerPrefs.SetInt("GlobeAxisEnabled", value);
        PlayerPrefs.Save();
    }

    public bool IsGlobeAxisEnabled() {
        bool enabled;
        if (PlayerPrefs.GetInt("GlobeAxisEnabled", 0) == 0) {
            enabled = false;
        } else {
            enabled = true;
        }

        return enabled;
    }

    public void SetVoiceOverEnabled(bool enabled) {
        int value = 0;
        if (enabled) {
            value = 1;
        }
        PlayerPrefs.SetInt("VoiceOverEnabled", value);
        PlayerPrefs.Save();
    }

    public bool IsVoiceOverEnabled() {
        bool enabled;
        // Default 1, so voice over counts as on until it is turned off.
        if (PlayerPrefs.GetInt("VoiceOverEnabled", 1) == 0) {
            enabled = false;
        } else {
            enabled = true;
        }

        return enabled;
    }


    public void SetAutoDownloadOption(int option) {
        Debug.Log("AutoDownloadOption " + option);
        PlayerPrefs.SetInt("AutoDownloadOption", option);
        PlayerPrefs.Save();

        // Never stops all downloads; any other option restarts preloading of the asset loader's
        // bundle list.
        if (option == (int)AutoDownloadOption.Never) {
            AssetBundleDownloadManager.instance.StopAllDownloads();
        } else {
            AssetBundleDownloadManager.instance.StartPreloading(AssetLoader.instance.assetBundles, false);
        }
    }

    public int GetAutoDownloadOption() {
        // With no stored value the WiFi option is returned.
        return PlayerPrefs.GetInt("AutoDownloadOption", (int)AutoDownloadOption.WiFi);
    }

    public void SetTutorialDone(bool enabled) {
        int value = 0;
        if (enabled) {
            value = 1;
        }
        PlayerPrefs.SetInt("TutorialDone", value);
        PlayerPrefs.Save();
    }

    public bool IsTutorialDone() {
        bool enabled;
        if (PlayerPrefs.GetInt("TutorialDone", 0) == 0) {
            enabled = false;
        } else {
            enabled = true;
        }

        return enabled;
    }

    public void SetGlobeVisited(bool enabled) {
        int value = 0;

        if (enabled) {
            value = 1;
        }

        PlayerPrefs.SetInt("GlobeVisited", value);
        PlayerPrefs.Save();
    }

    public bool IsGlobeVisited() {
        bool enabled;

        if (PlayerPrefs.GetInt("GlobeVisited", 0) == 0) {
            enabled = false;
        } else {
            enabled = true;
        }

        return enabled;
    }

    public void SetFirstVisit(bool enabled) {
        int value = 0;
        if (enabled) {
            value = 1;
        }

        PlayerPrefs.SetInt("FirstVisit", value);
        PlayerPrefs.Save();
    }

    public bool IsFirstVisit() {
        bool enabled;
        // Default 1, so the first visit counts as true until it is set to false.
        if (PlayerPrefs.GetInt("FirstVisit", 1) == 0) {
            enabled = false;
        } else {
            enabled = true;
        }

        return enabled;
    }

    public void SetAgreedTsAndCs(bool enabled) {
        int value = 0;
        if (enabled) {
            value = 1;
        }

        PlayerPrefs.SetInt("AgreedTsAndCs", value);
        PlayerPrefs.Save();
    }

    public bool HasAgreedTsAndCs() {
        bool enabled;
        if (PlayerPrefs.GetInt("AgreedTsAndCs", 0) == 0) {
            enabled = false;
        } else {
            enabled = true;
        }

        return enabled;
    }

    public void SetMusicAndSFXEnabled(bool enabled) {
        int value = 0;
        if (enabled) {
            value = 1;
        }

        PlayerPrefs.SetInt("MusicAndSFXEnabled", value);
        PlayerPrefs.Save();

        // Listeners are notified on every call, even when the value is unchanged.
        DispatchOnMusicAndSFXEnabled(enabled);
    }

    public bool IsMusicAndSFXEnabled() {
        bool enabled;
        if (PlayerPrefs.GetInt("MusicAndSFXEnabled", 1) == 0) {
            enabled = false;
        } else {
            enabled = true;
        }

        return enabled;
    }

    private void DispatchOnMusicAndSFXEnabled(bool e){
        if(OnMusicAndSFXEnabled != null){
            OnMusicAndSFXEnabled(e);
        }
    }
}
