/*
 * Shows the artefacts of one episode as a carousel that fades in and out with the episode menus.
 * When EpisodesCarousel starts expanding an episode the carousel fades in, and when EpisodeMenu
 * finishes expanding it supplies the episode data and Init fills in the items. A scroll of the
 * episode carousel or the start of a menu collapse fades it out, and OnHide then empties it and
 * deactivates its parent. State changes and artefact load requests go out through static events.
 */
using UnityEngine;
using UnityEngine.UI;

public class ArtefactCarousel : Carousel 
{

	public delegate void StateChanged(ArtefactCarousel carousel);

	public static event StateChanged OnStateChanged;

	public delegate void LoadArtefact(ArtefactData data);

	public static event LoadArtefact OnLoadArtefact;

	public ArtefactInfo artefactInfo;

	EpisodeData episodeData;

	ArtefactData[] artefactDataList;

	float fadeSpeed = 0.15f;

	float delay = 0.15f;
	
	protected override void Awake()
	{
		base.Awake();

		CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
		// Both canvas groups start transparent, so the first Show fades up from zero.
		canvasGroup.alpha = 0;

		CanvasGroup carousel = transform.parent.gameObject.GetComponent<CanvasGroup>();
		carousel.alpha = 0;

		// These are static events, so OnDestroy must remove each handler or the events keep
		// calling a destroyed instance.
		EpisodesCarousel.OnStateChanged += OnEpisodeCarouselStateChanged;
		EpisodesCarousel.OnEpisodeExpanded += OnEpisodeExpandedStart;
		EpisodeMenu.OnEpisodeExpanded += OnEpisodeExpanded;
		EpisodeMenu.OnEpisodeCollapseStarted += OnEpisodeCollapseStarted;
	}

	void OnDestroy()
	{
		EpisodesCarousel.OnStateChanged -= OnEpisodeCarouselStateChanged;
		EpisodesCarousel.OnEpisodeExpanded -= OnEpisodeExpandedStart;
		EpisodeMenu.OnEpisodeExpanded -= OnEpisodeExpanded;
		EpisodeMenu.OnEpisodeCollapseStarted -= OnEpisodeCollapseStarted;
	}

	void OnEpisodeCarouselStateChanged(EpisodesCarousel carousel)
	{
		switch(carousel.GetCurrentState())
		{
		case State.Scrolling:
			Hide ();
			break;

		// Selected needs no response here; only a scroll hides the artefacts.
		case State.Selected:
			break;
		}
	}

	void OnEpisodeExpandedStart(EpisodeData data)
	{
		Show ();

	}

	void OnEpisodeExpanded(EpisodeData data)
	{
		// Init reads episodeData, so the data must be stored before Init runs.
		episodeData = data;

		Init ();
	}

	void OnEpisodeCollapseStarted()
	{
		Hide ();
	}

	void Show()
	{
		AnalyticsController.instance.TrackScreen ("Artefacts List");

		transform.parent.gameObject.SetActive(true);
		
		// Cancelling the parent's tweens also drops a running Hide fade and its OnHide callback,
		// so a quick Hide then Show does not end up deactivated.
		LeanTween.cancel(transform.parent.gameObject);
		CanvasGroup carousel = transform.parent.gameObject.GetComponent<CanvasGroup>();
		LeanTween.alphaCanvas(carousel, 1, fadeSpeed);

		LeanTween.cancel(gameObject);
		CanvasGroup canvasGroup = gameObject.GetComponent<CanvasGroup>();
		// The parent fades first and the content follows after delay; Hide runs the reverse order
		// and deactivates only once the parent fade has finished.
		LeanTween.alphaCanvas(canvasGroup, 1, fadeSpeed).setDelay(delay);
	}

	void Hide()
	{
		LeanTween.cancel(gameObject);
		CanvasGroup canvasGroup = gameObject.GetComponent<CanvasGroup>();
		LeanTween.alphaCanvas(canvasGroup, 0, fadeSpeed);

		LeanTween.cancel(transform.parent.gameObject);
		CanvasGroup carousel = transform.parent.gameObject.GetComponent<CanvasGroup>();
		LeanTween.alphaCanvas(carousel, 0, fadeSpeed).setDelay(delay).setOnComplete(OnHide);
	}

	void OnHide()
	{
		if (content.transform.childCount > 0) 
		{
			RemoveAllItems ();
		}
		
		// Deactivating waits until the fade has ended so the fade stays visible.
		transform.parent.gameObject.SetActive(false);
	}

