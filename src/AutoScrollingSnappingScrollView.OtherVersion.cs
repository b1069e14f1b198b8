/*
 * Adds timed paging on top of TransformSnappingScrollView. A coroutine waits briefly, then calls
 * OnRightClicked at a fixed interval until CurrentPage reaches the last item, and then clears
 * isAutoScrollingEnabled. Starting a drag only pauses the coroutine. Ending a drag on the same
 * page restarts it while the flag holds, and ending on a different page stops it for good.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class AutoScrollingSnappingScrollView : TransformSnappingScrollView
{
    private const float CarouselPageSwitchInitialDelay = 0.5f;
    private const float CarouselPageSwitchInterval = 6f;
    /// <summary>
    /// Separates pausing from stopping: PauseScrolling leaves this true so a drag that ends on the
    /// same page resumes.
    /// </summary>
    private bool isAutoScrollingEnabled;

    /// <summary>
    /// Keep track of the micro-coroutine that tracks the
    /// progress and perform the actual auto scroll.
    /// </summary>
    private Coroutine autoScrolling;

    /// <summary>
    /// Begin auto scrolling.
    /// </summary>
    public void StartScrolling()
    {
        isAutoScrollingEnabled = true;
        autoScrolling = StartCoroutine(AutoScroll());
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        base.OnBeginDrag(eventData);
        PauseScrolling();
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        // Read before base.OnEndDrag so the comparison below sees whether finishing the drag
        // changed the page.
        int currentPageBeforeDrag = CurrentPage;
        base.OnEndDrag(eventData);

        if (CurrentPage == currentPageBeforeDrag)
        {
            // A resumed run starts over with the initial delay before its next advance.
            ContinueScrollingIfNotStopped();
        }
        else
        {
            StopScrolling();
        }
    }

    /// <summary>
    /// Start auto scrolling the view, moving one page forward every
    /// <see ref="CarouselPageSwitchInterval"/> seconds.
    /// </summary>
    private IEnumerator AutoScroll()
    {
        yield return new WaitForSeconds(CarouselPageSwitchInitialDelay);

        // With ItemCount 3 from page 0: advance after 0.5 s to page 1, wait 6 s, advance to 2,
        // wait 6 s, then exit.
        while (CurrentPage < ItemCount - 1)
        {
            OnRightClicked();
            yield return new WaitForSeconds(CarouselPageSwitchInterval);
        }

        // Cleared on reaching the last page, so a later same-page drag end does not restart
        // scrolling.
        isAutoScrollingEnabled = false;
    }

    private void PauseScrolling()
    {
        // Null until StartScrolling has run, so drags before then only reach the base handlers.
        if (autoScrolling != null)
        {
            StopCoroutine(autoScrolling);
        }
    }

    private void StopScrolling()
    {
        if (autoScrolling != null)
        {
            StopCoroutine(autoScrolling);
        }

        isAutoScrollingEnabled = false;
    }

    private void ContinueScrollingIfNotStopped()
    {
        if (isAutoScrollingEnabled)
        {
            autoScrolling = StartCoroutine(AutoScroll());
        }
    }
}
