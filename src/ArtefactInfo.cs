/*
 * Shows the title, a date-and-origin line, a position count and a "new" marker for one artefact of
 * the episode chosen in the episode carousel, and lets the user step through that episode's
 * artefacts. The index `current` is set by the episode carousel, the artefact carousel, the globe
 * and the next and previous buttons. Each of these paths ends in UpdateFields, which reads the
 * episode from the stored `episodesCarousel` and then raises OnArtefactIdSelect, except on an
 * episode change. Stepping past either end raises a next- or previous-theme event instead. The
 * panel fades through its CanvasGroup and stays hidden while an episode is expanded.
 */
using UnityEngine;
using UnityEngine.UI;

public class ArtefactInfo : MonoBehaviour {

	public GameObject meta;
	public Text title;
	public Text origin;
	public Text count;
	public Button prevButton;
	public Button nextButton;

	public Navigation navigation;

	/// <summary>
	/// Active only when UserProgress reports no visit to the shown artefact; turned off when the
	/// episode has no artefacts.
	/// </summary>
	public GameObject newContainer;

	/// <summary>
	/// Assigned only in OnEpisodeCarouselStateChanged, yet UpdateFields and LoadArtefact
	/// dereference it, so that event must arrive before any other path runs.
	/// </summary>
	private EpisodesCarousel episodesCarousel;
	/// <summary>
	/// Position in the selected episode's artefacts array, not an artefact id; it is set directly
	/// from carousel and globe values.
	/// </summary>
	private int current;
	/// <summary>
	/// Cached array length, refreshed only by UpdateFields and used by the chevrons and
	/// LoadArtefact for their bounds checks.
	/// </summary>
	private int total;
	private float fadeSpeed = 0.15f;
	/// <summary>
	/// While true, Show returns at once, so the panel stays hidden until OnEpisodeCollapsed clears
	/// it.
	/// </summary>
	private bool isEpisodeExpanded = false;

	/// <summary>
	/// Listeners receive `current` (an array index) and whether the change came from the artefact
	/// carousel.
	/// </summary>
	public delegate void ArtefactIdSelect(int id, bool fromCarousel);
	public static event ArtefactIdSelect OnArtefactIdSelect;

	public delegate void NextThemeSelected();
	public static event NextThemeSelected OnNextThemeSelected;

	public delegate void PreviousThemeSelected();
	public static event PreviousThemeSelected OnPreviousThemeSelected;

	/// <summary>
	/// The events are static and outlive this object, so each one added here is removed in
	/// OnDestroy. The title must carry a Button when it is assigned, because GetComponent's result
	/// is used without a check.
	/// </summary>
	void Awake() {
		StateMachine.OnStateChange += OnStateChange;
		EpisodesCarousel.OnStateChanged += OnEpisodeCarouselStateChanged;
		EpisodesCarousel.OnEpisodeExpanded += OnEpisodeExpanded;
		EpisodeMenu.OnEpisodeCollapsed += OnEpisodeCollapsed;
		Globe.OnGlobeLocationSelected += OnGlobeLocationSelected;
		ArtefactCarousel.OnStateChanged += OnArtefactCarouselStateChanged;

		if(nextButton != null) {
			nextButton.onClick.AddListener(ScrollToNextItem);
		}

		if(prevButton != null) {
			prevButton.onClick.AddListener(ScrollToPreviousItem);
		}

		if(title != null) {
			Button b = title.gameObject.GetComponent<Button>();
			b.onClick.AddListener(LoadArtefact);
		}
	}

	void OnDestroy() {
		StateMachine.OnStateChange -= OnStateChange;
		EpisodesCarousel.OnStateChanged -= OnEpisodeCarouselStateChanged;
		EpisodesCarousel.OnEpisodeExpanded -= OnEpisodeExpanded;
		EpisodeMenu.OnEpisodeCollapsed -= OnEpisodeCollapsed;
		ArtefactCarousel.OnStateChanged -= OnArtefactCarouselStateChanged;
		Globe.OnGlobeLocationSelected -= OnGlobeLocationSelected;
	}

