/*
 * One switch of a group, each bound to one AutoDownloadOption, showing on when the stored option
 * equals its own. Update re-reads the setting every frame and sets the switch, so each switch
 * follows a choice made on any other.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoDownloadToggle : MonoBehaviour{

    public GameObject viewOn;
    public GameObject viewOff;

    public AutoDownloadOption option;
    public Toggle toggle;

    int savedOption = (int)AutoDownloadOption.WiFi;

    void Update(){
        UpdateViews (true);
    }

    void Start () {
        toggle.onValueChanged.AddListener (Toggle);
    }

    void UpdateViews (bool setToggle = false) {
        savedOption = Settings.Instance.GetAutoDownloadOption ();
        if (savedOption == (int)option) {
            if (setToggle)
                toggle.isOn = true;
            viewOn.SetActive (true);
            viewOff.SetActive (false);
        } else {
            if (setToggle)
                toggle.isOn = false;
            viewOn.SetActive (false);
            viewOff.SetActive (true);
        }
    }

    void Toggle (bool value) {
        // Only turning on to a different option saves; turning off just redraws, and the next
        // Update turns the switch back on if its option is still the stored one.
        if (value && (int)option != savedOption) {
            AnalyticsController.instance.TrackOption ("Auto Download", option.ToString ());
            Settings.Instance.SetAutoDownloadOption ((int)option);
            AudioManager.instance.PlaySFX ("settingsOption");
        }

        UpdateViews ();
    }

}
