/*
 * From the settings state only, a click logs analytics, resets the tutorial and then raises the
 * static OnRestartTutorial event.
 */
using UnityEngine;
using UnityEngine.UI;

public class RestartTutorialButton : MonoBehaviour{

    public delegate void RestartTutorial ();
    public static event RestartTutorial OnRestartTutorial;

    public Button button;

    void Start () {
        button.onClick.AddListener ( Open );
    }

    void Open () {
        if ( StateMachine.Instance.IsCurrentState ( StateMachine.State.Settings ) ) {
            AnalyticsController.instance.TrackButton( "Restart Tutorial" );
            Tutorial.Instance.ResetTutorial ();

            DispatchOnRestartTutorial();
        }
    }

    void DispatchOnRestartTutorial () {
        // Checked for null because the event has no subscribers until a listener adds one.
        if ( OnRestartTutorial != null)
            OnRestartTutorial();
    }
}
