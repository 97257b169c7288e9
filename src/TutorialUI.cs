/*
 * Presents the tutorial on screen as a fading panel with a tip label and skip button, plus a
 * voice-over clip for each step. Start resets everything to invisible, subscribes to tutorial and
 * app state events and, unless the tutorial is done, shows the panel. Once the delayed fade-in
 * finishes, OnShow starts the tutorial. Each tutorial state change cross-fades the tip and skip
 * button and plays the step's clip. Camera, settings and similar screens hide the panel, and a
 * return to exploration shows it again.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialUI : MonoBehaviour
{
    #region DELEGATES
    public delegate void TutorialUIDone();
    /// <summary>
    /// Raised from OnHide after each completed fade-out.
    /// </summary>
    public static event TutorialUIDone OnTutorialUIDone;
    #endregion

    public GameObject content;
    public GameObject tipLabel;
    public GameObject skipButton;
    public TutorialAudio tutorialAudio;

    private RectTransform rectTransform;
    private CanvasGroup canvasGroup;

    /// <summary>
    /// The last clip this component started, so finishing the tutorial stops the voice-over only if
    /// that same clip is still playing.
    /// </summary>
    private AudioClip clipCurrent;

    LeanTweenType ease = LeanTweenType.easeInOutQuad;

    private float fadeSpeedTip = 0.2f;
    private float speed = 0.2f;

    /// <summary>
    /// The panel fades in after delayInit seconds, and each new tip and the skip button after
    /// delayTip seconds.
    /// </summary>
    private float delayInit = 2f;
    private float delayTip = 1f;

    void Start()
    {
        // Must be fetched before Reset, which sets its alpha.
        canvasGroup = content.GetComponent<CanvasGroup>();
        Reset();
        Tutorial.OnStateChange += OnTutorialStateChange;
        Tutorial.OnTutorialFinished += OnTutorialFinished;
        Tutorial.OnTutorialReset += ResetTutorial;
        StateMachine.OnStateChange += OnMainStateChange;

        if(!Settings.Instance.IsTutorialDone())
        {
            InitTutorial();
        }
    }

    void OnDestroy()
    {
        Tutorial.OnStateChange -= OnTutorialStateChange;
        Tutorial.OnTutorialFinished -= OnTutorialFinished;
        Tutorial.OnTutorialReset -= ResetTutorial;
        StateMachine.OnStateChange -= OnMainStateChange;
    }

    void OnMainStateChange()
    {
        if(Settings.Instance.IsTutorialDone()) { return; }
        switch(StateMachine.Instance.currentState)
        {
            case StateMachine.State.ArtefactSynopsis:
            case StateMachine.State.Navigation:
            case StateMachine.State.Camera:
            case StateMachine.State.Settings:
                Hide();
                break;
            case StateMachine.State.ArtefactExploration:
                // Back from camera or synopsis the panel always reappears. Back from settings it
                // reappears only at ToolkitSettings, Globe or Intro, the last being the state
                // ResetTutorial leaves.
                if(StateMachine.Instance.IsPreviousState(StateMachine.State.Camera) ||
                    StateMachine.Instance.IsPreviousState(StateMachine.State.ArtefactSynopsis))
                {
                    Show();
                }
                else if(StateMachine.Instance.IsPreviousState(StateMachine.State.Settings))
                {
                    if(Tutorial.Instance.IsCurrentState(Tutorial.State.Globe) || Tutorial.Instance.IsCurrentState(Tutorial.State.ToolkitSettings))
                    {
                        Show();
                    }
                    else if(Tutorial.Instance.IsCurrentState(Tutorial.State.Intro))
                    {
                        Show();
                    }
                }
                break;
            case StateMachine.State.Off:
                if(StateMachine.Instance.IsPreviousState(StateMachine.State.Settings))
                {
                    if(Tutorial.Instance.IsCurrentState(Tutorial.State.Intro))
                    {
                        Show();
                    }
                }
            break;
        }
    }

    void OnTutorialStateChange()
    {
        TransitionTip();
        TransitionAudio();
    }

    #region PUBLIC
    public void InitTutorial()
    {
        Text text = tipLabel.GetComponent<Text>();
        // Cleared so the first TransitionTip sees different text and fades the Intro tip in.
        text.text = "";
        Show();
    }

    public void ResetTutorial()
    {
        Reset();
    }

    void OnTutorialFinished()
    {
        // Stops playback only when the voice-over manager is still playing this component's clip,
        // leaving other audio alone.
        if(clipCurrent != null && 
            VoiceOverManager.instance.current == clipCurrent &&
            VoiceOverManager.instance.isPlaying)
        {
            VoiceOverManager.instance.Stop();
        }
        Hide();
    }

    public void Show()
    {
        // Cancelling first lets Show interrupt a running Hide, whose OnHide would otherwise
        // deactivate the panel after it fades in.
        LeanTween.cancel(content);
        content.SetActive(true);
        LeanTween.alphaCanvas(canvasGroup, 1, speed).setDelay(delayInit).setEase(ease).setOnComplete(OnShow);
    }

    void OnShow()
    {
        // StartTutorial at Intro only starts the timer and raises no OnStateChange, so the first
        // tip and clip are pushed here by hand.
        if(Tutorial.Instance.IsCurrentState(Tutorial.State.Intro))
        {
            Tutorial.Instance.StartTutorial();
            OnTutorialStateChange();
        }
    }

    public void Hide()
    {
        LeanTween.cancel(content);
        // The panel stays active until the fade completes; OnHide then deactivates it.
        LeanTween.alphaCanvas(canvasGroup, 0, speed).setEase(ease).setOnComplete(OnHide);
    }

    void OnHide()
    {
        content.SetActive(false);
        DispatchOnTutorialUIDone();
    }

    void Reset()
    {
        Text labelText = tipLabel.GetComponent<Text>();
        labelText.text = "";
        LeanTween.cancel(content);
        canvasGroup.alpha = 0;
        content.SetActive(false);

        LeanTween.cancel(tipLabel);
        RectTransform tipRect = tipLabel.GetComponent<RectTransform>();
        // Zero-length tweens make the tip text and skip button fully transparent at once.
        LeanTween.alphaText(tipRect, 0, 0);

        LeanTween.cancel(skipButton);
        CanvasGroup skipGroup = skipButton.GetComponent<CanvasGroup>();
        LeanTween.alphaCanvas(skipGroup, 0, 0);
    }
    #endregion

    #region TIP
    void TransitionTip()
    {
        // Skipped when the text would not change, so states that share a tip do not replay the
        // fade or the skip button.
        if(!ShouldUpdateTip()) { return; }

        HideSkip();
        LeanTween.cancel(tipLabel);
        RectTransform rectTransform = tipLabel.GetComponent<RectTransform>();
        // Fades out in 0.22 s (1.1 x fadeSpeedTip), then swaps the text and fades tip and skip
        // button back in after delayTip. The text is read when the fade-out ends, so a quick run
        // of states shows only the one current at that moment. Each new call cancels the previous
        // fade and its callback.
        LeanTween.alphaText(rectTransform, 0f, fadeSpeedTip * 1.1f).setOnComplete(()=>{
            UpdateTip();
            ShowTip();
            ShowSkip();
        });
    }

    bool ShouldUpdateTip()
    {
        Text labelText = tipLabel.GetComponent<Text>();
        string newTip = GetTip();
        if(newTip == labelText.text)
        {
            return false;
        }
        return true;
    }

    void UpdateTip()
    {
        Text labelText = tipLabel.GetComponent<Text>();
        labelText.text = GetTip();
    }

    string GetTip()
    {
        return Tutorial.Instance.GetTip();
    }

    void ShowTip()
    {
        LeanTween.cancel(tipLabel);
        RectTransform rectTransform = tipLabel.GetComponent<RectTransform>();
        LeanTween.alphaText(rectTransform, 1, fadeSpeedTip).setDelay(delayTip);
    }

    void HideTip()
    {
        LeanTween.cancel(tipLabel);
        RectTransform rectTransform = tipLabel.GetComponent<RectTransform>();
        LeanTween.alphaText(rectTransform, 0, fadeSpeedTip);
    }

    void DispatchOnTutorialUIDone()
    {
        if (OnTutorialUIDone != null) 
        { 
            OnTutorialUIDone();
        }
    }

    public void SkipTutorial()
    {
        // The dialog returns the pressed label, which the callback compares with the Yes text; any
        // other answer leaves the tutorial running. StopTutorial then raises OnTutorialFinished,
        // which hides this panel.
        NativeDialogs.Instance.ShowMessageBox(GlobalStrings.AppCopy["TUTORIAL_SKIP_PROMPT"], string.Empty,
            new string[] { GlobalStrings.AppCopy["TUTORIAL_SKIP_PROMPT_NO"], GlobalStrings.AppCopy["TUTORIAL_SKIP_PROMPT_YES"] },
            false, (string button) =>
            {
                if(button == GlobalStrings.AppCopy["TUTORIAL_SKIP_PROMPT_YES"])
                {
                    Tutorial.Instance.StopTutorial();
                }
            }
        );
    }
    #endregion

    #region AUDIO
    void TransitionAudio()
    {
        if(tutorialAudio == null) { return; }

        AudioClip clip = tutorialAudio.GetAudioClip();
        if(clip != null)
        {
            // A null clip, as for the silent spotlight steps, leaves clipCurrent untouched and
            // starts nothing.
            clipCurrent = clip;
            VoiceOverManager.instance.Play(clip, false);
        }
    }
    #endregion

    #region SKIP
    void ShowSkip()
    {
        LeanTween.cancel(skipButton);
        CanvasGroup cGroup = skipButton.GetComponent<CanvasGroup>();
        LeanTween.alphaCanvas(cGroup, 1, fadeSpeedTip).setDelay(delayTip);
    }

    void HideSkip()
    {
        LeanTween.cancel(skipButton);
        CanvasGroup cGroup = skipButton.GetComponent<CanvasGroup>();
        LeanTween.alphaCanvas(cGroup, 0, fadeSpeedTip);
    }
    #endregion
}
