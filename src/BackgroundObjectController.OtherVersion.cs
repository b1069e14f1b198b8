/*
 * Turns pointer input on the editor background into one of three gestures: a short click, a
 * horizontal scroll drag, or a long press that opens a marquee selection or starts a paste. Awake
 * registers the drag, pointer-down and pointer-up handlers, and InjectDependencies must run before
 * the first event because every handler uses the injected canvas, camera positioner and
 * converters. A press records its start point in notation-root coordinates, sets
 * isPossibleLongClick and starts a timer coroutine. A scroll drag clears that flag, so when the
 * timer fires only an unmoved press becomes a marquee (empty clipboard) or a ghost paste. While
 * scrolling, a ghost measure is shown or removed as the view nears the content end, and drag end
 * either adds a measure or ends the scroll.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
using UnityEngine.UI;

public class BackgroundObjectController : MonoBehaviour
{
    [SerializeField] 
    private MarqueeSelection marqueeSelectionPrefab;

    /// <summary>
    /// Seconds a press must last without a scroll drag before StartLongClickDetection acts.
    /// </summary>
    private float marqueeClickTime = 0.45f;
    /// <summary>
    /// Set by a normal pointer down and cleared by a scroll drag, pointer up or the scroll-only
    /// pointer-down handler; both the long-press timer and pointer up read it.
    /// </summary>
    private bool isPossibleLongClick; 
    /// <summary>
    /// Set only by TriggerLongMarqueeClick and cleared on pointer up; while set, drags resize the
    /// marquee instead of scrolling.
    /// </summary>
    private bool isDraggingMarquee;
    private Coroutine longClickDetectionCoroutine;
    /// <summary>
    /// Gates both long-press outcomes, marquee and paste; changed from outside through
    /// SetMarqueeAllowed.
    /// </summary>
    private bool isMarqueeAllowed = true;
    /// <summary>
    /// Last decision made by OnDrag, kept so the ghost measure is added or removed only when the
    /// decision flips, and read at drag end to choose between adding a measure and ending the
    /// scroll.
    /// </summary>
    private bool shouldThisDragCreateNewMeasure;
    /// <summary>
    /// Notation-root coordinates; the fixed corner of a marquee and the x used for the paste time.
    /// </summary>
    private Vector2 pointerDownStartPosition;
    private MarqueeSelection currentMarquee;
    private TabEditorCanvas tabEditorCanvas;
    private CoordsToExerciseTimeConverter coordsToExerciseTimeConverter;
    private NotationObjectController notationObjectController;
    private TabCameraPositioner tabCameraPositioner;

    protected void Awake()
    {       
        AddEventTriggers();
    }
      
    public void InjectDependencies(TabEditorCanvas tabEditorCanvas, NotationObjectController notationObjectController,
        TabCameraPositioner tabCameraPositioner, CoordsToExerciseTimeConverter coordsToExerciseTimeConverter)
    {
        this.tabEditorCanvas = tabEditorCanvas;
        this.coordsToExerciseTimeConverter = coordsToExerciseTimeConverter;
        this.notationObjectController = notationObjectController;
        this.tabCameraPositioner = tabCameraPositioner;
    }

    /// <summary>
    /// Since scrolling gestures can be mistaken for clicks,
    /// we need to make sure that inertia is stopped even before the pointer event up trigger.
    /// </summary>    
    public void HandleBackgroundEventDetectorPointerDownForScrolling(BaseEventData eventData)
    {
        PointerEventData pointerEventData = eventData as PointerEventData;
        if (pointerEventData == null)
        {
            return;
        }

        tabCameraPositioner.StopScrollInertia();
        Vector2 pos = tabEditorCanvas.MapPointerToNotationObjectRootPos(pointerEventData);
        pointerDownStartPosition = pos;
        // No timer is started here, and the cleared flag makes any timer still pending from an
        // earlier press, and the next pointer up, skip their click actions.
        isPossibleLongClick = false;
    }

    public void HandleBackgroundEventDetectorPointerDown(BaseEventData eventData)
    {
        PointerEventData pointerEventData = eventData as PointerEventData;
        if (pointerEventData == null)
        {
            return;
        }

        tabCameraPositioner.StopScrollInertia();
        Vector2 pos = tabEditorCanvas.MapPointerToNotationObjectRootPos(pointerEventData);
        pointerDownStartPosition = pos;
        isPossibleLongClick = true;

        // An earlier timer is stopped, so only this press's timer can fire, and only if the flags still allow it.
        if (longClickDetectionCoroutine != null)
        {
            StopCoroutine(longClickDetectionCoroutine);
        }
        longClickDetectionCoroutine = StartCoroutine(StartLongClickDetection());
    }

    public void HandleBackgroundEventDetectorOnDrag(BaseEventData eventData)
    {
        PointerEventData pointerEventData = eventData as PointerEventData;
        if (pointerEventData == null)
        {
            return;
        }

        if (isDraggingMarquee && currentMarquee != null)
        {
            // The marquee spans from the pointer-down point to the current pointer, both in
            // notation-root coordinates.
            Vector2 pos = TabEditorCanvas.Instance.MapFromBackgroundScrollRectToNotationObjectRootPos(pointerEventData);
            tabEditorCanvas.ResizeMarquee(currentMarquee, pointerDownStartPosition, pos);
        }
        else if (notationObjectController.IsScrollingEnabled)
        {
            tabCameraPositioner.ScrollByDeltaX(pointerEventData.delta.x);
            // Scrolling cancels the long press, so the timer and pointer up skip their click
            // actions.
            isPossibleLongClick = false;

            // Check if we need to add a new measure (if user is dragging towards the end).      
            float currentScreenEnd = (tabCameraPositioner.GetScreenRightEdgePositionXFromScrollPositionX() -
                                      coordsToExerciseTimeConverter.GetContentDrawingWidthFromMusicTime());

            // currentScreenEnd is positive when the screen's right edge lies past the content's
            // end. Example: with a resolution width of 1200 the threshold is 400, so an edge 300
            // past the end plus a 150 margin gap gives 450 > 400.
            float marginGap = GlobalDefines.NotationObjectCtrlMarginWidth * 3f;
            float screenAddMeasureThreshold = tabCameraPositioner.GetActualResolutionWidth() / 3f;
            // Only a leftward drag (negative delta.x) can ask for a new measure; dragging back
            // right turns the decision off again.
            bool shouldCreateNewMeasure = (currentScreenEnd + marginGap > screenAddMeasureThreshold) && pointerEventData.delta.x < 0;

            // Comparing with the stored decision makes the add or remove call fire once per change
            // instead of on every drag frame.
            if (shouldCreateNewMeasure != shouldThisDragCreateNewMeasure)
            {
                shouldThisDragCreateNewMeasure = shouldCreateNewMeasure;
                
                if (shouldThisDragCreateNewMeasure)
                {
                    tabEditorCanvas.AddGhostMeasureAtEnd();   
                }
                else
                {
                    tabEditorCanvas.RemoveGhostMeasure();
                }
            }
        }
    }

    public void HandleBackgroundEventDetectorOnBeginDrag(BaseEventData eventData)
    {
        PointerEventData pointerEventData = eventData as PointerEventData;
        if (pointerEventData == null)
        {
            return;
        }

        // Each drag starts with no new-measure decision, so OnEndDrag only acts on what this drag
        // decided.
        shouldThisDragCreateNewMeasure = false;
    }

    public void HandleBackgroundEventDetectorOnEndDrag(BaseEventData eventData)
    {
        PointerEventData pointerEventData = eventData as PointerEventData;
        if (pointerEventData == null)
        {
            return;
        }

        // A drag that ended with the decision on adds a real measure instead of running the normal
        // scroll end.
        if (shouldThisDragCreateNewMeasure)
        {
            tabEditorCanvas.AddMeasureToEnd();
        }
        else
        {
            tabEditorCanvas.EndScrollDrag();
        }
    }

    public void HandleBackgroundEventDetectorPointerUp()
    {
        // Runs on every pointer up, before any click handling.
        tabEditorCanvas.DeselectActiveObjects();

        // Skip invoking any click logic if a long click was detected prior to this point
        // e.g. due to a long marquee drag.
        if (isPossibleLongClick && !isDraggingMarquee)
        {
            tabEditorCanvas.HandleBackgroundShortClick();
        }

        if (isDraggingMarquee)
        {
            // Cleared first so later drags go back to scrolling even if no marquee exists.
            isDraggingMarquee = false;

            if (currentMarquee != null)
            {
                currentMarquee.HandleMarqueeDragEnd();
            }
        }

        // Reset so a timer still pending from this press finds nothing to do.
        isPossibleLongClick = false;
    }
    
    private void AddEventTriggers()
    {
        // Pointer down is registered last; the scroll-only pointer-down handler is not added here.
        GlobalDefines.AddOnPointerDownListener(gameObject, EventTriggerType.BeginDrag,
            HandleBackgroundEventDetectorOnBeginDrag);
        GlobalDefines.AddOnPointerDownListener(gameObject, EventTriggerType.Drag, HandleBackgroundEventDetectorOnDrag);
        GlobalDefines.AddOnPointerDownListener(gameObject, EventTriggerType.EndDrag,
            HandleBackgroundEventDetectorOnEndDrag);
        GlobalDefines.AddOnPointerUpListener(gameObject, EventTriggerType.PointerUp, HandleBackgroundEventDetectorPointerUp);
        GlobalDefines.AddOnPointerDownListener(
            gameObject, EventTriggerType.PointerDown, HandleBackgroundEventDetectorPointerDown);
    }

    /// <summary>
    /// Only x changes; the local y and z are kept.
    /// </summary>
    public void MoveToXPos(float newXPos)
    {
        Vector3 newPos = gameObject.transform.localPosition;
        newPos.x = newXPos;
        gameObject.transform.localPosition = newPos;
    }

    public void SetMarqueeActive(bool isActive)
    {
        // Expects a current marquee, as left by TriggerLongMarqueeClick.
        currentMarquee.SetMarqueeActive(isActive);
    }

    public void ClearMarquee()
    {
        if (currentMarquee != null)
        {
            currentMarquee.ClearMarquee();
            // Dropping the reference keeps later drags and SetMarqueeActive away from the cleared
            // marquee.
            currentMarquee = null;
        }
    }

    public void SetMarqueeAllowed(bool value)
    {
        isMarqueeAllowed = value;
    }

    /// <summary>
    /// Setting isDraggingMarquee makes later drags resize this marquee and stops pointer up from
    /// raising a short click.
    /// </summary>
    public void TriggerLongMarqueeClick(Vector2 pointerPosInRoot)
    {
        if (!isMarqueeAllowed)
        {
            return;
        }

        isPossibleLongClick = true;
        pointerDownStartPosition = pointerPosInRoot;
        currentMarquee = tabEditorCanvas.CreateMarquee(pointerDownStartPosition, marqueeSelectionPrefab);
        isDraggingMarquee = true;
    }

    private void TriggerLongPasteClick()
    {
        if (!isMarqueeAllowed)
        {
            return;
        }

        // The press x is turned into content time so the paste lands where the user held.
        int notationObjectLocalTime = coordsToExerciseTimeConverter.GetContentTimeFromCoordsX(pointerDownStartPosition.x);
        tabEditorCanvas.HandleGhostPasteStarted(notationObjectLocalTime);
    }
    
    private IEnumerator StartLongClickDetection()
    {
        // Scaled time, so the delay follows Time.timeScale.
        yield return new WaitForSeconds(marqueeClickTime);

        // If didn't move or scroll, start a marquee selection.
        if (isPossibleLongClick && !isDraggingMarquee)
        {
            // An empty clipboard means a marquee selection; otherwise the long press starts a
            // ghost paste at the press point.
            if (tabEditorCanvas.IsClipboardEmpty)
            {
                TriggerLongMarqueeClick(pointerDownStartPosition);
            }
            else
            {
                TriggerLongPasteClick();
            }
        }
    }

    private void DestroyMarquee()
    {
        Destroy(currentMarquee.gameObject);
    }
}
