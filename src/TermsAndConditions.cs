/*
 * Shows the terms screen in two ways: after the intro video, if the user has not yet agreed, with
 * the buttons array shown and no close button; and from settings, via the TermsAndConditions
 * state, with only the close button. Agreeing stores the choice, raises OnHasAgreed and fades out;
 * disagreeing quits the application. When agreement was already stored, OpenFromOnBoarding raises
 * OnHasAgreed at once without showing anything.
 */
using UnityEngine;

public class TermsAndConditions : MonoBehaviour, IBackButtonResponder
{

    public GameObject content;

    public GameObject landscape;
    public GameObject portrait;

    public GameObject[] buttons;
    public GameObject closeButton;
	private CanvasGroup canvasGroup;

    private bool isOpened;

    LeanTweenType ease = LeanTweenType.easeInOutQuad;
    float speed = 0.2f;

    public delegate void HasAgreed();
    public static event HasAgreed OnHasAgreed;

    protected void Start()
    {
        canvasGroup = content.GetComponent<CanvasGroup>();

        Reset();

        UpdateVisibility();
        ApplicationController.instance.EventOrientationChanged += UpdateVisibility;

        StateMachine.OnStateChange += OnStateChange;
        IntroVideo.OnIntroFinished += OpenFromOnBoarding;
    }

    void UpdateVisibility()
    {
        VisibilityUtils.ToggleVisibility(landscape, ScreenUtils.IsLandscape(), false);
        VisibilityUtils.ToggleVisibility(portrait, !ScreenUtils.IsLandscape(), false);
    }

    protected void OnDestroy()
    {
        ApplicationController.instance.EventOrientationChanged -= UpdateVisibility;
        StateMachine.OnStateChange -= OnStateChange;
        IntroVideo.OnIntroFinished -= OpenFromOnBoarding;
    }

    /// <summary>
    /// Any other state fades the screen out; Close does nothing when it is already hidden.
    /// </summary>
    protected void OnStateChange()
    {
        var state = StateMachine.Instance.currentState;

        switch (state)
        {
            case StateMachine.State.TermsAndConditions:
                OpenFromSettings();
                break;
            default:
                Close();
                break;
        }
    }

    void OpenFromOnBoarding()
    {
        if (!Settings.Instance.HasAgreedTsAndCs())
        {
            foreach (GameObject go in buttons)
            {
                go.SetActive(true);
            }
            closeButton.SetActive(false);

            Open();
        }
        else
        {
            DispatchOnHasAgreed();
        }
    }

    void OpenFromSettings()
    {
        foreach (GameObject go in buttons)
        {
            go.SetActive(false);
        }

        closeButton.SetActive(true);

        Open();
    }

    /// <summary>
    /// Back closes only the screen opened from settings; on first launch, with the close button
    /// hidden, only Agree or Disagree leaves it.
    /// </summary>
    public void OnBack()
    {
        if (closeButton.activeSelf) { Close(); }
    }

    void Open()
    {
        // isOpened is set only when the fade-in ends, so a repeated Open before then restarts the
        // fade.
        if (isOpened) { return; }

        AnalyticsController.instance.TrackScreen("TermsAndConditions");

        // Registers for Back right away, so Back can reach OnBack during the fade-in.
        BackButtonController.instance.Push(this);

        LeanTween.cancel(content);

        content.SetActive(true);
        LeanTween.alphaCanvas(canvasGroup, 1f, speed).setEase(ease).setOnComplete(OnOpen);
    }

    void OnOpen()
    {
        isOpened = true;
    }

    public void Close()
    {
        // Content stays active from Open until OnClose, so a close during the fade-in cancels it.
        if (!content.activeSelf) { return; }

        LeanTween.cancel(content);

        LeanTween.alphaCanvas(canvasGroup, 0f, speed).setEase(ease).setOnComplete(OnClose);
    }

    void OnClose()
    {
        content.SetActive(false);
        isOpened = false;

        // Pops only after the fade-out, and steps the state machine back only if it is still in
        // TermsAndConditions, which is not the case when the close came from a state change.
        BackButtonController.instance.Pop(this);

        if (StateMachine.Instance.IsCurrentState(StateMachine.State.TermsAndConditions))
        {
            StateMachine.Instance.ChangeToPreviousState();
        }
    }

    /// <summary>
    /// Starts hidden at alpha 0 so the first Open fades in from transparent.
    /// </summary>
    void Reset()
    {
        LeanTween.cancel(content);

        canvasGroup.alpha = 0f;

        content.SetActive(false);

        isOpened = false;
    }

    void DispatchOnHasAgreed()
    {
        // The event is null when nothing has subscribed, hence the check.
        if (OnHasAgreed != null) { OnHasAgreed(); }
    }

    public void Agree()
    {
        AnalyticsController.instance.TrackButton("Agree", null);

        Settings.Instance.SetAgreedTsAndCs(true);

        // Listeners hear of the agreement before the fade-out starts.
        DispatchOnHasAgreed();
        Close();
    }

    public void Disagree()
    {
        AnalyticsController.instance.TrackButton("Disagree", null);

        Application.Quit();
    }

}
