/*
 * Lets a scroll view sit inside another scroll view and share drags with the nearest ancestor
 * ScrollRect. At the start of each drag, the larger axis of the first pointer delta is saved as
 * the drag direction. Each view then takes the drag only if it scrolls along that axis, so both
 * can move when both allow it. The saved direction is used for the rest of the drag and cleared
 * when it ends. Wheel scrolling always goes to the parent.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ProxyScrollRect : ScrollRect,
    IDragHandler, IBeginDragHandler, IEndDragHandler, IScrollHandler
{
    enum DragDirection
    {
        None,
        Horizontal,
        Vertical
    }

    /// <summary>
    /// Stays None between drags, so both checks return false if OnDrag arrives without OnBeginDrag.
    /// </summary>
    ProxyScrollRect.DragDirection currentDragDirection;

    ScrollRect parentScrollRect;

    protected override void Start()
    {
        base.Start();
        if( transform.parent != null )
        {
            // The search starts at the parent because GetComponentInParent also checks this
            // object, which would return this view itself.
            parentScrollRect = transform.parent.GetComponentInParent<ScrollRect>();
        }
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        currentDragDirection = GetDragDirection(eventData);

        if( ShouldMoveSelf() )
        {
            base.OnBeginDrag(eventData);

            if( parentScrollRect != null )
            {
                // Stops the parent's leftover inertia so it does not keep gliding while this view
                // takes the drag.
                parentScrollRect.StopMovement();
            }
        }

        if( parentScrollRect != null && ShouldMoveParent() )
        {
            parentScrollRect.OnBeginDrag(eventData);
        }
    }

    public override void OnDrag(PointerEventData eventData)
    {
        if( ShouldMoveSelf() )
        {
            base.OnDrag(eventData);
        }

        if( parentScrollRect != null && ShouldMoveParent() )
        {
            parentScrollRect.OnDrag(eventData);
        }
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        if( ShouldMoveSelf() )
        {
            base.OnEndDrag(eventData);
        }

        if( parentScrollRect != null && ShouldMoveParent() )
        {
            parentScrollRect.OnEndDrag(eventData);
        }

        currentDragDirection = ProxyScrollRect.DragDirection.None;
    }

    /// <summary>
    /// This view never scrolls from the wheel itself, and without a parent the event is dropped.
    /// </summary>
    public override void OnScroll(PointerEventData eventData)
    {
        if( parentScrollRect != null )
        {
            parentScrollRect.OnScroll(eventData);
        }
    }

    ProxyScrollRect.DragDirection GetDragDirection(PointerEventData eventData)
    {
        // Ties go to Vertical: a delta of (3, 3) gives Vertical, while (5, -2) gives Horizontal
        // because 5 > 2.
        return ( Mathf.Abs(eventData.delta.x) > Mathf.Abs(eventData.delta.y) ?
            ProxyScrollRect.DragDirection.Horizontal :
            ProxyScrollRect.DragDirection.Vertical );
    }

    bool ShouldMoveSelf()
    {
        return ShouldMoveScrollRect(this);
    }

    bool ShouldMoveParent()
    {
        return ShouldMoveScrollRect(parentScrollRect);
    }

    /// <summary>
    /// This is called with the parent only after a null check.
    /// </summary>
    bool ShouldMoveScrollRect(ScrollRect scrollRect)
    {
        if( scrollRect.horizontal && currentDragDirection == ProxyScrollRect.DragDirection.Horizontal )
        {
            return true;
        }
        if( scrollRect.vertical && currentDragDirection == ProxyScrollRect.DragDirection.Vertical )
        {
            return true;
        }
        return false;
    }
}
