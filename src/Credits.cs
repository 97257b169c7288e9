using UnityEngine;

/// <summary>
/// Credits screen, opened and closed by the state machine, with separate landscape and portrait
/// layouts.
/// </summary>
public class Credits : MonoBehaviour, IBackButtonResponder {

    public GameObject content;
    public GameObject landscape;
    public GameObject portrait;

    CanvasGroup canvasGroup;

    bool isOpened;

    LeanTweenType ease = LeanTweenType.easeInOutQuad;
    float speed = 0.2f;

    protected void Start () {
        canvasGroup = content.GetComponent <CanvasGroup> ();
        Reset ();

        UpdateVisibility ();

        ApplicationController.instance.EventOrientationChanged += UpdateVisibility;
        StateMachine.OnStateChange += OnStateChange;
    }

    void UpdateVisibility () {
        VisibilityUtils.ToggleVisibility (landscape, ScreenUtils.IsLandscape (), false);
        VisibilityUtils.ToggleVisibility (portrait, !ScreenUtils.IsLandscape (), false);
    }

    protected void OnDestroy () {
        ApplicationController.instance.EventOrientationChanged -= UpdateVisibility;
        StateMachine.OnStateChange -= OnStateChange;
    }

    /// <summary>
    /// Any state other than Credits closes the screen.
    /// </summary>
    protected void OnStateChange () {
        switch ( StateMachine.Instance.currentState ) {
            case StateMachine.State.Credits:
                Open ();
                break;
            default:
                Close ();
                break;
        }
    }

    /// <summary>
    /// isOpened becomes true only when the fade-in ends, so a second call during the fade pushes to
    /// the back stack again.
    /// </summary>
    public void Open () {
        if ( isOpened )
            return;

        BackButtonController.instance.Push ( this );
        AnalyticsController.instance.TrackScreen ("Credits");

        LeanTween.cancel ( content );
        content.SetActive ( true );
        LeanTween.alphaCanvas (canvasGroup, 1.0f, speed).setEase (ease).setOnComplete (OnOpen);
    }

    void OnOpen () {
        isOpened = true;
    }

    public void OnBack () {
        Close ();
    }

    /// <summary>
    /// Content stays active from Open until OnClose, so a close during the fade-in cancels it.
    /// </summary>
    public void Close () {
        if ( !content.activeSelf )
            return;

        LeanTween.cancel ( content );
        LeanTween.alphaCanvas (canvasGroup, 0.0f, speed).setEase ( ease ).setOnComplete (OnClose);
    }

    /// <summary>
    /// Steps back only if still in Credits, so a close caused by another state change does not undo
    /// it; that change comes back through OnStateChange, where Close returns early because the
    /// content is already hidden.
    /// </summary>
    void OnClose () {
        content.SetActive ( false );
        isOpened = false;
        BackButtonController.instance.Pop ( this );
        if ( StateMachine.Instance.IsCurrentState ( StateMachine.State.Credits ) )
            StateMachine.Instance.ChangeToPreviousState ();
    }

    void Reset () {
        LeanTween.cancel ( content );
        canvasGroup.alpha = 0.0f;
        content.SetActive ( false );
        isOpened = false;
    }

}
