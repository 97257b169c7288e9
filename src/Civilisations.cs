/*
 * Shows a link taken from the app copy table, opens it when the button is clicked, and moves the
 * button when the screen orientation changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class Civilisations : MonoBehaviour{

    public Text textURL;
    public Button button;
    string URL;

    void Start () {
        SetData ();

        button.onClick.AddListener (OpenURL);
        ApplicationController.instance.EventOrientationChanged += HandleEventOrientationChanged;
    }

    void OnDestroy () {
        ApplicationController.instance.EventOrientationChanged -= HandleEventOrientationChanged;
    }

    void HandleEventOrientationChanged () {
        RectTransform t = button.GetComponent<RectTransform> ();
        // In landscape the button sits at x 0, and in portrait at x 90; y is kept.
        if (ScreenUtils.IsLandscape ()) {
            t.anchoredPosition = new Vector3 (0, t.anchoredPosition.y);
        } else {
            t.anchoredPosition = new Vector3 (90, t.anchoredPosition.y);
        }
    }

    public void SetData () {
        string url = URL = GlobalStrings.AppCopy ["SYNOPSIS_CIV_URL"];
        url = url.Replace ("http://", string.Empty);
        url = url.Replace ("https://", string.Empty);

        textURL.text = url;
    }

    private void OpenURL () {
        AnalyticsController.instance.TrackLink ("Civilisations", URL);
        Application.OpenURL (URL);
    }

}