	public override void Init()
	{
		RemoveAllItems ();

		// episodeData must already be set by OnEpisodeExpanded, otherwise this has nothing to
		// read.
		artefactDataList = episodeData.artefacts;

		for(int i = 0, j = artefactDataList.Length; i < j; i++)
		{
			// Item positions are 1-based, so artefact 0 becomes item 1.
			AddItem (i+1, artefactDataList[i]);

		}

		InitWithIntroAnimation ();
	}

	void InitWithIntroAnimation()
	{
		int selectedId = artefactInfo.GetSelectedArtefact ();

		int visibleItems = 1; // number of items visible inside viewport at a time  
		// Example: item 100, scale 0.5 and total size 1000 give 0.05; a single item has none.
		float visiblePart = (GetTotalSize() != 0) ? (visibleItems * itemSize * scaleMin) / GetTotalSize() : 0f;
		float positionItem = GetPositionToItem(selectedId);

		// Starts a little past the selected item so ScrollToItem has a short intro scroll to
		// animate; for example positionItem 0.98 and visiblePart 0.05 give 1.03, which is over 1,
		// so the start becomes 0.93 instead.
		float start = (positionItem + visiblePart);

		if (start > 1) 
		{
			start = positionItem - visiblePart;
		}

		scrollRect.verticalNormalizedPosition = start;

		UpdateItemsForPosition (scrollRect.normalizedPosition);
		// hasInit and Selected are set before ScrollToItem so the scroll treats the carousel as
		// ready and selected.
		hasInit = true;
		currentState = State.Selected;

		ScrollToItem (selectedId, true, false, false);
	}

	public void AddItem(int position, ArtefactData data)
	{
		// Items stack back from the end of the content; with total 1000, itemSize 100 and scaleMin
		// 0.5, position 1 lands at 950 and position 2 at 900.
		float itemPosition = GetTotalSize() - (position * itemSize * scaleMin);
		
		GameObject newObject = Instantiate(prefabItem, Vector3.zero, Quaternion.identity) as GameObject;
		newObject.layer = LayerMask.NameToLayer("UI");
		newObject.transform.SetParent(content.transform, false);

		UAP_BaseElement elem = newObject.GetComponentInChildren<UAP_BaseElement> ();
		// Accessibility reading order follows the carousel position, grouped under the
		// AccessibleUIGroupRoot parent.
		elem.m_ManualPositionOrder = position;
		elem.m_ManualPositionParent = GetComponentInParent <AccessibleUIGroupRoot>().gameObject;

		RectTransform rect = newObject.GetComponent<RectTransform>();
		if(direction == Direction.Horizontal)
		{
			rect.anchoredPosition = new Vector2(itemPosition, 0);
		}
		else
		{
			rect.anchoredPosition = new Vector2(0, itemPosition);
		}
		
		ArtefactCarouselItem ci = newObject.GetComponent<ArtefactCarouselItem>();
		ci.InitWithEpisodeData (data, position, this);
		
		// Content size is recomputed after every item so the next item's position is based on the
		// new total.
		UpdateDimensions();
	}

	public ArtefactData GetSelectedItem()
	{
		int selectedId = GetSelectedId ();
		// The selected id is used directly as an index into the artefact array, so it counts from
		// 0, while item ids count from 1.
		return artefactDataList [selectedId];
	}

	void RemoveAllItems()
	{
		// The count is taken once; Destroy takes effect at the end of the frame, so GetChild(i)
		// still finds every child during this loop.
		int count = GetItemsCount();

		if (count > 0)
		{
			for (int i = 0; i < count; i++)
			{
				GameObject go = content.transform.GetChild(i).gameObject;
				Destroy(go);
				go = null;
			}
		}
		
		UpdateDimensions();
		// Resets the scroll to the origin for the next list.
		scrollRect.normalizedPosition = new Vector2(0, 0);
	}

	void DispatchStateChanged()
	{
		if(OnStateChanged != null)
		{
			OnStateChanged(this);
		}
	}

	public override void ChangeState(State state)
	{
		// Setting the current state again does nothing and raises no event.
		if(state != currentState)
		{
			previousState = currentState;
			currentState = state;
			
			DispatchStateChanged();
		}
	}

	/// <summary>
	/// Called by an item click on the selected artefact.
	/// </summary>
	public void DispatchOnLoadArtefact(ArtefactData data)
	{
		if(OnLoadArtefact != null)
		{
			OnLoadArtefact(data);
		}
	}
}
