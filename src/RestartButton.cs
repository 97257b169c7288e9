/*
 * Asks for confirmation in a native dialog before clearing user progress, logging the click, the
 * confirmation and the cancellation with analytics.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;


public class RestartButton : MonoBehaviour{

    public Button button;

    void Start () {
        button.onClick.AddListener (Restart);
    }

    void Restart () {
        AnalyticsController.instance.TrackButton ("App Restart");

        string[] options = new string[]{ GlobalStrings.AppCopy ["SETTINGS_RESTART_PROMPT_NO"], GlobalStrings.AppCopy ["SETTINGS_RESTART_PROMPT_YES"] };

        NativeDialogs.Instance.ShowMessageBox (GlobalStrings.AppCopy ["SETTINGS_RESTART_PROMPT"], string.Empty, options, false, delegate(string button) {
            // The answer is matched by its text, so the yes and no copy strings must differ; any
            // other answer counts as cancelled.
            if (button == GlobalStrings.AppCopy ["SETTINGS_RESTART_PROMPT_YES"]) {
                AnalyticsController.instance.TrackButton ("App Restart Confirmed");
                UserProgress.instance.Clear ();

                // The tutorial is reset only if it was finished.
                if (Settings.Instance.IsTutorialDone ()) {
                    Tutorial.Instance.ResetTutorial ();
                }
            } else {
                AnalyticsController.instance.TrackButton ("App Restart Cancelled");
            }
        });
    }

}
