/*
 * Shows a title card with the artefact's title, chapter, origin, date and its place in the
 * episode, and drives the state machine between placing, info and exploration. After a placement
 * it queues a short delayed switch to ArtefactInfo, or after a reposition to ArtefactExploration
 * or Navigation; entering ArtefactInfo fades the card in. Once shown it either waits for the close
 * button when the accessibility manager is on, or hides itself after displayTime seconds; hiding
 * moves on to ArtefactExploration unless the synopsis or surface detection took over. Globe
 * artefacts skip the card and go to Navigation.
 */
using UnityEngine;
using UnityEngine.UI;

public class TitleCard : MonoBehaviour, IBackButtonResponder
{
    public Text title;
    public Text chapter;
    public Text date;
    public Text originLandscape;
    public Text originPortrait;
    public Text countLandscape;
    public Text countPortrait;
    public GameObject spacerPortrait1;
    public GameObject spacerPortrait2;

    public GameObject close;

    private float openDelay = 0f;

    [SerializeField] private RectTransform rectTransform;
    [SerializeField] private CanvasGroup canvasGroup;

    /// <summary>
    /// speed is the fade duration in seconds and displayTime how long the card stays before
    /// Autohide fades it, e.g. 0.15 in, 4.5 shown, 0.15 out.
    /// </summary>
    private float speed = 0.15f;
    private float displayTime = 4.5f;

    private bool shouldShowTitleCard;
    /// <summary>
    /// Set on entering a reposition state so the next ArtefactPlaced skips the card; cleared by
    /// ArtefactReload or by that placement.
    /// </summary>
    private bool isRepositioning;

    void Start()
    {
        close.gameObject.SetActive(false);

        ArtefactLoader.OnArtefactLoaded += OnArtefactLoaded;
        StateMachine.OnStateChange += OnStateChange;
        ScaleUI.OnArtefactScaleStart += OnArtefactScaleStart;

        Reset();

        UpdateVisibility();
        ApplicationController.instance.EventOrientationChanged += HandleEventOrientationChanged;
    }

    void UpdateVisibility()
    {
        VisibilityUtils.ToggleVisibility(originPortrait.gameObject, !ScreenUtils.IsLandscape());
        VisibilityUtils.ToggleVisibility(originLandscape.gameObject, ScreenUtils.IsLandscape());

        VisibilityUtils.ToggleVisibility(countPortrait.gameObject, !ScreenUtils.IsLandscape(), false);
        VisibilityUtils.ToggleVisibility(countLandscape.gameObject, ScreenUtils.IsLandscape(), false);

        VisibilityUtils.ToggleVisibility(spacerPortrait1, !ScreenUtils.IsLandscape(), false);
        VisibilityUtils.ToggleVisibility(spacerPortrait2, !ScreenUtils.IsLandscape(), false);
    }

    void OnDestroy()
    {
        ApplicationController.instance.EventOrientationChanged -= HandleEventOrientationChanged;
        ArtefactLoader.OnArtefactLoaded -= OnArtefactLoaded;
        StateMachine.OnStateChange -= OnStateChange;
        ScaleUI.OnArtefactScaleStart -= OnArtefactScaleStart;
    }

    void HandleEventOrientationChanged ()
    {
        UpdateVisibility ();
    }
        
    void OnStateChange()
    {
        var state = StateMachine.Instance.currentState;

        // Autohide logic needs to happen after the tutorial has run
        if (!Settings.Instance.IsTutorialDone())
        {
            // Until the tutorial is done, placement goes straight to exploration and every other
            // state is ignored here.
            if(StateMachine.Instance.IsCurrentState(StateMachine.State.ArtefactPlaced))
            {
                // Invoke runs the change a moment later, on a later frame, so it does not happen
                // inside the current state-change notification.
                Invoke("SetExploreState", 0.01f);
            }

            return;
        }

        switch (state)
        {
            case StateMachine.State.ArtefactReposition:
            case StateMachine.State.ArtefactRepositionNoAR:
                isRepositioning = true;
                break;

            case StateMachine.State.ArtefactReload:
                isRepositioning = false;
                break;

            case StateMachine.State.ArtefactPlaced:
                if (isRepositioning)
                {
                    isRepositioning = false;

                    // After a reposition the card is not shown again: globes go to Navigation,
                    // other artefacts back to exploration.
                    if (!shouldShowTitleCard)
                    {
                        Invoke("SetNavigationState", 0.01f);
                    }
                    else
                    {
                        Invoke("SetExploreState", 0.01f);
                    }
                }
                else
                {
                    // A fresh placement shows the card via ArtefactInfo, whose case below calls
                    // Show; for globes Show goes on to Navigation.
                    Invoke("SetInfoState", 0.01f);
                }
                break;

            case StateMachine.State.ArtefactInfo:
                Show();
                break;

            case StateMachine.State.ArtefactSynopsis:
                Hide();
                break;
            case StateMachine.State.SurfaceDetection:
                // Drops any pending delayed state change and the autohide timer before hiding.
                CancelInvoke();
                LeanTween.cancel(gameObject);
                Hide();
                break;
        }
    }

    void SetInfoState()
    {
        StateMachine.Instance.ChangeState(StateMachine.State.ArtefactInfo);
    }

    void SetExploreState()
    {
        StateMachine.Instance.ChangeState(StateMachine.State.ArtefactExploration);
    }

