/*
 * Implements a paged horizontal carousel on a ScrollRect. Each frame, Update eases the content's
 * anchored x toward the position that centers the current page's view, so every navigation path
 * only needs to change CurrentPage. Pages change through arrow buttons, arrow keys, horizontal
 * wheel steps, dot clicks and drags: a quick flick moves one page, and a slower drag snaps to the
 * nearest item. UpdateItems resizes the dots, clamps CurrentPage and refreshes the arrows and
 * dots. The model-typed subclass first grows or shrinks ItemViews from ItemPrefab and binds each
 * view to its model.
 */
using System;
using System.Collections.Generic;
using Drasaren.DSPUtilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Holds a model list and keeps exactly one view per model, so ItemCount follows the models rather
/// than the content's children.
/// </summary>
public abstract class SnappingScrollView<TModel, TView> : SnappingScrollView<TView>
    where TView : PagedListRow<TModel>
{
    public TView ItemPrefab;

    private List<TModel> items = new List<TModel>();

    public override int ItemCount
    {
        get { return this.items.Count; }
    }

    public void Clear()
    {
        this.items.Clear();
        this.UpdateItems();
    }

    public void AddRange(IEnumerable<TModel> collection)
    {
        this.items.AddRange(collection);
        this.UpdateItems();
    }

    protected override void UpdateItems()
    {
        // Views are added or removed only at the end, so existing views are reused and rebound in
        // order.
        while (this.ItemViews.Count < this.ItemCount)
            this.ItemViews.Add(
             ScrollRect.content.InstantiateAndPrepare<TView>(this.ItemPrefab, false));

        while (this.ItemCount < this.ItemViews.Count)
        {
            UnityEngine.Object.Destroy(
             this.ItemViews[this.ItemViews.Count - 1].gameObject);
            this.ItemViews.RemoveAt(this.ItemViews.Count - 1);
        }

        for (int i = 0; i < this.ItemCount; i++)
            this.ItemViews[i].Initialize(this.items[i]);

        base.UpdateItems();
    }
}