	void OnEpisodeCarouselStateChanged(EpisodesCarousel carousel) {
		episodesCarousel = carousel;

		switch(carousel.GetCurrentState()) {
			case Carousel.State.Scrolling:
				Hide();
				break;
			case Carousel.State.Selected:
				// The 0 to 1 tween over 0.3 s only serves as a timer, so ResetCurrent reads the
				// loaded artefact id after the carousel has settled.
				LeanTween.value(gameObject, 0, 1, 0.3f).setOnComplete(ResetCurrent);
				break;
		}
	}

	void OnStateChange() {
		StateMachine.State state = StateMachine.Instance.currentState;

		switch(state) {
			case StateMachine.State.ArtefactReload:
 				Hide();
 				break;
		}
	}

	void OnEpisodeExpanded(EpisodeData data) {
		isEpisodeExpanded = true;
		Hide();
	}

	/// <summary>
	/// Passes episodeChanged as true, so no OnArtefactIdSelect is raised for this reset.
	/// </summary>
	void ResetCurrent() {
		current = episodesCarousel.GetLoadedArtefactId();
		UpdateFields(true);
		Show();
	}

	void OnEpisodeCollapsed() {
		isEpisodeExpanded = false;
		UpdateFields();
		Show();
	}

	void OnArtefactCarouselStateChanged(ArtefactCarousel carousel) {
		switch(carousel.GetCurrentState()) {
			case Carousel.State.Scrolling:
				Hide();
				break;
			case Carousel.State.Selected:
				current = carousel.GetSelectedId();
				UpdateFields(false, true);
				Show();
				break;
		}
	}

	void OnGlobeLocationSelected(int id) {
		current = id;
		UpdateFields();
	}

	/// <summary>
	/// The texts are first reset to the placeholder and blanks, then filled only for a valid index.
	/// For example, with total 3 and current 3 the warning is logged, the title stays "NO
	/// ARTEFACTS", and the chevrons and dispatch still run.
	/// </summary>
	void UpdateFields(bool episodeChanged = false, bool fromCarousel = false) {
		EpisodeData episode = episodesCarousel.GetSelectedItem();
		total = episode.artefacts.Length;
		title.text = "NO ARTEFACTS";
		origin.text = string.Empty;
		count.text = string.Empty;

		if(total > 0) {
			if((current >= 0) && (current < total)) {
				ArtefactData art = episode.artefacts[current];

				if(art != null) {
					title.text = art.title.ToUpper();

					// Date and Origin
					// Only show second line if date
					if(!string.IsNullOrEmpty(art.date)) {
						// The origin line is built only when a date exists: date "1850" and origin
						// "Paris" give "1850 Paris", and with no date the line is hidden even if
						// an origin is set.
						origin.text = art.date + " ";
					}
					if(!string.IsNullOrEmpty(art.date)) {
						origin.text += art.origin;
					}
					origin.gameObject.SetActive(!string.IsNullOrEmpty(art.date));


					bool isNew = !UserProgress.instance.HasVisitedArtefact(art.id);
					newContainer.SetActive(isNew);

					UpdateArtefactCount();
				}
			}
			else {
				Debug.LogWarning("UpdateFields current larger than episode.artefacts.Length");
			}
		}
		else {
			newContainer.SetActive(false);
		}

		UpdateChevrons();

		// On an episode change, listeners are not told about the artefact.
		if(!episodeChanged) {
			DispatchOnArtefactIdSelect(fromCarousel);
		}
	}

	void UpdateArtefactCount() {
		count.text = string.Format(GlobalStrings.AppCopy["ARTEFACT_COUNT"], current + 1, total);
	}	

	/// <summary>
	/// Both chevrons stay enabled at every index, because stepping past an end raises a theme event
	/// instead of doing nothing.
	/// </summary>
	void UpdateChevrons() {
		prevButton.interactable = true;
		nextButton.interactable = true;
	}

