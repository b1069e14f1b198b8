/*
 * Turns a ScrollRect into a horizontally paged carousel that keeps a current page index and each
 * frame eases the content toward the position of that page's item. Pages change through buttons,
 * arrow keys, wheel steps and flicks, or by snapping to the nearest item after a slow drag. Each
 * change is clamped, then UpdateNavigation refreshes the arrow buttons and the optional
 * CarouselDots. Subclasses fill ItemViews and call UpdateItems afterwards. CarouselDots creates
 * and destroys dot prefabs to match the item count and forwards dot clicks as page indices.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public abstract class SnappingScrollView<TView> : MonoBehaviour, 
    IBeginDragHandler, IEndDragHandler, IScrollHandler
    where TView : Component 
{
    /// <summary>
    /// A drag counts as a flick only if it ends within 0.3 unscaled seconds and the pointer travels
    /// more than 150 pixels horizontally.
    /// </summary>
    private const float FlickMaxTime = 0.3f;
    private const int FlickMinDistance = 150;
    private const float SnapSpeed = 10f;

    /// <summary>
    /// Item views in page order; paging and the nearest-item search index this list by page, so it
    /// must hold at least ItemCount entries.
    /// </summary>
    public List<TView> ItemViews = new List<TView>();

    // Optional
    // If no prefab provided dots will not be created
    public GameObject DotRoot;
    public CarouselDot DotPrefab;

    // Optional
    // If no buttons will not be displayed
    public GameObject LeftButton;
    public GameObject RightButton;

    public bool ControlWithArrowKeys = true;

    private bool dragging;
    private float dragStartTime;
    private float lastScrollTime;
    private int currentPage;

    private CarouselDots dots;

    public event EventHandler CurrentPageChanged;

    public ScrollRect ScrollRect { get; private set; }

    public virtual int ItemCount
    {
        // The base count is the number of content children, or 0 before Awake has found the
        // ScrollRect; subclasses override it.
        get { return ScrollRect == null ? 0 : ScrollRect.content.childCount; }
    }

    public int CurrentPage
    {
        get { return currentPage; }
        // CurrentPageChanged fires only when the page actually changes.
        private set
        {
            if (currentPage != value)
            {
                currentPage = value;
                if (CurrentPageChanged != null)
                {
                    CurrentPageChanged(this, EventArgs.Empty);
                }
            }
        }
    }

    public bool Dragging
    {
        get { return dragging; }
    }

    protected virtual void Awake()
    {
        ScrollRect = GetComponent<ScrollRect>();
        // Inertia and wheel scrolling are turned off so that, after a drag, only Update's snapping
        // and OnScroll's paging move the content.
        ScrollRect.inertia = false;
        ScrollRect.scrollSensitivity = 0;

        if (DotRoot != null && DotPrefab != null)
        {
            // optional dot object for navigation
            dots = new CarouselDots(DotRoot, DotPrefab);
        }
    }

    public void OnLeftClicked()
    {
        NavigateToPage(CurrentPage - 1);
    }

    public void OnRightClicked()
    {
        NavigateToPage(CurrentPage + 1);
    }

    public virtual void NavigateToPage(int pageIndex, bool smoothly = true)
    {
        // Requests are clamped, so Left on page 0 stays on 0 and Right on the last page stays
        // there.
        CurrentPage = Mathf.Clamp(pageIndex, 0, ItemCount - 1);
        UpdateNavigation();

        // Otherwise Update moves the content to the target over the following frames.
        if (!smoothly)
        {
            // Delay positioning for one frame, to ensure that UpdateItems have been called and layout have been rebuilt for all the items.
            DelayedCall.AfterFrames(this, 1, () => ScrollRect.content.anchoredPosition = new Vector2(GetTargetPositionX(), ScrollRect.content.anchoredPosition.y));
        }
    }

    protected virtual void UpdateItems()
    {
        if (dots != null)
        {
            dots.SetDotCount(ItemCount, page =>
            {
                NavigateToPage(page);
            });
        }

        // A single item is placed at half the content width and half its own height below the top.
        if (ItemCount == 1)
        {
            RectTransform rt = ItemViews[0].transform as RectTransform;
            rt.anchoredPosition = new Vector2(ScrollRect.content.sizeDelta.x / 2, -rt.rect.height / 2);
        }

        // Max with 0 keeps the range valid for an empty list, so the page becomes 0.
        CurrentPage = Mathf.Clamp(CurrentPage, 0, Mathf.Max(ItemCount - 1, 0));
        UpdateNavigation();
    }

    private void SetCurrentPageToNearest()
    {
        // Content moves negative as it scrolls, so negating its position gives the distance
        // compared with each item's left edge; content at -400 is nearest an item whose left edge
        // is at 400.
        Vector2 currentPos = -(ScrollRect.content.transform as RectTransform).anchoredPosition;

        float minimum = float.MaxValue;
        // Starting from CurrentPage means an empty list leaves the page unchanged.
        int candidatePage = CurrentPage;

        for (int i = 0; i < ItemCount; i++)
        {
            RectTransform child = ItemViews[i].transform as RectTransform;
            float left = child.anchoredPosition.x - child.rect.width / 2;

            float distance = Math.Abs(currentPos.x - left);
            if (distance < minimum)
            {
                minimum = distance;
                candidatePage = i;
            }
        }

        CurrentPage = candidatePage;
        UpdateNavigation();
    }

    protected virtual void UpdateNavigation()
    {
        // Arrows
        if (LeftButton != null && RightButton != null)
        {
            HideArrowButtonsIfRequired();
        }

        // Navigation dots
        if (dots != null)
        {
            dots.SetCurrent(CurrentPage);
        }
    }

    /// <summary>
    /// With one item or none both arrows hide; otherwise left hides on the first page and right on
    /// the last.
    /// </summary>
    private void HideArrowButtonsIfRequired()
    {
        bool hasMoreThanOnePage = ItemCount > 1;
        if (!hasMoreThanOnePage)
        {
            LeftButton.SetActive(false);
            RightButton.SetActive(false);
        }
        else
        {
            LeftButton.SetActive(CurrentPage != 0);
            RightButton.SetActive(CurrentPage < ItemCount - 1);
        }
    }

    public virtual void OnBeginDrag(PointerEventData eventData)
    {
        dragging = true;
        dragStartTime = Time.unscaledTime;
    }

    public virtual void OnEndDrag(PointerEventData eventData)
    {
        dragging = false;
        // Dragging left quickly by more than the threshold goes to the next page and dragging
        // right goes back; slower or shorter drags snap to the nearest item.
        if (Time.unscaledTime - dragStartTime < FlickMaxTime)
        {
            Vector2 dragDelta = eventData.pressPosition - eventData.position;
            if (dragDelta.x > FlickMinDistance)
            {
                OnRightClicked();
            }
            else if (dragDelta.x < -FlickMinDistance)
            {
                OnLeftClicked();
            }
            else
            {
                SetCurrentPageToNearest();
            }
        }
        else
        {
            SetCurrentPageToNearest();
        }
    }

    public void OnScroll(PointerEventData eventData)
    {
        // Wheel paging takes at most one step per 0.4 real seconds, so a burst of scroll events
        // moves one page.
        const float scrollDelay = 0.4f;
        if (lastScrollTime + scrollDelay > Time.realtimeSinceStartup)
        {
            return;
        }

        // A scroll event is reported as an approximation of the number of clicks the user scrolled.
        // In reality any amount of scroll greater than 1 is a scroll one way and anything less than -1 is a scroll the other way.
        if (eventData.scrollDelta.x > 1)
        {
            // Positive horizontal scroll goes back a page and negative goes forward; the timer
            // restarts only when a step is taken.
            OnLeftClicked();
            lastScrollTime = Time.realtimeSinceStartup;
        }
        else if (eventData.scrollDelta.x < -1)
        {
            OnRightClicked();
            lastScrollTime = Time.realtimeSinceStartup;
        }
    }

    private void Update()
    {
        // No keys or snapping during a drag so the ScrollRect follows the pointer; an empty list
        // has no item to snap to.
        if (dragging || ItemCount == 0)
        {
            return;
        }

        if (ControlWithArrowKeys)
        {
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                OnLeftClicked();
            }
            else if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                OnRightClicked();
            }
        }

        float targetPositionX = GetTargetPositionX();
        // The content x moves toward the target through Interpolation.StepSlow each frame rather
        // than jumping.
        float positionX = Drasaren.DSPUtilities.Interpolation.StepSlow(ScrollRect.content.anchoredPosition.x, targetPositionX);
        ScrollRect.content.anchoredPosition = new Vector2(positionX, ScrollRect.content.anchoredPosition.y);
    }

    private float GetTargetPositionX()
    {
        // Gives the content x that puts the current item's left edge at 0: an item at x 600 with
        // width 400 gives -600 + 200 = -400.
        RectTransform rt = ItemViews[CurrentPage].transform as RectTransform;
        return -rt.anchoredPosition.x + rt.rect.width / 2;
    }
}

/// <summary>
/// Keeps one dot per item under root; dots are added or removed at the end, and each reports its
/// own index when clicked.
/// </summary>
public class CarouselDots
{
    private GameObject root;
    private CarouselDot prefab;

    private List<CarouselDot> dots = new List<CarouselDot>();

    public CarouselDots(GameObject root, CarouselDot prefab)
    {
        this.root = root;
        this.prefab = prefab;
    }

    public void SetDotCount(int count, Action<int> onClick)
    {
        while (dots.Count < count)
        {
            CreateDot(onClick);
        }

        while (count < dots.Count)
        {
            DestroyLast();
        }
    }

    private void CreateDot(Action<int> onClick)
    {
        CarouselDot dot = InstantiateExtensions.InstantiateAndPrepare(root, prefab);
        // Index is taken from the count before adding, so dots are numbered 0, 1, 2 in creation
        // order.
        dot.Index = dots.Count;
        dot.onClick.AddListener(() => onClick(dot.Index));
        dots.Add(dot);
    }

    private void DestroyLast()
    {
        UnityEngine.Object.Destroy(dots[dots.Count - 1].gameObject);
        dots.RemoveAt(dots.Count - 1);
    }

    public void SetCurrent(int currentPage)
    {
        for (int i = 0; i < dots.Count; i++)
        {
            dots[i].SetCurrent(currentPage == i);
            // A lone dot is hidden, so dots appear only when there is more than one page.
            dots[i].gameObject.SetActive(dots.Count > 1);
        }
    }
}
