/*
 * Episode carousel whose entries are a synthetic first entry grouping every artefact, followed by
 * each loaded episode. Item index i shows entry i, so selection indices double as list indices.
 * The first Init builds the items and slides toward the episode of the previously loaded artefact;
 * orientation changes rebuild the items through a coroutine. State changes and expansion are
 * reported through static events. Expanding fades the parent panel out, and a collapse from the
 * episode menu fades it back in; subscriptions made in Start are removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class EpisodesCarousel : Carousel
{
    public delegate void StateChanged(EpisodesCarousel carousel);

    /// <summary>
    /// Static, so listeners hear every instance; raised after each real state change.
    /// </summary>
    public static event StateChanged OnStateChanged;


    public delegate void EpisodeExpand(EpisodeData episodeData);

    public static event EpisodeExpand OnEpisodeExpanded;

    private List<EpisodeData> episodeDataList;

    /// <summary>
    /// Duration in seconds of the parent panel fade.
    /// </summary>
    private float fadeSpeed = 0.1f;

    private void Start()
    {
        ArtefactInfo.OnNextThemeSelected += this.ScrollToNextItem;
        ArtefactInfo.OnPreviousThemeSelected += this.ScrollToPreviousItem;

        EpisodeMenu.OnEpisodeCollapsed += OnEpisodeCollapsed;
        // Init runs each time navigation is about to open; after the first call it only replays
        // the state change.
        Navigation.OnNavigationWillOpen += this.Init;

        ApplicationController.instance.EventOrientationChanged += UpdateOrientation;

        // If navigation is already open, no open event will come, so initialise now.
        if(Navigation.instance.IsOpen)
        {
            Init();
        }
    }

    private void OnDestroy()
    {
        ArtefactInfo.OnNextThemeSelected -= this.ScrollToNextItem;
        ArtefactInfo.OnPreviousThemeSelected -= this.ScrollToPreviousItem;

        Navigation.OnNavigationWillOpen -= this.Init;

        EpisodeMenu.OnEpisodeCollapsed -= OnEpisodeCollapsed;
        ApplicationController.instance.EventOrientationChanged -= UpdateOrientation;
    }

    #region orientation
    private void UpdateOrientation()
    {
        // Before Init there are no items to reset; Init lays them out for the orientation then.
        if (!gameObject.activeInHierarchy || !hasInit)
            return;

        // A coroutine cannot start on an inactive GameObject, which is why activity is checked
        // first.
        StartCoroutine(ResetItemsAfterOrientationChange());
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so childCount and GetChild(i) stay valid
    /// through the loop; callers must wait before adding new children.
    /// </summary>
    private void RemoveAllItems()
    {
        int itemCount = GetItemsCount();

        if (itemCount > 0)
        {
            for (int i = 0; i < itemCount; i++)
            {
                GameObject item = content.transform.GetChild(i).gameObject;
                Destroy(item);
                item = null;
            }
        }
    }

    /// <summary>
    /// Reads the selection before items are destroyed. Each wait lets the previous step settle: the
    /// old children are gone before new ones are added, and layout has run before styling and
    /// restoring the selection. The restore passes resetOrientation, so no Scrolling state is
    /// raised.
    /// </summary>
    IEnumerator ResetItemsAfterOrientationChange()
    {
        int maxTypes = episodeDataList.Count;

        scrollRect.StopMovement();
        LeanTween.cancel(this.gameObject);

        lastSelection = GetSelectedId();

        RemoveAllItems();

        yield return new WaitForEndOfFrame();

        if (enablePortraitReduction)
        {
            if (ScreenUtils.IsLandscape())
            {
                itemSize = itemSizeInit;
            }
            else
            {
                itemSize = itemSizeInit * portraitReduction;
            }
        }

        if (direction == Direction.Horizontal)
        {
            scrollRect.horizontalNormalizedPosition = 0;
        }
        else
        {
            scrollRect.verticalNormalizedPosition = 0;
        }

        for (int i = 0; i < maxTypes; i++)
        {
            // Positions are 1-based to match item ids and the accessibility reading order.
            AddItem(i + 1, episodeDataList[i]);
        }

        yield return new WaitForEndOfFrame();

        UpdateDimensions();
        UpdateItemsForPosition(scrollRect.normalizedPosition);

        yield return new WaitForEndOfFrame();

        if (hasInit)
            ScrollToItem(lastSelection, false, false, true);
    }

    #endregion

    #region overrides
    /// <summary>
    /// The first call builds items and starts the intro. Later calls raise a Scrolling and then a
    /// Selected change so listeners refresh; entering Selected also tracks analytics.
    /// </summary>
    override public void Init()
    {
        if (!hasInit)
        {
            AddEpisodes();

            int maxTypes = episodeDataList.Count;

            for (int i = 0; i < maxTypes; i++)
            {
                AddItem(i + 1, episodeDataList[i]);
            }

            // Toogle bad hack
            currentState = State.Selected;
            // The override applies even before hasInit, so this raises InitAnimation to listeners.
            ChangeState(State.InitAnimation);

            InitWithIntroAnimation();
        }
        else
        {
            // Toogle bad hack
            currentState = State.Selected;
            ChangeState(State.Scrolling);
            ChangeState(State.Selected);
        }
    }

    /// <summary>
    /// Entry 0 gets the localized all-theme title and every episode's artefacts in load order;
    /// entries from 1 on are the loaded episodes themselves.
    /// </summary>
    private void AddEpisodes()
    {
        episodeDataList = new List<EpisodeData>();

        EpisodeData themeEpisode = new EpisodeData();
        themeEpisode.title = GlobalStrings.AppCopy["NAVIGATION_ALL_THEME"];

        episodeDataList.Add(themeEpisode);

        List<ArtefactData> all = new List<ArtefactData>();


        foreach (var data in AssetLoader.instance.GetEpisodeDataList())
        {
            foreach (var item in data.artefacts)
            {
                all.Add(item);
            }

            episodeDataList.Add(data);
        }

        themeEpisode.artefacts = all.ToArray();
    }

    /// <summary>
    /// Starts half the range away from the target so the intro slides in. Target 0.25 starts at
    /// 0.75; target 0.75 would give 1.25, so it starts at 0.25 instead. The start is written after
    /// UpdateOrientationInit, whose layout resets the scroll to 0, and only on the horizontal axis.
    /// </summary>
    void InitWithIntroAnimation()
    {
        int selectedToPrevious = GetSelectedItemForPreviousArtefact();
        float centerScreen = 0.5f;
        float selected = GetPositionToItem(selectedToPrevious);
        float nextPosition = selected + centerScreen;

        if (nextPosition > 1)
        {
            nextPosition = selected - centerScreen;
        }

        UpdateOrientationInit();
        scrollRect.horizontalNormalizedPosition = nextPosition;
        UpdateItemsForPosition(scrollRect.normalizedPosition);

        // Set only after the layout, so UpdateOrientationInit above does not scroll back to
        // lastSelection.
        hasInit = true;

        // Set directly so no event fires; the ScrollToItem call raises Scrolling and, on
        // completion, Selected.
        currentState = State.Selected;

        ScrollToItem(selectedToPrevious, true, false);
    }

    #endregion

    private void OnEpisodeCollapsed()
    {
        Show();
    }

    /// <summary>
    /// Overload for episode entries. It does not call UpdateDimensions and leaves layout to the
    /// caller. position also sets the item's manual accessibility order under the enclosing
    /// AccessibleUIGroupRoot.
    /// </summary>
    public void AddItem(int position, EpisodeData data)
    {
        float itemPosition = position * itemSize * scaleMin;

        GameObject item = Instantiate(prefabItem, Vector3.zero, Quaternion.identity) as GameObject;
        item.layer = LayerMask.NameToLayer("UI");
        item.transform.SetParent(content.transform);

        RectTransform itemRectTransform = item.GetComponent<RectTransform>();

        if (direction == Direction.Horizontal)
        {
            itemRectTransform.anchoredPosition = new Vector2(itemPosition, 0);
        }
        else
        {
            itemRectTransform.anchoredPosition = new Vector2(0, itemPosition);
        }
        UAP_BaseElement element = item.GetComponentInChildren<UAP_BaseElement>();
        element.m_ManualPositionOrder = position;
        element.m_ManualPositionParent = GetComponentInParent<AccessibleUIGroupRoot>().gameObject;

        EpisodesCarouselItem carouselItem = item.GetComponent<EpisodesCarouselItem>();
        carouselItem.InitWithEpisodeData(data, position, this);
    }

    #region public methods

    public bool IsAllTheme()
    {
        return GetSelectedId() == 0;
    }

    public EpisodeData GetSelectedItem()
    {
        // The index is used directly as a list index and is not clamped.
        int selected = GetSelectedId();
        return episodeDataList[selected];
    }

    public float GetSelectedItemTextHeight()
    {
        int selected = GetSelectedId();
        // The child index equals the selection index because items are added in list order.
        GameObject item = content.transform.GetChild(selected).gameObject;

        EpisodesCarouselItem carouselItem = item.GetComponent<EpisodesCarouselItem>();
        RectTransform rectTransform = carouselItem.label.GetComponent<RectTransform>();
        return rectTransform.rect.height;
    }

    /// <summary>
    /// Starts at 1 to skip the all-theme entry, which holds every artefact. Returns 0, the
    /// all-theme item, when the previous artefact is in no episode.
    /// </summary>
    public int GetSelectedItemForPreviousArtefact()
    {

        for (int i = 1; i < episodeDataList.Count; i++)
        {
            foreach (var artefact in episodeDataList[i].artefacts)
            {
                if (artefact == LoadHistory.Instance.GetPreviousData())
                {
                    return i;
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// Index of the previously loaded artefact within the selected entry's artefacts, or 0. A match
    /// counts only when the all-theme entry is selected or the artefact's episode + 1 equals the
    /// selection, e.g. episode 2 on item 3. With several matches, the last one wins.
    /// </summary>
    public int GetLoadedArtefactId()
    {
        EpisodeData currentData = GetSelectedItem();
        ArtefactData previousData = LoadHistory.Instance.GetPreviousData();
        int selected = GetSelectedId();

        int result = 0;
        int count = 0;
        foreach (ArtefactData data in currentData.artefacts)
        {
            if (previousData != null && data == LoadHistory.Instance.GetPreviousData())
            {
                if ((previousData.episode + 1) == selected ||
                     selected == 0)
                {
                    result = count;
                }
            }

            count += 1;
        }

        return result;
    }

    #endregion

    /// <summary>
    /// Activates the parent before fading it in, and cancels any running fade so Hide's completion
    /// cannot deactivate it afterwards.
    /// </summary>
    private void Show()
    {
        transform.parent.gameObject.SetActive(true);

        LeanTween.cancel(transform.parent.gameObject);

        CanvasGroup cGroup = transform.parent.gameObject.GetComponent<CanvasGroup>();
        LeanTween.alphaCanvas(cGroup, 1, fadeSpeed);
    }

    /// <summary>
    /// The parent is deactivated only when the fade completes, in OnHide.
    /// </summary>
    private void Hide()
    {
        LeanTween.cancel(transform.parent.gameObject);

        CanvasGroup cGroup = transform.parent.gameObject.GetComponent<CanvasGroup>();
        LeanTween.alphaCanvas(cGroup, 0, fadeSpeed).setOnComplete(OnHide);
    }

    private void OnHide()
    {
        transform.parent.gameObject.SetActive(false);
    }

    private void DispatchStateChanged()
    {
        if (OnStateChanged != null)
        {
            OnStateChanged(this);
        }
    }

    #region public overrides

    /// <summary>
    /// No hasInit guard here. Entering Selected sends an analytics event with the selected entry's
    /// title before the state is stored.
    /// </summary>
    public override void ChangeState(State state)
    {
        if (state != currentState)
        {
            if (state == State.Selected)
                AnalyticsController.instance.TrackButton("Theme Selected", GetSelectedItem().title);

            previousState = currentState;
            currentState = state;
            DispatchStateChanged();
        }
    }

    #endregion

    /// <summary>
    /// The panel hides only when a listener exists to receive the expanded entry.
    /// </summary>
    public void DispatchOnEpisodeExpanded()
    {
        if (OnEpisodeExpanded != null)
        {
            OnEpisodeExpanded(GetSelectedItem());
            Hide();
        }
    }
}
