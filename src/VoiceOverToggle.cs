/*
 * Switch for the voice-over setting. Awake shows the stored value, and each change is tracked,
 * played as a click, saved, then redrawn from the setting.
 */
using UnityEngine;
using UnityEngine.UI;

public class VoiceOverToggle : MonoBehaviour {

    public GameObject viewOn;
    public GameObject viewOff;

    public Toggle toggle;

    bool isEnabled;

    void Awake () {
        UpdateViews ();
    }

    void Start () {
        toggle.onValueChanged.AddListener (Toggle);
    }

    void UpdateViews () {
        isEnabled = Settings.Instance.IsVoiceOverEnabled ();
        // In Awake this runs before Start adds the listener, so setting the first value does not
        // call Toggle.
        toggle.isOn = isEnabled;
        viewOn.SetActive (isEnabled);
        viewOff.SetActive (!isEnabled);
    }

    void Toggle (bool value) {
        AnalyticsController.instance.TrackOption ("Voice Over", (value) ? "On" : "Off");
        AudioManager.instance.PlaySFX ("settingsToggle");

        Settings.Instance.SetVoiceOverEnabled (value);

        UpdateViews ();
    }

}
