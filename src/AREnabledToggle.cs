/*
 * Keeps an AR switch and its on and off views in step with the stored AR setting, and hides all
 * three while camera access is not allowed. Turning the switch on asks the application controller
 * for an AR support check, and the setting is saved only from that check's callback; turning it
 * off goes straight to the same callback with false. Changes to the setting come back through the
 * OnAREnabled event and redraw the views.
 */
using UnityEngine;
using UnityEngine.UI;

public class AREnabledToggle : MonoBehaviour {

    public GameObject viewOn;
    public GameObject viewOff;

    public Toggle toggle;

    bool enabledAR;

    void Awake () {
        Settings.OnAREnabled += OnAREnabled;
        UpdateViews (true);
    }

    void OnEnable () {
        UpdateViews (true);
    }

    void Start () {
        toggle.onValueChanged.AddListener (Toggle);
    }

    void OnDestroy () {
        Settings.OnAREnabled -= OnAREnabled;
    }

	void OnAREnabled(bool allowed) {
		UpdateViews ();
	}

    void UpdateViews (bool force = false) {
        if (!Settings.Instance.IsCameraAccessAllowed()) {
            viewOn.SetActive (false);
            viewOff.SetActive (false);
            toggle.gameObject.SetActive(false);
            return;
        }

        enabledAR = Settings.Instance.IsAREnabled ();
        toggle.isOn = enabledAR;

        viewOn.SetActive (enabledAR);
        viewOff.SetActive (!enabledAR);

        toggle.gameObject.SetActive (true);
    }

    void Toggle (bool value) {
        AnalyticsController.instance.TrackOption ("Allow AR", (value) ? "On" : "Off");
        AudioManager.instance.PlaySFX ("settingsToggle");

        if (value) {
            ApplicationController.instance.CheckARCoreSupport (true, HandleARCoreCheck);
        } else {
            HandleARCoreCheck (false);
        }
    }

    void HandleARCoreCheck (bool isAREnabled) {
        // Saves only when the result differs from the stored value, so a false result while AR is
        // already off changes nothing.
        if (isAREnabled != Settings.Instance.IsAREnabled ()) {
            Settings.Instance.SetAREnabled (isAREnabled, true);
        }
    }
}
