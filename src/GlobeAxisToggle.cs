/*
 * Switch for the globe axis setting, showing on or off views from the stored value.
 */
using UnityEngine;
using UnityEngine.UI;

public class GlobeAxisToggle : MonoBehaviour {

    public GameObject viewOn;
    public GameObject viewOff;

    public Toggle toggle;

    bool enabledAxis;

    void Awake () {
        UpdateViews ();
    }

    void Start () {
        toggle.onValueChanged.AddListener (Toggle);
    }

    void UpdateViews () {
        enabledAxis = Settings.Instance.IsGlobeAxisEnabled ();
        viewOn.SetActive (enabledAxis);
        viewOff.SetActive (!enabledAxis);
    }

    void Toggle(bool value){
        // Flips the stored value instead of using the switch value, so every change of the switch
        // inverts the setting.
        Settings.Instance.SetGlobeAxisEnabled (!Settings.Instance.IsGlobeAxisEnabled ());
        UpdateViews();
    }

}
