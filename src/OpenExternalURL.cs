/*
 * On click, opens the URL set on this component and logs its link name; an empty or null URL does
 * nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class OpenExternalURL : MonoBehaviour {

    public string linkName;
    public Button button;
    public string URL;

    void Start () {
        button.onClick.AddListener (OpenURL);
    }

    private void OpenURL () {
        if (!string.IsNullOrEmpty (URL)) {
            AnalyticsController.instance.TrackLink (linkName, URL);
            Application.OpenURL (URL);
        }
    }

}
