/*
 * Moves the state machine to the terms and conditions state on click, but only from the settings
 * state.
 */
using UnityEngine;
using UnityEngine.UI;

public class OpenTermsAndConditions : MonoBehaviour{

    public Button button;

    void Start () {
        button.onClick.AddListener ( Open );
    }

    void Open () {
        if ( StateMachine.Instance.IsCurrentState ( StateMachine.State.Settings ) ) {
            StateMachine.Instance.ChangeState ( StateMachine.State.TermsAndConditions );
        }
    }

}
