using UnityEngine;

/// <summary>
/// Settings screen, shown while the state machine is in Settings: it steps aside while a screen
/// opened from it (credits, terms, download all) is on top and shows again when that one returns.
/// </summary>
public class SettingsScreen : MonoBehaviour, IBackButtonResponder {

    public GameObject content;

    protected void Start () {
        StateMachine.OnStateChange += OnStateChange;
    }

    protected void OnDestroy () {
        StateMachine.OnStateChange -= OnStateChange;
    }

    void OnStateChange () {
        bool open = StateMachine.Instance.IsCurrentState (StateMachine.State.Settings);
        if ( open == content.activeSelf )
            return;

        content.SetActive (open);
        if ( open )
            BackButtonController.instance.Push (this);
        else
            BackButtonController.instance.Pop (this);
    }

    public void OnBack () {
        Close ();
    }

    /// <summary>
    /// Settings opens only from the artefact's toolbar, so closing returns there, whichever screens
    /// were opened from it in between.
    /// </summary>
    public void Close () {
        StateMachine.Instance.ChangeState (StateMachine.State.ArtefactExploration);
    }

}
