/// <summary>
/// Advances the snapping carousel one page at a time on a timer once StartScrolling is called, and
/// stops at the last page. A drag pauses the timer. Ending the drag on the same page restarts the
/// timer, while ending it on another page turns auto advance off until StartScrolling runs again.
/// </summary>
public class AutoScrollingSnappingScrollView : TransformSnappingScrollView
{
    private enum ScrollState { Disabled, Enabled, Paused }

    private const float CarouselPageSwitchInitialDelay = .5f;
    private const float CarouselPageSwitchInterval = 6f;

    private ScrollState scrollState;
    private float waitingTime;

    public void StartScrolling()
    {
        scrollState = ScrollState.Enabled;
        waitingTime = 0;
    }

    private void OnEnable()
    {
        waitingTime = 0;
    }

    public override void OnBeginDrag(UnityEngine.EventSystems.PointerEventData eventData)
    {
        base.OnBeginDrag(eventData);
        if (scrollState == ScrollState.Enabled)
        {
            scrollState = ScrollState.Paused;
        }
    }

    public override void OnEndDrag(UnityEngine.EventSystems.PointerEventData eventData)
    {
        // Read before the base call, because the base handler may switch pages on a flick or a
        // snap.
        int originalPageIndex = CurrentPage;

        base.OnEndDrag(eventData);
        if (scrollState == ScrollState.Paused)
        {
            if (CurrentPage == originalPageIndex)
            {
                StartScrolling();
            }
            else
            {
                scrollState = ScrollState.Disabled;
            }
        }
    }

    protected override void Update()
    {
        base.Update();

        if (scrollState != ScrollState.Enabled)
        {
            return;
        }

        waitingTime += UnityEngine.Time.smoothDeltaTime;
        float targetTime = CarouselPageSwitchInterval;
        // On page 0 the wait is 6.5 seconds instead of 6.
        if (CurrentPage == 0)
        {
            targetTime += CarouselPageSwitchInitialDelay;
        }

        if (waitingTime > targetTime)
        {
            OnRightClicked();
            waitingTime = 0;
            // For example, stepping from page 3 to page 4 with five items reaches ItemCount - 1
            // and ends auto advance.
            if (CurrentPage >= ItemCount - 1)
            {
                scrollState = ScrollState.Disabled;
            }
        }
    }
}
