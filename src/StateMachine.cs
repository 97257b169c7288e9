/*
 * Keeps the app's current and previous state in a lazily created singleton that survives scene
 * loads, and raises a static event after each change. Only one step of history is kept, so
 * listeners read currentState and previousState from Instance to see where the app came from.
 */
using UnityEngine;

public class StateMachine : MonoBehaviour {
    private static StateMachine instance;
    /// <summary>
    /// The numeric values are given explicitly, so each member's number stays fixed even if members
    /// are reordered.
    /// </summary>
    public enum State : int {
        Off = 0,
        OnBoarding = 1,
        SurfaceDetection = 2,
        SurfaceDetected = 3,
        ArtefactPreview = 4,
        ArtefactPreviewReposition = 5,
        ArtefactPlaced = 6,
        ArtefactReposition = 7,
        ArtefactRepositionNoAR = 8,
        ArtefactRepositionVertical = 9,
        ArtefactReload = 10,
        ArtefactInfo = 11,
        ArtefactExploration = 12,
        ArtefactSynopsis = 13,
        Navigation = 14,
        Video = 15,
        Camera = 16,
        Settings = 17,
        XRay = 18,
        Restoration = 19,
        Credits = 20,
        TermsAndConditions = 21,
        DownloadAll = 22,
    }

    public delegate void StateChange();
    public static event StateChange OnStateChange;
    public State currentState { get; private set; }
    public State previousState { get; private set; }

    public static StateMachine Instance {
        get {
            if (!instance) {
                GameObject go = new GameObject("StateMachine");
                instance = go.AddComponent<StateMachine>();

                instance.Init();

                DontDestroyOnLoad(instance);
            }

            return instance;
        }
    }

    private void Init() {
        // Starting with Off as the previous state keeps ChangeToPreviousState from moving before
        // the first change.
        currentState = State.OnBoarding;
        previousState = State.Off;
    }

    public void ChangeState(State newState) {
        // There is no equality check: setting the current state again still raises the event and
        // makes previousState equal to currentState.
        previousState = currentState;
        currentState = newState;
        DispatchOnStateChange();
    }

    /// <summary>
    /// After A then B, this returns to A with previous B, so calling it twice toggles between them.
    /// </summary>
    public void ChangeToPreviousState() {
        if (previousState != State.Off)
            ChangeState(previousState);
    }

    public bool IsCurrentState(State state) {
        if (currentState == state)
            return true;

        return false;
    }

    public bool IsPreviousState(State state) {
        if (previousState == state)
            return true;

        return false;
    }

    /// <summary>
    /// The event carries no arguments; listeners query Instance for the new state.
    /// </summary>
    private void DispatchOnStateChange() {
        if (OnStateChange != null) {
            OnStateChange();
        }
    }
}
