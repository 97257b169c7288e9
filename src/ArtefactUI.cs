/*
 * Fades the artefact toolbar (the `content` CanvasGroup) in and out according to app state,
 * artefact scaling and tutorial steps, and acts as the back-button responder while shown. Show and
 * Hide use the flags isShowing and isHidding to ignore repeat calls during a fade, and each clears
 * the other's flag so a reversal still takes effect. OnArtefactLoaded sets shouldShowUI and
 * cameraEnabled, which both start false. Until the tutorial is done, Show works only in toolkit
 * and globe steps, and each step disables the buttons before a coroutine re-enables the one it
 * highlights.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ArtefactUI : MonoBehaviour, IBackButtonResponder {
	public GameObject content;
	public GameObject toolsAR;
	public GameObject toolsGlobal;
	public Button torchButton;
	public Button globeButton;
	public Button settingsButton;
	public Button infoButton;
	public Button cameraButton;
	public Button repositionButton;

	public delegate void RepositionArtefact();
	public static event RepositionArtefact OnRepositionArtefact;

	/// <summary>
	/// The same duration and ease apply to both the fade-in and the fade-out.
	/// </summary>
	private float speed = 0.2f;
	private LeanTweenType ease = LeanTweenType.easeInOutQuad;

	/// <summary>
	/// Controls the camera button's visibility and whether ShowCamera changes state.
	/// </summary>
	private bool cameraEnabled;
	/// <summary>
	/// False for globe artefacts, which keeps the toolbar hidden in exploration and after scaling.
	/// </summary>
	private bool shouldShowUI;

	/// <summary>
	/// True only during a fade-in, and cleared by OnShow. isHidding is the matching flag for a
	/// fade-out.
	/// </summary>
	private bool isShowing;
	private bool isHidding;
	private CanvasGroup canvasGroup;

	private HorizontalLayoutGroup toolsARHLG;

	/// <summary>
	/// Reset runs before the subscriptions, so the toolbar starts inactive at alpha 0 whatever the
	/// scene held.
	/// </summary>
	void Start() {
		canvasGroup = content.GetComponent<CanvasGroup>();
		toolsARHLG = toolsAR.GetComponent<HorizontalLayoutGroup>();

		Reset();
		StateMachine.OnStateChange += OnStateChange;
		ArtefactLoader.OnArtefactLoaded += OnArtefactLoaded;
		ScaleUI.OnArtefactScaleStart += OnArtefactScaleStart;
		ScaleUI.OnArtefactScaleEnd += OnArtefactScaleEnd;
		Tutorial.OnStateChange += OnTutorialStateChange;
		Tutorial.OnTutorialFinished += OnTutorialFinished;
		ApplicationController.instance.EventOrientationChanged += HandleEventOrientationChanged;
	}

	void OnDestroy() {
		StateMachine.OnStateChange -= OnStateChange;
		ArtefactLoader.OnArtefactLoaded -= OnArtefactLoaded;
		ScaleUI.OnArtefactScaleStart -= OnArtefactScaleStart;
		ScaleUI.OnArtefactScaleEnd -= OnArtefactScaleEnd;
		Tutorial.OnStateChange -= OnTutorialStateChange;
		Tutorial.OnTutorialFinished -= OnTutorialFinished;
		ApplicationController.instance.EventOrientationChanged -= HandleEventOrientationChanged;
	}
	
	/// <summary>
	/// Spacing is 125 in landscape and 60 in portrait, and it changes only when an orientation
	/// event arrives.
	/// </summary>
	void HandleEventOrientationChanged ()
	{
		if (ScreenUtils.IsLandscape())
		{
			toolsARHLG.spacing = 125;
		}
		else
		{
			toolsARHLG.spacing = 60;
		}
	}

	void OnArtefactLoaded(Artefact artefact) {
		cameraEnabled = artefact.cameraEnabled;
		shouldShowUI = !artefact.isGlobe;
		cameraButton.gameObject.SetActive(cameraEnabled);
	}

	/// <summary>
	/// ArtefactExploration is the only state that can show the toolbar, and only for a non-globe
	/// artefact. Every other state, including unlisted ones, hides it.
	/// </summary>
	void OnStateChange() {
		StateMachine.State state = StateMachine.Instance.currentState;

		switch(state) {
			default:
				Hide();
				break;
			case StateMachine.State.ArtefactReposition:
				Hide();
				break;
			case StateMachine.State.Navigation:
				Hide();
				break;
			case StateMachine.State.ArtefactExploration:
				if(shouldShowUI) {
					Show();
				}
				break;
			case StateMachine.State.ArtefactInfo:
				Hide();
				break;
			case StateMachine.State.ArtefactReload:
				Hide();
				break;			
			case StateMachine.State.ArtefactPreview:
			case StateMachine.State.ArtefactPreviewReposition:
				Hide();
				break;
		}
	}

	/// <summary>
	/// Before the tutorial is done, Show returns at once outside the listed steps and leaves button
	/// interactability alone. Once the tutorial is done, every button is re-enabled.
	/// </summary>
	public void Show(float delay = 0f) {

		if (!Settings.Instance.IsTutorialDone())
		{
			switch(Tutorial.Instance.currentState)
			{
				case Tutorial.State.ToolkitIntro:
				case Tutorial.State.ToolkitCamera:
				case Tutorial.State.ToolkitSpotlightStart:
				case Tutorial.State.ToolkitSpotlightIntro:
				case Tutorial.State.ToolkitSpotlightFinish:
				case Tutorial.State.ToolkitInfo:
				case Tutorial.State.ToolkitSettings:
				case Tutorial.State.Globe:
				{
					break;
				}

				default:
				{
					return;
				}
			}
		}
		else
		{
			SetAllInteractable(true);
		}

		// Clearing isHidding lets a later Hide start again. The cancel below also stops a
		// fade-out, so its OnHide never pops or deactivates.
		isHidding = false;

		if(isShowing) {
			return;
		}

		if(AssetLoader.instance.current != null) {
			AnalyticsController.instance.TrackScreen(string.Format("Artefact: {0}", AssetLoader.instance.current.title));
		} else {

			AnalyticsController.instance.TrackScreen("Artefact");
		}

		isShowing = true;
		content.SetActive(true);
		// Pushed here and popped only in OnHide, once the fade-out finishes; a Show while still
		// pushed (shown, or cancelling a fade-out below) pops first so it is held once.
		BackButtonController.instance.Pop(this);
		BackButtonController.instance.Push(this);
		LeanTween.cancel(content);
		// The delay applies only to this fade-in, while Hide always starts at once.
		LeanTween.alphaCanvas(canvasGroup, 1, speed).setDelay(delay).setEase(ease).setOnComplete(OnShow);
	}

	void OnShow() {
		isShowing = false;
	}

	public void Hide() {
		// Clearing isShowing lets the next Show run, because the cancel below drops the pending
		// OnShow that would have cleared it.
		isShowing = false;

		if(isHidding) {
			return;
		}

		isHidding = true;

		LeanTween.cancel(content);
		LeanTween.alphaCanvas(canvasGroup, 0, speed).setEase(ease).setOnComplete(OnHide);

	}

	/// <summary>
	/// The pop waits until the fade ends, so the back button still reaches this object during a
	/// fade-out.
	/// </summary>
	void OnHide() {
		BackButtonController.instance.Pop(this);
		content.SetActive(false);
		isHidding = false;
	}

	/// <summary>
	/// Sets alpha directly with no tween, and activates both tool groups.
	/// </summary>
	void Reset() {
		LeanTween.cancel(content);
		canvasGroup.alpha = 0;
		content.SetActive(false);
		toolsGlobal.SetActive(true);
		toolsAR.SetActive(true);
	}

	public void ShowInfo() {
		// OnStateChange then hides this toolbar, since ArtefactInfo is a hiding state.
		StateMachine.Instance.ChangeState(StateMachine.State.ArtefactInfo);
	}

	/// <summary>
	/// Only raises the event; this class changes no state for it.
	/// </summary>
	public void RepositionCurrentArtefact() {
		if(OnRepositionArtefact != null) {
			OnRepositionArtefact.Invoke();
		}
	}

	public void ShowCamera() {
		if(cameraEnabled) {
			StateMachine.Instance.ChangeState(StateMachine.State.Camera);
		}
	}

	public void ShowSynopsis() {
		StateMachine.Instance.ChangeState(StateMachine.State.ArtefactSynopsis);
	}

	public void ShowSettings() {
		StateMachine.Instance.ChangeState(StateMachine.State.Settings);
	}

	/// <summary>
	/// Re-shows only if the app is still exploring a non-globe artefact when scaling ends.
	/// </summary>
	void OnArtefactScaleEnd() {
		if(shouldShowUI && StateMachine.Instance.currentState == StateMachine.State.ArtefactExploration) {
			Show();
		}
	}

	void OnArtefactScaleStart() {
		Hide();
	}

	/// <summary>
	/// Most steps call Hide then Show(1 s). Show cancels the new fade-out and fades back in after
	/// the delay, and the focus coroutine runs at 2 s, after that fade. ToolkitIntro disables every
	/// button with nothing focused, and the spotlight steps skip the Hide.
	/// </summary>
	void OnTutorialStateChange() {
		if (Settings.Instance.IsTutorialDone())
		{
			return;
		}

		float artefactDelay = 1f;
		float focusDelay = 2f;

		switch(Tutorial.Instance.currentState)
		{
			case Tutorial.State.ToolkitIntro:
			{
				Hide();
				SetAllInteractable(false);
				Show(artefactDelay);
				break;
			}

			case Tutorial.State.ToolkitCamera:
			{
				Hide();
				StartCoroutine(FocusOnCamera(focusDelay));
				Show(artefactDelay);
				break;
			}

			case Tutorial.State.ToolkitSpotlightStart:
			case Tutorial.State.ToolkitSpotlightIntro:
			case Tutorial.State.ToolkitSpotlightFinish:
			{
				StartCoroutine(FocusOnTorch(focusDelay));
				Show(artefactDelay);
				break;
			}

			case Tutorial.State.ToolkitInfo:
			{
				Hide();
				StartCoroutine(FocusOnInfo(focusDelay));
				Show(artefactDelay);
				break;
			}

			case Tutorial.State.ToolkitSettings:
			{
				Hide();
				StartCoroutine(FocusOnSettings(focusDelay));
				Show(artefactDelay);
				break;
			}

			case Tutorial.State.Globe:
			{
				Hide();
				StartCoroutine(FocusOnGlobe(focusDelay));
				Show(artefactDelay);
				break;
			}
		}
	}

	/// <summary>
	/// Re-enables the buttons, then replays the current app state so visibility matches it.
	/// </summary>
	private void OnTutorialFinished()
	{
		SetAllInteractable(true);
		OnStateChange();
	}

	/// <summary>
	/// Each Focus coroutine waits, disables every button, then enables only its own button, which
	/// leaves the tutorial a single control to press.
	/// </summary>
	IEnumerator FocusOnTorch(float delay = 0f) {
		yield return new WaitForSeconds(delay);

		SetAllInteractable(false);
		torchButton.interactable = true;
	}

	IEnumerator FocusOnInfo(float delay = 0f) {
		yield return new WaitForSeconds(delay);

		SetAllInteractable(false);
		infoButton.interactable = true;
	}

	IEnumerator FocusOnCamera(float delay = 0f) {
		yield return new WaitForSeconds(delay);

		SetAllInteractable(false);
		cameraButton.interactable = true;
	}

	IEnumerator FocusOnSettings(float delay = 0f) {
		yield return new WaitForSeconds(delay);

		SetAllInteractable(false);
		settingsButton.interactable = true;
	}

	IEnumerator FocusOnGlobe(float delay = 0f) {
		yield return new WaitForSeconds(delay);
		SetAllInteractable(false);
		globeButton.interactable = true;
	}

	/// <summary>
	/// The reposition button's visibility follows the accessibility manager whatever `b` is.
	/// </summary>
	void SetAllInteractable(bool b) {
		torchButton.interactable = b;
		globeButton.interactable = b;
		settingsButton.interactable = b;
		infoButton.interactable = b;
		cameraButton.interactable = b;
		repositionButton.interactable = b;
		repositionButton.gameObject.SetActive(UAP_AccessibilityManager.IsEnabled());
	}

	/// <summary>
	/// Until the tutorial is done, a back press is consumed with no effect.
	/// </summary>
	public void OnBack() {
		if (Settings.Instance.IsTutorialDone())
		{
			Navigation.instance.LoadGlobe();
		}
	}
}
