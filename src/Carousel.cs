/*
 * Lays out a row or column of prefab items inside a ScrollRect's content, scales and fades each
 * one by its distance from the viewport centre, and snaps the scroll to the nearest item.
 * Normalized scroll positions 0..1 map linearly onto item centres placed symmetrically around
 * zero. FindNearestTo, GetRelativeToPosition and GetPositionToItem all derive from GetTotalSize,
 * so they must agree with the placement in UpdateDimensions. Pointer release, HasMoved, the arrow
 * buttons and accessibility focus can all lead to ScrollToItem, which tweens the normalized
 * position and moves the state from Scrolling to Selected. ChangeState has no effect until hasInit
 * is set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Carousel : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public enum Direction
    {
        Horizontal,
        Vertical,
    }

    public enum State
    {
        InitAnimation,
        Scrolling,
        Selected,
    }

    public GameObject content;
    public Button nextButton;
    public Button prevButton;

    public GameObject prefabItem;

    /// <summary>
    /// Distance in content units between neighbouring item centres before itemPadding is added;
    /// UpdateDimensions also uses it as each item's size along the scroll axis.
    /// </summary>
    public float itemSize = 100;
    public float itemPadding = 0;

    /// <summary>
    /// Scale and alpha for items half an itemSize or more from the centre; nearer items are
    /// interpolated up to 1.
    /// </summary>
    public float scaleMin = 0.7f;
    public float alphaMin = 0.5f;

    public Direction direction = Direction.Horizontal;

    /// <summary>
    /// Compared with the absolute ScrollRect velocity along the scroll axis; at or below it, a
    /// released or coasting scroll snaps to the nearest item.
    /// </summary>
    public float stoppingTreshold = 100;
    /// <summary>
    /// Seconds of tween per unit of normalized distance per item, as used in ScrollToItem.
    /// </summary>
    public float speedMax = 0.3f;

    /// <summary>
    /// Factor applied to itemSizeInit in portrait when enablePortraitReduction is set, e.g. 100 *
    /// 0.5 = 50.
    /// </summary>
    [Range(0,1)]
    public float portraitReduction = 0.5f;
    public bool enablePortraitReduction = false;
    /// <summary>
    /// Mirrors both placement and index lookup, so item 0 sits at the far end of the content.
    /// </summary>
    public bool reverseOrder = false;

    protected ScrollRect scrollRect;
    /// <summary>
    /// One minus the minimum scale and alpha: the amount added back as an item approaches the
    /// centre.
    /// </summary>
    protected float scaleMinDif;
    protected float alphaMinDif;
    /// <summary>
    /// Set when a pointer is released while the scroll is still fast; HasMoved then snaps once
    /// velocity drops to stoppingTreshold.
    /// </summary>
    protected bool isAutoSnap = false;

    protected State currentState;
    protected State previousState;
    protected bool hasInit = false;
    /// <summary>
    /// Item index remembered before a relayout so the scroll can return to it afterwards.
    /// </summary>
    protected int lastSelection = 0;

    /// <summary>
    /// Unreduced itemSize, captured in Awake so repeated orientation changes scale from the
    /// original value instead of compounding.
    /// </summary>
    protected float itemSizeInit = 0;

    virtual protected void Awake()
    {
        itemSizeInit = itemSize;
        scaleMinDif = 1.0f - scaleMin;
        alphaMinDif = 1.0f - alphaMin;
        // Every scroll read and write in this class goes through this ScrollRect, so it must sit
        // on the same GameObject.
        scrollRect = transform.gameObject.GetComponent<ScrollRect>();

        if (nextButton != null)
            nextButton.onClick.AddListener(ScrollToNextItem);

        if (prevButton != null)
            prevButton.onClick.AddListener(ScrollToPreviousItem);
        
    }

    protected void Start()
    {
    }

    protected void OnDestroy()
    {
    }

    /// <summary>
    /// Last accessibility focus seen, so Update scrolls only when focus moves to a different
    /// object.
    /// </summary>
    private GameObject _last = null;

    protected void Update()
    {
        if (UAP_AccessibilityManager.IsEnabled())
        {
            var target = UAP_AccessibilityManager.GetCurrentFocusObject();

            if (target != _last)
            {
                if (target)
                {
                    // Focus may land on a child of an item; the item's id is 1-based, hence id - 1
                    // for the index.
                    CarouselItem item = target.GetComponentInParent<CarouselItem>();

                    if (item != null)
                        ScrollToItem(item.id - 1);
                }

                _last = target;
            }
        }

    }


    /// <summary>
    /// Stops inertia and any running scroll tween, then records the selected index while the old
    /// geometry still holds. It resizes items for the current orientation and lays them out again,
    /// which resets the scroll to 0. Once initialised, it returns to the remembered item with a
    /// short silent tween that does not switch to Scrolling.
    /// </summary>
    public void UpdateOrientationInit()
    {
        scrollRect.StopMovement();
        LeanTween.cancel(gameObject);

        lastSelection = GetSelectedId();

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

            UpdateDimensions();
        }

        UpdateItemsForPosition(scrollRect.normalizedPosition);

        if (hasInit)
            ScrollToItem(lastSelection, false, false, true);
    }

    /// <summary>
    /// Creates five sample items with ids 1..5. hasInit is set only after UpdateOrientationInit, so
    /// the first layout does not scroll back to lastSelection.
    /// </summary>
    virtual public void Init()
    {
        int size = 5;
        for (int i = 1; i <= size; i++)
        {
            var itemData = new Dictionary<string, string>();
            itemData.Add("item", i.ToString());
            AddItem(i, itemData);
        }

        UpdateItemsForPosition(scrollRect.normalizedPosition);
        UpdateOrientationInit();

        hasInit = true;

        // Toogle bad hack
        currentState = State.Selected;
        // With currentState forced to Selected, these two calls leave previousState at Scrolling
        // and currentState at Selected. They take effect only because hasInit is already true.
        ChangeState(State.Scrolling);
        ChangeState(State.Selected);
    }

    /// <summary>
    /// The anchored position set here is provisional: UpdateDimensions at the end places every
    /// child again by its sibling index. The "item" entry of itemData becomes the item's id in
    /// CarouselItem.InitWithData.
    /// </summary>
    public void AddItem(int position, Dictionary<string, string> itemData)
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

        CarouselItem carouselItem = item.GetComponent<CarouselItem>();
        carouselItem.InitWithData(itemData, this);

        UpdateDimensions();
    }

    /// <summary>
    /// Ignored before Init. Requesting the current state again leaves previousState untouched.
    /// </summary>
    virtual public void ChangeState(State state)
    {
        if (!hasInit)
            return;

        if (state != currentState)
        {
            previousState = currentState;
            currentState = state;
        }
    }

    public bool IsCurrentState(State state)
    {
        if (currentState == state)
            return true;

        return false;
    }

    public State GetCurrentState()
    {
        return currentState;
    }

    public State GePreviousState()
    {
        return previousState;
    }

    public int GetSelectedId()
    {
        return FindNearestTo(scrollRect.normalizedPosition);
    }

    /// <summary>
    /// True when the normalized position along the active axis is within 0.001 of item i's
    /// position, or when there is exactly one item.
    /// </summary>
    public bool IsItemSelected(int i)
    {
        if (GetItemsCount() == 1)
            return true;

        float newPosition = GetPositionToItem(i);

        Vector2 oldPos = scrollRect.normalizedPosition;

        Vector2 newPos;
        if (direction == Direction.Horizontal)
        {
            newPos = new Vector2(newPosition, scrollRect.normalizedPosition.y);
        }
        else
        {
            newPos = new Vector2(scrollRect.normalizedPosition.x, newPosition);
        }

        Vector2 diff = oldPos - newPos;

        float distance;
        if (direction == Direction.Horizontal)
        {
            distance = Mathf.Abs(diff.x);
        }
        else
        {
            distance = Mathf.Abs(diff.y);
        }

        if(distance <= 0.001f)
            return true;

        return false;
    }

    #region IPointerUpHandler implementation
    /// <summary>
    /// A slow release snaps right away; a fast fling is left to coast, and HasMoved snaps it later.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        float diff = GetDiff();
        if (diff <= stoppingTreshold)
        {
            scrollRect.StopMovement();
            var position = FindNearestTo(scrollRect.normalizedPosition);
            ScrollToItem(position);
        }
        else
        {
            isAutoSnap = true;
        }
    }
    #endregion

    #region IPointerDownHandler implementation
    public void OnPointerDown(PointerEventData eventData)
    {
        isAutoSnap = false;
        ChangeState(State.Scrolling);
    }
    #endregion

    /// <summary>
    /// Takes a normalized scroll position, restyles the items for it and, during a coasting fling,
    /// snaps once velocity has fallen to stoppingTreshold. ScrollToItem clears isAutoSnap, so this
    /// snap happens once per fling.
    /// </summary>
    public void HasMoved(Vector2 newPosition)
    {
        UpdateItemsForPosition(newPosition);

        if (isAutoSnap)
        {
            float diff = GetDiff();
            if (diff <= stoppingTreshold)
            {
                scrollRect.StopMovement();
                var position = FindNearestTo(newPosition);
                ScrollToItem(position);
            }
        }
    }
        
    /// <summary>
    /// Absolute ScrollRect velocity along the scroll axis; velocity on the other axis is ignored.
    /// </summary>
    protected float GetDiff()
    {
        float velocity;
        if (direction == Direction.Horizontal)
        {
            velocity = Mathf.Abs(scrollRect.velocity.x);
        }
        else
        {
            velocity = Mathf.Abs(scrollRect.velocity.y);
        }
            
        return velocity;
    }

    /// <summary>
    /// Wraps from the last item to the first, e.g. with 5 items, index 4 goes to 0. Does nothing
    /// when there are no items.
    /// </summary>
    public void ScrollToNextItem()
    {
        int item = FindNearestTo(scrollRect.normalizedPosition);
        int count = GetItemsCount();

        if (count <= 0)
            return;

        if (item < count - 1)
            ScrollToItem(item + 1);
        else
            ScrollToItem(0);
    }

    /// <summary>
    /// Wraps from the first item to the last, e.g. with 5 items, index 0 goes to 4.
    /// </summary>
    public void ScrollToPreviousItem()
    {
        int item = FindNearestTo(scrollRect.normalizedPosition);
        int count = GetItemsCount();

        if (count <= 0)
            return;

        if (item > 0)
            ScrollToItem(item - 1);
        else
            ScrollToItem(count - 1);
    }

    /// <summary>
    /// resetOrientation skips the switch to Scrolling, so restoring a layout does not look like
    /// user scrolling; completion still sets Selected. Clearing isAutoSnap stops HasMoved from
    /// snapping again while the tween runs.
    /// </summary>
    public void ScrollToItem(int i, bool anim = true, bool playAudio = true, bool resetOrientation = false)
    {
        if (!resetOrientation)
            ChangeState(State.Scrolling);

        isAutoSnap = false;

        float newPosition = GetPositionToItem(i);

        Vector2 oldPos = scrollRect.normalizedPosition;

        Vector2 newPos;
        if (direction == Direction.Horizontal)
        {
            newPos = new Vector2(newPosition, scrollRect.normalizedPosition.y);
        }
        else
        {
            newPos = new Vector2(scrollRect.normalizedPosition.x, newPosition);
        }

        Vector2 diff = oldPos - newPos;

        float distance;
        if (direction == Direction.Horizontal)
        {
            distance = Mathf.Abs(diff.x);
        }
        else
        {
            distance = Mathf.Abs(diff.y);
        }

        // Time grows with distance and count: going from 0 to 1 over 5 items takes 1 * 5 * 0.3 =
        // 1.5 s with the default speedMax.
        float time = distance * GetItemsCount() * speedMax;

        // With accessibility on, the position jumps at once and completion runs within this call,
        // with no tween or sound.
        if(UAP_AccessibilityManager.IsEnabled()){
            scrollRect.normalizedPosition = newPos;
            OnScrollTweenComplete();
        }
        else if (anim)
        {
            if (playAudio)
                AudioManager.instance.PlaySFX("carouselChange");

            // Tweens are tied to this GameObject, so LeanTween.cancel(gameObject) in
            // UpdateOrientationInit stops them.
            LeanTween.value(this.gameObject, oldPos, newPos, time)
                .setEase(LeanTweenType.easeInOutSine)
                .setOnUpdateVector2(OnScrollTweenUpdate)
                .setOnComplete(OnScrollTweenComplete);
        }
        else
        {
            // Without animation, a fixed 0.1 s tween is still used, so completion goes through the
            // same callback.
            LeanTween.value(this.gameObject, oldPos, newPos, 0.1f)
                .setOnUpdateVector2(OnScrollTweenUpdate)
                .setOnComplete(OnScrollTweenComplete);
        }
    }

    protected void OnScrollTweenUpdate(Vector2 newPos)
    {
        scrollRect.normalizedPosition = newPos;
    }

    protected void OnScrollTweenComplete()
    {
        ChangeState(State.Selected);
    }

    /// <summary>
    /// Converts the scroll position to the content coordinate at the viewport centre, then styles
    /// each child by its distance from that point along the scroll axis.
    /// </summary>
    protected void UpdateItemsForPosition(Vector2 position)
    {
        int itemCount = GetItemsCount();
        float currentPosition = GetRelativeToPosition(position);

        float minRange = currentPosition - itemSize * 0.5f;
        float maxRange = currentPosition + itemSize * 0.5f;

        float minDif = currentPosition - minRange;
        float maxDif = maxRange - currentPosition;

        float newScale = scaleMin;
        float newAlpha = alphaMin;

        if (itemCount > 0)
        {
            for (int i = 0; i < itemCount; i++)
            {
                GameObject item = content.transform.GetChild(i).gameObject;
                RectTransform itemRectTransform = item.GetComponent<RectTransform>();

                float itemPosition;

                if (direction == Direction.Horizontal)
                {
                    itemPosition = itemRectTransform.anchoredPosition.x;
                }
                else
                {
                    itemPosition = itemRectTransform.anchoredPosition.y;
                }

                // Items half an itemSize or more away keep the minimum scale and alpha.
                if (itemPosition <= minRange)
                {
                    newScale = scaleMin;
                    newAlpha = alphaMin;
                }
                else if (itemPosition >= maxRange)
                {
                    newScale = scaleMin;
                    newAlpha = alphaMin;
                }
                else if (itemPosition < currentPosition)
                {
                    // Linear ramp: with itemSize 100 and scaleMin 0.7, an item 25 units left of
                    // centre gets posDif 25 and rDif 25 / 50 = 0.5, so its scale is 0.7 + 0.5 *
                    // 0.3 = 0.85.
                    float posDif = itemPosition - minRange;

                    float rDif = posDif / minDif;

                    newScale = (scaleMin + rDif * scaleMinDif);
                    newAlpha = (alphaMin + rDif * alphaMinDif);
                }
                else if (itemPosition > currentPosition)
                {
                    float posDif = maxRange - itemPosition;

                    float rDif = posDif / maxDif;

                    newScale = (scaleMin + rDif * scaleMinDif);
                    newAlpha = (alphaMin + rDif * alphaMinDif);
                }
                else
                {
                    // Only an item exactly at the centre gets full scale and alpha.
                    newScale = newAlpha = 1;
                }

                CarouselItem script = item.GetComponent<CarouselItem>();
                script.UpdateStyle(newScale, newAlpha);
            }
        }
    }

    /// <summary>
    /// Lays children out centred on 0 with a step of itemSize + itemPadding: 5 items with step 100
    /// give totalSize 400 and positions -200, -100, 0, 100, 200 (reversed: 200 down to -200). It
    /// also sets content's offsetMax along the axis to totalSize and resets the scroll to 0, so
    /// callers that need the old selection must read it first.
    /// </summary>
    protected void UpdateDimensions()
    {
        int itemCount = GetItemsCount();
        float totalSize = GetTotalSize();
        float position = GetOffsetForSize(totalSize);

        RectTransform rectTransform = content.GetComponent<RectTransform>();

        if (direction == Direction.Horizontal)
        {
            scrollRect.horizontalNormalizedPosition = 0;
            rectTransform.offsetMax = new Vector2(totalSize, rectTransform.offsetMax.y);
        }
        else
        {
            scrollRect.verticalNormalizedPosition = 0;
            rectTransform.offsetMax = new Vector2(rectTransform.offsetMax.x, totalSize);
        }

        for (int i = 0; i < itemCount; i++)
        {
            GameObject item = content.transform.GetChild(i).gameObject;
            RectTransform itemRectTransform = item.GetComponent<RectTransform>();

            if (direction == Direction.Horizontal)
            {
                if (reverseOrder)
                    itemRectTransform.anchoredPosition = new Vector2((totalSize) - ((i * (itemSize + itemPadding))) - position, itemRectTransform.anchoredPosition.y);
                else
                    itemRectTransform.anchoredPosition = new Vector2((i * (itemSize + itemPadding)) - position, itemRectTransform.anchoredPosition.y);

                itemRectTransform.sizeDelta = new Vector2(itemSize, itemRectTransform.sizeDelta.y);
            }
            else
            {
                if (reverseOrder)
                    itemRectTransform.anchoredPosition = new Vector2(itemRectTransform.anchoredPosition.x, (totalSize) - ((i * (itemSize + itemPadding))) - position);
                else
                    itemRectTransform.anchoredPosition = new Vector2(itemRectTransform.anchoredPosition.x, (i * (itemSize + itemPadding)) - position);

                itemRectTransform.sizeDelta = new Vector2(itemRectTransform.sizeDelta.x, itemSize);
            }
        }

        // Forces layout and a canvas update now, so positions read in the same frame reflect the
        // new sizes.
        if (direction == Direction.Horizontal)
        {
            scrollRect.SetLayoutHorizontal();
        }
        else
        {
            scrollRect.SetLayoutVertical();
        }
        scrollRect.Rebuild(CanvasUpdate.PostLayout);

        Canvas.ForceUpdateCanvases();
    }

    protected int GetItemsCount()
    {
        return content.transform.childCount;
    }

    /// <summary>
    /// Span from the first to the last item's centre, so it is 0 for one item, which
    /// GetPositionToItem maps to 0.
    /// </summary>
    protected float GetTotalSize()
    {
        int itemCount = GetItemsCount() - 1;
        return (itemCount) * (itemSize + itemPadding);
    }

    /// <summary>
    /// Undoes the centring to get totalSize * n, divides by the step and rounds. For n 0.6 and
    /// totalSize 400: 240 / 100 = 2.4, item 2; reversed: (400 - 240) / 100 = 1.6, also item 2. One
    /// item always gives 0, and the result is not clamped to the item range.
    /// </summary>
    protected int FindNearestTo(Vector2 position)
    {
        float totalSize = GetTotalSize();
        float offset = GetOffsetForSize(totalSize);
        float adjusted = GetRelativeToPosition(position) + offset;
        int nearestItem;

        if (reverseOrder)
            nearestItem = Mathf.RoundToInt((totalSize - adjusted) / (itemSize + itemPadding));
        else
            nearestItem = Mathf.RoundToInt(adjusted / (itemSize + itemPadding));

        return nearestItem;
    }

    /// <summary>
    /// Maps normalized 0..1 onto -totalSize/2..totalSize/2, the span UpdateDimensions places items
    /// in, so 0.5 maps to 0.
    /// </summary>
    protected float GetRelativeToPosition(Vector2 position)
    {
        float normalizedPosition;
        if (direction == Direction.Horizontal)
        {
            normalizedPosition = position.x;
        }
        else
        {
            normalizedPosition = position.y;
        }

        float totalSize = GetTotalSize();
        float offset = GetOffsetForSize(totalSize);
        float adjusted = (totalSize * normalizedPosition) - offset;

        return adjusted;
    }

    /// <summary>
    /// Inverse of FindNearestTo; both must use the same step and reverse rule.
    /// </summary>
    protected float GetPositionToItem(int item)
    {
        var totalSize = GetTotalSize();
        var position = 0f;
        if (reverseOrder)
            position = ((totalSize - item * (itemSize + itemPadding)));
        else
            position = (item * (itemSize + itemPadding));
        // Maps an index onto 0..1: item 2 of 5 with step 100 is 200 / 400 = 0.5. A single item is at 0.
        var normalized = (totalSize != 0) ? position / totalSize : 0f;

        return normalized;
    }

    protected float GetOffsetForSize(float size)
    {
        return size * .5f;
    }
}