[RequireComponent(typeof(ScrollRect))]
public abstract class SnappingScrollView<TView> : MonoBehaviour,
    IBeginDragHandler, IEndDragHandler, IScrollHandler
    where TView : Component
{
    /// <summary>
    /// A drag shorter than 0.3 s of unscaled time whose horizontal travel exceeds 150 screen pixels
    /// counts as a flick.
    /// </summary>
    private const float FlickMaxTime = .3f;
    private const int FlickMinDistance = 150;

    public GameObject DotRoot;
    public CarouselDot DotPrefab;
    public GameObject LeftButton;
    public GameObject RightButton;

    public bool ControlWithArrowKeys = true;
    public List<TView> ItemViews = new List<TView>();

    private bool dragging;
    private float dragStartTime;
    /// <summary>
    /// Real time of the last accepted wheel step, which limits wheel input to one page per 0.4 s.
    /// </summary>
    private float lastScrollTime;
    private int currentPage;

    private Dots dots;

    /// <summary>
    /// Stays false until one frame after Awake, and Update does nothing before then.
    /// </summary>
    private bool isLayoutReady;

    public event EventHandler CurrentPageChanged;

    public ScrollRect ScrollRect { get; private set; }

    public virtual int ItemCount
    {
        get { return this.ScrollRect == null ? 0 : this.ScrollRect.content.childCount; }
    }

    public int CurrentPage
    {
        get { return this.currentPage; }
        private set
        {
            if (this.currentPage != value)
            {
                this.currentPage = value;

                if (CurrentPageChanged != null)
                    this.CurrentPageChanged(this, EventArgs.Empty);
            }
        }
    }

    public bool Dragging
    {
        get { return this.dragging; }
    }

    protected virtual void Awake()
    {
        this.ScrollRect = this.GetComponent<ScrollRect>();
        // Inertia and wheel scrolling are turned off because this class positions the content
        // itself.
        this.ScrollRect.inertia = false;
        this.ScrollRect.scrollSensitivity = 0f;

        if (this.DotRoot != null && this.DotPrefab != null)
            this.dots = new Dots(this.DotRoot, this.DotPrefab);

        MonoBehaviourCoroutineExtensions.DelayedCallFrames(this, 1, () => this.isLayoutReady = true);
    }

    public void OnLeftClicked()
    {
        this.NavigateToPage(this.CurrentPage - 1);
    }

    public void OnRightClicked()
    {
        this.NavigateToPage(this.CurrentPage + 1);
    }

    /// <summary>
    /// Clamps the index to the valid range, so OnLeftClicked on page 0 stays on page 0. When smooth
    /// is false, the content jumps to the target one frame later instead of easing there.
    /// </summary>
    public virtual void NavigateToPage(int index, bool smooth = true)
    {
        this.CurrentPage = Mathf.Clamp(index, 0, this.ItemCount - 1);
        this.UpdateNavigation();

        if (!smooth)
        {
            MonoBehaviourCoroutineExtensions.DelayedCallFrames(this, 1, () =>
            {
                this.ScrollRect.content.anchoredPosition = new Vector2(
                    this.GetTargetPositionX(),
                    this.ScrollRect.content.anchoredPosition.y);
            });
        }
    }

    protected virtual void UpdateItems()
    {
        if (this.dots != null)
        {
            this.dots.SetSize(this.ItemCount, index =>
            {
                this.NavigateToPage(index);
            });
        }

        // if one item fix it's position to be in the middle
        if (this.ItemCount == 1)
        {
            var item = this.ItemViews[0].transform as RectTransform;
            item.anchoredPosition = new Vector2(this.ScrollRect.content.sizeDelta.x / 2, -item.rect.height / 2);
        }
        
        // Max keeps the upper bound at 0 when there are no items, so CurrentPage becomes 0.
        this.CurrentPage = Mathf.Clamp(this.CurrentPage, 0, Mathf.Max(this.ItemCount - 1, 0));
        this.UpdateNavigation();
    }

    /// <summary>
    /// Compares the negated content offset with each item's x minus half its width, which is the
    /// negation of GetTargetPositionX, and picks the closest item. For example, items at x 200 and
    /// 600, each 400 wide, give 0 and 400. With the content at -250, the distances are 250 and 150,
    /// so page 1 wins. Ties keep the lower index.
    /// </summary>
    private void SetCurrentPageToNearest()
    {
        var position = -(this.ScrollRect.content.transform as RectTransform).anchoredPosition;

        float leastDistance = float.MaxValue;
        int nearestItemIndex = CurrentPage;
        for (int i = 0; i < ItemCount; i++)
        {
            RectTransform item = this.ItemViews[i].transform as RectTransform;
            float tocentDist = (item.anchoredPosition.x - item.rect.width / 2);
            float distance = Math.Abs(position.x - tocentDist);
            if (distance < leastDistance)
            {
                leastDistance = distance;
                nearestItemIndex = i;
            }
        }
        CurrentPage = nearestItemIndex;
        UpdateNavigation();
    }

    protected virtual void UpdateNavigation()
    {
        if (this.LeftButton != null && this.RightButton != null)
            this.HideArrowButtonsIfRequired();

        if (this.dots != null)
            this.dots.SetCurrent(this.CurrentPage);
    }

    private void HideArrowButtonsIfRequired()
    {
        // With one item or none, both arrows hide. Otherwise the left arrow hides on the first
        // page and the right arrow on the last.
        var showArrowButtons = this.ItemCount > 1;

        if (!showArrowButtons)
        {
            this.LeftButton.SetActive(false);
            this.RightButton.SetActive(false);
        }
        else
        {
            this.LeftButton.SetActive(this.CurrentPage != 0);
            this.RightButton.SetActive(this.CurrentPage < this.ItemCount - 1);
        }
    }

    public virtual void OnBeginDrag(PointerEventData eventData)
    {
        this.dragging = true;
        this.dragStartTime = Time.unscaledTime;
    }

    public virtual void OnEndDrag( PointerEventData eventData )
    {
        this.dragging = false;

        if(Time.unscaledTime - this.dragStartTime < FlickMaxTime)
        {
            // Press minus release is positive when the pointer moved left, and that moves to the
            // next page.
            Vector2 flickVectorDiff = eventData.pressPosition - eventData.position;
            if( flickVectorDiff.x > FlickMinDistance )
            {
                this.OnRightClicked();
            }
            else if( flickVectorDiff.x < -FlickMinDistance )
            {
                this.OnLeftClicked();
            }
            else
            {
                this.SetCurrentPageToNearest();
            }
        }
        else
        {
            this.SetCurrentPageToNearest();
        }
    }

    public void OnScroll( PointerEventData eventData )
    {
        // Wheel input within 0.4 s of the last accepted step is ignored. Deltas between -1 and 1
        // are also ignored and don't start that wait.
        if( this.lastScrollTime + 0.4f > Time.realtimeSinceStartup )
            return;

        if( eventData.scrollDelta.x > 1 )
        {
            this.OnLeftClicked();
            this.lastScrollTime = Time.realtimeSinceStartup;
        }
        else if( eventData.scrollDelta.x < -1 )
        {
            this.OnRightClicked();
            this.lastScrollTime = Time.realtimeSinceStartup;
        }
    }

    protected virtual void Update()
    {
        // Nothing moves while dragging, before the layout is ready, or with no items, so the
        // ScrollRect's drag motion is left alone.
        if (this.dragging || this.ItemCount == 0 || !isLayoutReady)
            return;

        if (this.ControlWithArrowKeys)
        {
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                this.OnLeftClicked();
            }
            else if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                this.OnRightClicked();
            }
        }

        float targetPosition = this.GetTargetPositionX();
        float x = Interpolation.StepSlow(this.ScrollRect.content.anchoredPosition.x, targetPosition);
        this.ScrollRect.content.anchoredPosition = new Vector2(
            x, this.ScrollRect.content.anchoredPosition.y);
    }

    /// <summary>
    /// Negates the item's anchored x and adds half its width. At this offset,
    /// SetCurrentPageToNearest measures a distance of zero for the item.
    /// </summary>
    private float GetTargetPositionX()
    {
        var item = this.ItemViews[this.CurrentPage].transform as RectTransform;
        return -item.anchoredPosition.x + item.rect.width / 2;
    }
}
