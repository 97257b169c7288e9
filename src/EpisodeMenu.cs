/*
 * Runs the episode menu chrome: the theme arrow, the title text and the artefact arrow. These
 * follow the episode carousel through select, expand and collapse. Carousel events drive which
 * arrow shows, and each arrow fades by CanvasGroup alpha through LeanTween. The title is redrawn
 * only when its text changes, and finishing that redraw starts the theme arrow's bounce. The
 * bottom arrow slides down on expand and up on collapse, and the events for those transitions fire
 * when the slides complete. isEpisodeExpanded is the shared switch that decides which arrow and
 * which title apply.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

#pragma warning disable 0414 // disable warning for unused field

public class EpisodeMenu : MonoBehaviour 
{
	public GameObject 	titleLabel;
	public GameObject 	themeArrow;
	public Button 		themeArrowButton;
	public GameObject 	artefactArrow;
	public GameObject 	artefactArrowBottom;

	/// <summary>
	/// Cached from the first carousel state change; the title and theme arrow code reads it, so it
	/// must be set before those run.
	/// </summary>
	private EpisodesCarousel episodesCarousel;
	private EpisodeData 	 episodeData;
	/// <summary>
	/// The theme arrow button's starting local Y, recorded once in Awake and used as the rest point
	/// of the bounce.
	/// </summary>
	private float 	   		 posYArrow;
	private bool 	   		 isEpisodeExpanded;

	private float 			 fadeSpeed 			= 0.1f;
	private float 			 arrowSpeed 		= 0.3f;

    public delegate void EpisodeCollapse();
    public static event EpisodeCollapse OnEpisodeCollapsed;

    public delegate void EpisodeCollapseStart();
	public static event EpisodeCollapseStart OnEpisodeCollapseStarted;

	public delegate void EpisodeExpand(EpisodeData episodeData);
    public static event EpisodeExpand OnEpisodeExpanded;

    // MonoBehaviour

    private void Awake()
	{
		EpisodesCarousel.OnStateChanged 	+= OnEpisodeCarouselStateChanged;
		EpisodesCarousel.OnEpisodeExpanded 	+= OnEpisodeExpandedStart;

		ArtefactCarousel.OnLoadArtefact 	+= OnLoadArtefact;
		if (themeArrowButton != null)
		{
			themeArrowButton.onClick.AddListener( ExpandEpisode );
			// The Y value is recorded before anything moves, so every bounce starts from the same
			// baseline.
			posYArrow = themeArrowButton.GetComponent<RectTransform>().localPosition.y;
		}

		Button bottomButton = artefactArrowBottom.GetComponent<Button>();
		if (bottomButton != null)
		{
			bottomButton.onClick.AddListener (MoveArtefactArrowUp);
		}

		// Everything starts faded out, so the first carousel event decides what becomes visible.
		HideArtefactArrow 	();
		HideThemeArrow 		();
		HideTitle 			();
	}

	private void OnDestroy()
	{
		EpisodesCarousel.OnStateChanged 	-= OnEpisodeCarouselStateChanged;
		EpisodesCarousel.OnEpisodeExpanded 	-= OnEpisodeExpandedStart;

		ArtefactCarousel.OnLoadArtefact 	-= OnLoadArtefact;
	}

	// Events

	private void OnEpisodeCarouselStateChanged( EpisodesCarousel carousel )
	{
		episodesCarousel = carousel;

		Carousel.State state = carousel.GetCurrentState ();

		switch( state )
		{
			case Carousel.State.Scrolling:
				HideThemeArrow ();
				break;
			
			case Carousel.State.Selected:
				HideArtefactArrow ();
				// The position is applied at the end of this frame, after ShowThemeArrow has
				// already activated the arrow.
				StartCoroutine(PoisitonThemeArrow());
				ShowThemeArrow ();
				break;
		}
	}

	private void OnEpisodeExpandedStart( EpisodeData data )
	{
		episodeData = data;
		isEpisodeExpanded = true;
		
		HideThemeArrow ();
		MoveArtefactArrowDown ();
		ShowArtefactArrow ();
	}

	// Theme Arrow

	private IEnumerator PoisitonThemeArrow()
	{
		// Waiting until the end of the frame means the text height is read after this frame's
		// layout and rendering.
		yield return new WaitForEndOfFrame();

		RectTransform rt = themeArrow.GetComponent<RectTransform> ();
		// The arrow sits just below the selected item's text; for example, a text height of 40
		// places it at y = -40.
		rt.localPosition = new Vector3 (rt.anchoredPosition.x, -episodesCarousel.GetSelectedItemTextHeight (), 0);
	}

	private void ShowThemeArrow()
	{
		if (isEpisodeExpanded) {
			return;
		}

		// An episode with no artefacts gets no theme arrow, since there is nothing to expand into.
		if (episodesCarousel.GetSelectedItem().artefacts.Length <= 0) {
			return;
		}

		themeArrow.SetActive (true);
		TransitionTitle ();

		LeanTween.cancel (themeArrow);
		CanvasGroup cg = themeArrow.GetComponent<CanvasGroup> ();

		LeanTween.alphaCanvas (cg, 1, fadeSpeed);
	}

	private void HideThemeArrow()
	{
		if (themeArrowButton != null) {
			// Also cancels the bounce tween on the button, so a hidden arrow stops moving.
			LeanTween.cancel (themeArrowButton.gameObject);
		}

		LeanTween.cancel (themeArrow);
		CanvasGroup cg = themeArrow.GetComponent<CanvasGroup> ();

		LeanTween.alphaCanvas (cg, 0, fadeSpeed).setOnComplete(OnHideThemeArrow);
	}

	private void OnHideThemeArrow()
	{
		themeArrow.SetActive (false);
	}

	// Artefact Arrow

	private void ShowArtefactArrow()
	{
		if (!isEpisodeExpanded) {
			return;
		}

		artefactArrow.SetActive (true);
		TransitionTitle ();

		LeanTween.cancel (artefactArrow);
		CanvasGroup cg = artefactArrow.GetComponent<CanvasGroup> ();

		LeanTween.alphaCanvas (cg, 1, fadeSpeed);
	}

	private void HideArtefactArrow()
	{
		LeanTween.cancel (artefactArrow);
		CanvasGroup cg = artefactArrow.GetComponent<CanvasGroup> ();

		LeanTween.alphaCanvas (cg, 0, fadeSpeed).setOnComplete(OnHideArtefactArrow);
	}

	private void OnHideArtefactArrow()
	{
		artefactArrow.SetActive (false);
	}

	// Title

	private void TransitionTitle()
	{
		// The title fades only when its text would change, so showing an arrow again with the same
		// title causes no flicker.
		if ( !ShouldUpdateTitle() ) 
		{
			return;
		}

		LeanTween.cancel(titleLabel);
		RectTransform rt = titleLabel.GetComponent<RectTransform>();
		// Fades out, then swaps the text and fades back in, and the fade-in in turn starts the
		// arrow bounce.
		LeanTween.alphaText( rt, 0, fadeSpeed).setOnComplete(() =>
		{
			UpdateTitle();
			ShowTitle();
		});
	}

	private void UpdateTitle()
	{
		Text label 	 =  titleLabel.GetComponent<Text>();
		label.text 	 =  GetTitle();

		// An empty title deactivates the label object, so nothing shows while no episode is
		// selected.
		titleLabel.gameObject.SetActive(!string.IsNullOrEmpty(label.text));
	}

	private bool ShouldUpdateTitle()
	{
		Text label 	 =  titleLabel.GetComponent<Text>();
		string title =  GetTitle();

		if (title == label.text)
        {
			return false;
        }

        return true;
	}

	private string GetTitle()
	{
		if (isEpisodeExpanded) 
		{
            return GlobalStrings.AppCopy["NAVIGATION_SELECT_ARTEFACT"];
        } 
		else 
		{
            // A selected id of 0 or less gives an empty title.
            if ( episodesCarousel.GetSelectedId() > 0 ) 
			{
                return GlobalStrings.AppCopy["NAVIGATION_SELECT_THEME"];
            } 
			else 
			{
                return string.Empty;
            }
        }
	}

	private void ShowTitle()
	{
		LeanTween.cancel(titleLabel);
		RectTransform rt = titleLabel.GetComponent<RectTransform>();
		
		LeanTween.alphaText( rt, 1f, fadeSpeed).setOnComplete(BounceArrow);
	}

	private void HideTitle()
	{
		LeanTween.cancel(titleLabel);
		RectTransform rt = titleLabel.GetComponent<RectTransform>();
		
		LeanTween.alphaText( rt, 0, fadeSpeed);
	}

	// Artefact Arrow Moving

	private void MoveArtefactArrowDown()
	{
		RectTransform arrowRt 		= artefactArrowBottom.GetComponent<RectTransform>();
		RectTransform episodeMenuRt = GetComponent<RectTransform>();

		// The arrow first jumps to the menu height minus its own height, and then slides to 0; for
		// example, a menu of 600 and an arrow of 80 start it at 520.
		arrowRt.localPosition 		= new Vector3(arrowRt.anchoredPosition.x, episodeMenuRt.sizeDelta.y - arrowRt.sizeDelta.y, 0);
		
		LeanTween.cancel(artefactArrowBottom);
		// OnEpisodeExpanded fires only when the slide finishes, not when the expand begins.
		LeanTween.moveY (arrowRt, 0, arrowSpeed).setEase(LeanTweenType.easeInOutSine).setOnComplete(DispatchOnEpisodeExpanded);
	}

	private void MoveArtefactArrowUp()
	{
		RectTransform arrowRt 		= artefactArrowBottom.GetComponent<RectTransform>();
		RectTransform episodeMenuRt = GetComponent<RectTransform>();

		// rect.y is the bottom edge relative to the pivot; with a height of 600, a centred pivot
		// and an arrow of 80, this gives -300 + 80 = -220, so the target is 220.
		float endPosY = episodeMenuRt.rect.y + arrowRt.sizeDelta.y;

		LeanTween.cancel(artefactArrowBottom);
		LeanTween.moveY (arrowRt, -endPosY, arrowSpeed).setEase(LeanTweenType.easeInOutSine).setOnComplete(DispatchEpisodeCollapsed);

		AnalyticsController.instance.TrackScreen ("Globe");
		// Collapse start is raised at once, and the collapsed event follows when the slide
		// completes.
		DispatchOnEpisodeCollapseStarted ();
	}

	// Dispatch Events

	private void DispatchOnEpisodeExpanded()
	{
		if (OnEpisodeExpanded != null) 
		{
			OnEpisodeExpanded( episodeData );
		}
	}

	private void DispatchEpisodeCollapsed()
	{
		// The flag reset and the swap of arrows happen inside this check, so they run only when
		// OnEpisodeCollapsed has listeners.
		if (OnEpisodeCollapsed != null) {
				
			isEpisodeExpanded = false;

			HideArtefactArrow ();
			ShowThemeArrow ();
			OnEpisodeCollapsed.Invoke ();
		}
	}

	private void DispatchOnEpisodeCollapseStarted()
	{
		if (OnEpisodeCollapseStarted != null) {
			OnEpisodeCollapseStarted.Invoke ();
		}
	}

	// Utils

	private void ExpandEpisode()
	{
		if (episodesCarousel != null) 
		{
			// The carousel's expand event comes back through OnEpisodeExpandedStart, which swaps
			// the arrows; nothing happens before a carousel has reported a state.
			episodesCarousel.DispatchOnEpisodeExpanded(); 
		}
	}

	private void OnLoadArtefact(ArtefactData data)
	{
		// Loading an artefact collapses the episode through the same path as pressing the bottom
		// arrow.
		MoveArtefactArrowUp ();
	}

	// Arrow Animation

	private void BounceArrow()
	{
		if (themeArrowButton == null) {
			return;
		}

		float distance 	 = -10f;
		float duration 	 = 1f;
		float delay 	 = 3f;
		int   loopCount  = 4;

		LeanTween.cancel (themeArrowButton.gameObject);
		// After a 3 s delay, the button moves from posYArrow to 10 units below it over 1 s,
		// ping-ponging with a loop count of 4.
		LeanTween.value (themeArrowButton.gameObject, posYArrow, posYArrow + distance, duration).setOnUpdate(UpdateArrowPosY).setDelay(delay).setEase(LeanTweenType.easeInOutSine).setLoopPingPong(loopCount);
	}

	private void UpdateArrowPosY( float y )
	{
		RectTransform rt = themeArrowButton.GetComponent<RectTransform> ();
		// Only Y changes, so the button keeps its horizontal position while it bounces.
		rt.localPosition = new Vector2 (rt.localPosition.x, y);
	}
}
