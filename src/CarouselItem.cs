/*
 * Per-item component that passes drag and pointer-down events up to the carousel's GameObject, so
 * a drag started on an item still moves the ScrollRect. A tap without a drag becomes a scroll to
 * that item. isDragging is set on begin-drag and cleared on the next pointer-down, which stops a
 * release after dragging from counting as a click. UpdateStyle applies the scale and alpha the
 * carousel computes.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(CanvasGroup))]
public class CarouselItem : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public GameObject container;
    public GameObject label;

    protected Carousel carousel;

    protected Dictionary<string, object> itemData; 

    /// <summary>
    /// 1-based position; the carousel's index for this item is id - 1.
    /// </summary>
    public int id = 0;

    protected bool isDragging = false;

    /// <summary>
    /// Sets the width to carousel.itemSize and takes id from the "item" entry. A missing entry
    /// gives 1, and null data keeps the current id. int.Parse throws on text that is not an
    /// integer.
    /// </summary>
    public void InitWithData(Dictionary<string, string> data, Carousel c)
    {
        this.carousel = c;
        RectTransform rectTransform = transform.gameObject.transform.GetComponent<RectTransform>();

        if (carousel != null)
        {
            rectTransform.sizeDelta = new Vector2(carousel.itemSize, rectTransform.sizeDelta.y);
        }

        if (data != null)
        {
            string text;
            if (data.TryGetValue("item", out text))
            {
                id = int.Parse(text);
            }
            else
            {
                id = 1;
            }
        }
    }

    virtual public void UpdateStyle(float scale, float alpha)
    {
        RectTransform rt = gameObject.GetComponent<RectTransform>();
        // Uniform scale on all three axes; alpha goes through the CanvasGroup that
        // RequireComponent guarantees.
        rt.localScale = new Vector3(scale, scale, scale);

        CanvasGroup cg = gameObject.GetComponent<CanvasGroup>();
        cg.alpha = alpha;
    }

    #region IBeginDragHandler implementation
    public void OnBeginDrag(PointerEventData eventData)
    {
        isDragging = true;
        ExecuteEvents.ExecuteHierarchy(carousel.gameObject, eventData, ExecuteEvents.beginDragHandler);
    }
    #endregion

    #region IDragHandler implementation
    public void OnDrag(PointerEventData eventData)
    {
        ExecuteEvents.ExecuteHierarchy(carousel.gameObject, eventData, ExecuteEvents.dragHandler);
    }
    #endregion

    #region IEndDragHandler implementation
    public void OnEndDrag(PointerEventData eventData)
    {
        ExecuteEvents.ExecuteHierarchy(carousel.gameObject, eventData, ExecuteEvents.endDragHandler);
        // Pointer-up is not forwarded from items, so the snap-or-coast decision is made here when
        // the drag ends.
        carousel.OnPointerUp(eventData);
    }
    #endregion

    #region IPointerDownHandler implementation
    public void OnPointerDown(PointerEventData eventData)
    {
        isDragging = false;
        ExecuteEvents.ExecuteHierarchy(carousel.gameObject, eventData, ExecuteEvents.pointerDownHandler);
    }
    #endregion

    #region IPointerUpHandler implementation
    public void OnPointerUp(PointerEventData eventData)
    {
    }
    #endregion

    #region IPointerClickHandler implementation
    public void OnPointerClick(PointerEventData eventData)
    {
        if (!isDragging)
        {
            OnItemClick();
        }
    }
    #endregion

    virtual public void OnItemClick()
    {
        carousel.ScrollToItem(id - 1);
    }
}