	/// <summary>
	/// Cancelling the tween also stops a running Hide fade, so its OnHide callback never
	/// deactivates the panel after it is shown.
	/// </summary>
	void Show() {
		if(isEpisodeExpanded) {
			return;
		}

		gameObject.SetActive(true);
		LeanTween.cancel(gameObject);
		CanvasGroup g = GetComponent<CanvasGroup>();
		LeanTween.alphaCanvas(g, 1, fadeSpeed);
	}

	/// <summary>
	/// The object is deactivated only when the fade to alpha 0 completes.
	/// </summary>
	void Hide() {
		LeanTween.cancel(gameObject);
		CanvasGroup g = GetComponent<CanvasGroup>();
		LeanTween.alphaCanvas(g, 0, fadeSpeed).setOnComplete(OnHide);
	}

	void OnHide() {
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Only the meta child fades. The fields change while it is invisible, and UpdateFields runs
	/// with its defaults, so listeners get fromCarousel false.
	/// </summary>
	void TransitionMeta() {
		LeanTween.cancel(meta);
		CanvasGroup g = meta.GetComponent<CanvasGroup>();
		LeanTween.alphaCanvas(g, 0, fadeSpeed).setOnComplete(()=>{
			UpdateFields();
			ShowMeta();
		});
	}

	void ShowMeta() {
		LeanTween.cancel(meta);
		CanvasGroup g = meta.GetComponent<CanvasGroup>();
		LeanTween.alphaCanvas(g, 1, fadeSpeed);
	}

	/// <summary>
	/// With total 4, indices 0 to 2 advance. At 3, `current` stays put and the next-theme event
	/// fires.
	/// </summary>
	void ScrollToNextItem() {

		if(current < total-1) {
			AnalyticsController.instance.TrackButton("Next Artefact");
			current++;
			TransitionMeta();
		} else {
			AnalyticsController.instance.TrackButton("Next Theme");
			DispatchOnNextThemeSelected();
		}
	}

	/// <summary>
	/// This mirrors ScrollToNextItem: at index 0 it raises the previous-theme event and leaves
	/// `current` unchanged.
	/// </summary>
	void ScrollToPreviousItem() {

		if(current > 0)
		{
			AnalyticsController.instance.TrackButton("Previous Artefact");

			current--;
			TransitionMeta();
		} else {
			AnalyticsController.instance.TrackButton("Previous Theme");
			DispatchOnPreviousThemeSelected();
		}
	}

	/// <summary>
	/// Hands navigation both the artefact's id and its data, using the same cached `total` bound as
	/// UpdateFields.
	/// </summary>
	public void LoadArtefact() {

		EpisodeData episode = episodesCarousel.GetSelectedItem();

		// As in UpdateFields, an index outside the episode's range loads nothing.
		if((current >= 0) && (current < total))
		{
			ArtefactData art = episode.artefacts[current];

			if(art != null)
			{
				navigation.LoadNewArtefact(art.id, art);
			}
		} 

	}

	/// <summary>
	/// Returns the array index, not the artefact's id.
	/// </summary>
	public int GetSelectedArtefact() {
		return current;
	}

	/// <summary>
	/// The null check skips the invoke when no listener is attached.
	/// </summary>
	void DispatchOnArtefactIdSelect(bool fromCarousel) {

		// Fire off delegate
		if(OnArtefactIdSelect != null) {
			OnArtefactIdSelect.Invoke(current, fromCarousel);
		}
	}

	void DispatchOnNextThemeSelected() {

		// Fire off delegate
		if(OnNextThemeSelected != null) {
			OnNextThemeSelected.Invoke();
		}
	}

	void DispatchOnPreviousThemeSelected() {

		// Fire off delegate
		if(OnPreviousThemeSelected != null) {
			OnPreviousThemeSelected.Invoke();
		}
	}
}