    void SetNavigationState()
    {
        StateMachine.Instance.ChangeState(StateMachine.State.Navigation);
    }

    void OnArtefactLoaded(Artefact artefact)
    {
        shouldShowTitleCard = !artefact.isGlobe;

        // For globes the texts keep the previous artefact's values, since Show returns before
        // displaying them.
        if(shouldShowTitleCard)
        {
            EpisodeData episodeData = AssetLoader.instance.GetEpisodeAt(artefact.artefactData.episode);
            title.text = artefact.artefactData.title.ToUpper();
            chapter.text = episodeData.title;

            SetOriginText(artefact.artefactData.origin);
            SetDateText(artefact.artefactData.date);
            SetArtefactCount(artefact, episodeData);

            UpdateVisibility();
        }
    }

    void SetOriginText(string text)
    {
        // Only the landscape origin is toggled active; the portrait one is cleared but its
        // visibility is left to UpdateVisibility.
        if(string.IsNullOrEmpty(text))
        {
            originLandscape.gameObject.SetActive(false);
            originLandscape.text = originPortrait.text = string.Empty;
        }
        else
        {
            originLandscape.gameObject.SetActive(true);
            originLandscape.text = originPortrait.text = GlobalStrings.AppCopy["ARTEFACT_ORIGIN_PREFIX"] + " " + text;
        }
    }

    void SetDateText(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            date.gameObject.SetActive(false);
            date.text = string.Empty;
        }
        else
        {
            date.gameObject.SetActive(true);
            date.text = GlobalStrings.AppCopy["ARTEFACT_DATE_PREFIX"] + " " + text;
        }
    }

    void SetArtefactCount(Artefact artefact, EpisodeData episode)
    {
        int artefactIndex = 0;
		int totalArtefacts = episode.artefacts.Length;

		// Finds the position by == match in the episode list; with no match the index stays 0 and
		// the card reads as the first, e.g. index 2 of 6 gives 3 and 6.
		for(int i = 0; i < episode.artefacts.Length; i++)
		{
			if (artefact.artefactData == episode.artefacts[i])
			{  
				artefactIndex = i;
				break;
			}
		}

        string text = string.Format(GlobalStrings.AppCopy["ARTEFACT_COUNT"], artefactIndex + 1, totalArtefacts);
        countPortrait.text  = text;
        countLandscape.text = text;
    }

    public void Show()
    {
        if (!shouldShowTitleCard)
        {
            StateMachine.Instance.ChangeState(StateMachine.State.Navigation);
            return;
        }

        AnalyticsController.instance.TrackScreen("Title Card");

        close.SetActive(false);
        gameObject.SetActive(true);

        // Cancels the autohide timer or other tweens on this object before the fade-in.
        LeanTween.cancel(gameObject);
		LeanTween.alphaCanvas(canvasGroup, 1f, speed).setDelay(openDelay).setOnComplete(OnShow);
    }

    void OnShow()
    {
        LeanTween.cancel(gameObject);

        // Show can run outside ArtefactInfo from a direct call, so the state is brought in line
        // once the fade-in ends.
        if (!StateMachine.Instance.IsCurrentState(StateMachine.State.ArtefactInfo))
        {
            StateMachine.Instance.ChangeState(StateMachine.State.ArtefactInfo);
        }

        BackButtonController.instance.Push(this);

        // With accessibility on, the card stays until the close button or Back hides it; otherwise
        // Autohide times it out.
        if (UAP_AccessibilityManager.IsEnabled())
        {
            close.SetActive(true);
        }
        else
        {
            close.SetActive(false);
            Autohide();
        }
    }

    void Autohide()
    {
        LeanTween.cancel(gameObject);
        // A 0-to-1 value tween on this object serves as a displayTime timer that
        // LeanTween.cancel(gameObject) can stop, as Show, Hide and the SurfaceDetection case do.
        LeanTween.value(gameObject, 0f, 1f, displayTime).setOnComplete(Hide);
    }

    public void Hide()
    {
        LeanTween.cancel(gameObject);
        LeanTween.alphaCanvas(canvasGroup, 0f, speed).setOnComplete(OnHide);
    }

    void OnHide()
    {
        BackButtonController.instance.Pop(this);

        LeanTween.cancel(gameObject);

        gameObject.SetActive(false);

        // Moves to exploration unless the hide came from opening the synopsis or starting surface
        // detection, which may have found the floor before the fade ends.
        if (!StateMachine.Instance.IsCurrentState(StateMachine.State.ArtefactSynopsis) && !StateMachine.Instance.IsCurrentState(StateMachine.State.SurfaceDetection)
            && !StateMachine.Instance.IsCurrentState(StateMachine.State.SurfaceDetected))
        {
            StateMachine.Instance.ChangeState(StateMachine.State.ArtefactExploration);
        }
    }

    public void OnBack()
    {
        Hide();
    }

    void OnArtefactScaleStart()
    {
        if (gameObject.activeInHierarchy)
        {
            Hide();
        }
    }

    void Reset()
    {
        LeanTween.cancel(gameObject);

        canvasGroup.alpha = 0f;

        gameObject.SetActive(false);
    }

    public void ShowSynopsis()
    {
        // Stops the autohide timer before switching to ArtefactSynopsis, whose case in
        // OnStateChange then fades the card out with Hide.
        LeanTween.cancel(gameObject);
        StateMachine.Instance.ChangeState(StateMachine.State.ArtefactSynopsis);
    }
}
