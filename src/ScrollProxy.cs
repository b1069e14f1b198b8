/*
 * Gives an object no scrolling of its own and forwards every drag and wheel event to the nearest
 * ScrollRect above it. This lets content inside a scroll view still scroll that view.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollProxy : MonoBehaviour,
    IDragHandler, IBeginDragHandler, IEndDragHandler, IScrollHandler
{
    ScrollRect parentScrollRect;

    /// <summary>
    /// If no ancestor ScrollRect is found, every handler does nothing.
    /// </summary>
    protected virtual void Start() 
    {
        if( transform.parent != null )
        {
            // The search starts at the parent, so a ScrollRect on this same object is skipped.
            parentScrollRect = transform.parent.GetComponentInParent<ScrollRect>();
        }
    }

    public virtual void OnDrag(PointerEventData eventData)
    {
        if( parentScrollRect != null )
        {
            parentScrollRect.OnDrag(eventData);
        }
    }

    public virtual void OnBeginDrag(PointerEventData eventData)
    {
        if( parentScrollRect != null )
        {
            parentScrollRect.OnBeginDrag(eventData);
        }
    }

    public virtual void OnEndDrag(PointerEventData eventData)
    {
        if( parentScrollRect != null )
        {
            parentScrollRect.OnEndDrag(eventData);
        }
    }

    public virtual void OnScroll(PointerEventData eventData)
    {
        if( parentScrollRect != null )
        {
            parentScrollRect.OnScroll(eventData);
        }
    }
}
