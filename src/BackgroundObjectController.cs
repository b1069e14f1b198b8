/*
 * Turns pointer input on the editor background into scrolling, marquee selection, ghost pasting
 * and adding measures at the end. A press starts a timer, and if the press is still neither
 * scrolled nor released when it fires, it starts a marquee when the clipboard is empty or a ghost
 * paste otherwise. A drag either resizes the active marquee or scrolls the camera. Scrolling far
 * enough past the end of the content shows a ghost measure, which becomes a real measure when the
 * drag ends. InjectDependencies must be called before events arrive, since the handlers rely on
 * the injected objects.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BackgroundObjectController : MonoBehaviour
{
    [SerializeField] MarqueeSelection marqueeSelectionPrefab;

    /// <summary>
    /// How long, in seconds, a press must last before it counts as a long click.
    /// </summary>
    private float marqueeClickTime = 0.45f;
    /// <summary>
    /// Set on a normal press and cleared by a scroll drag or by pointer-up. Both the timer and the
    /// short-click check on pointer-up read it.
    /// </summary>
    private bool isPossibleLongClick;
    private bool isDraggingMarquee;
    /// <summary>
    /// Holds this drag's last decision, so a ghost measure is added or removed only when that
    /// decision changes.
    /// </summary>
    private bool shouldThisDragCreateNewMeasure;
    private bool isMarqueeAllowed = true;

    private Vector2 pointerDownStartPosition;
    private MarqueeSelection currentMarquee;
    private Coroutine longClickDetectionRoutine;
    private TabEditorCanvas tabEditorCanvas;
    private CoordsToExerciseTimeConverter coordsToExerciseTimeConverter;
    private NotationObjectController notationObjectController;
    private TabCameraPositioner tabCameraPositioner;

    protected void Awake()
    {
        AddEventTriggers();
    }

    public void InjectDependencies(TabEditorCanvas editorCanvas, NotationObjectController objectController,
        TabCameraPositioner cameraPositioner, CoordsToExerciseTimeConverter coordinateMapper)
    {
        tabEditorCanvas = editorCanvas;
        coordsToExerciseTimeConverter = coordinateMapper;
        notationObjectController = objectController;
        tabCameraPositioner = cameraPositioner;
    }

    public void HandleBackgroundEventDetectorPointerDownForScrolling(BaseEventData eventData)
    {
        PointerEventData data = (eventData as PointerEventData);
        if (data == null) return;

        tabCameraPositioner.StopScrollInertia();

        Vector2 scrolledPointerPosition = tabEditorCanvas.MapPointerToNotationObjectRootPos(data);
        pointerDownStartPosition = scrolledPointerPosition;

        // This scrolling-only press starts no timer and clears the flag, so neither a long click
        // nor a short click follows from it.
        isPossibleLongClick = false;
    }

    public void HandleBackgroundEventDetectorPointerDown(BaseEventData eventData)
    {
        PointerEventData data = (eventData as PointerEventData);
        if (data == null) return;

        tabCameraPositioner.StopScrollInertia();

        Vector2 scrolledPointerPosition = tabEditorCanvas.MapPointerToNotationObjectRootPos(data);
        pointerDownStartPosition = scrolledPointerPosition;

        isPossibleLongClick = true;
        // Any earlier timer is stopped, so only the latest press can fire a long click.
        if (longClickDetectionRoutine != null)
        {
            StopCoroutine(longClickDetectionRoutine);
        }
        longClickDetectionRoutine = StartCoroutine(StartLongClickDetection());
    }

    public void HandleBackgroundEventDetectorOnDrag(BaseEventData eventData)
    {
        PointerEventData data = (eventData as PointerEventData);
        if (data == null) return;

        if (isDraggingMarquee && (currentMarquee != null))
        {
            // The marquee keeps its corner at the press position and stretches to the current
            // pointer.
            Vector2 targetMarqueePosition = TabEditorCanvas.Instance.MapFromBackgroundScrollRectToNotationObjectRootPos(data);
            tabEditorCanvas.ResizeMarquee(currentMarquee, pointerDownStartPosition, targetMarqueePosition);
        }
        else if (notationObjectController.IsScrollingEnabled)
        {
            tabCameraPositioner.ScrollByDeltaX(data.delta.x);
            // Any scroll drag cancels both the pending long click and the short click on release.
            isPossibleLongClick = false;
            // How far the screen's right edge lies past the end of the content, plus three
            // margins. For example, with the edge at 2000, the content end at 1500 and a margin of
            // 20, this gives 560. That exceeds a 1440-wide resolution's threshold of 480.
            float notationObjectEndPosXInPixels = (tabCameraPositioner.GetScreenRightEdgePositionXFromScrollPositionX() - coordsToExerciseTimeConverter.GetEditorContentEndXPosition()) + TabEditorUtility.NotationObjectCtrlMarginWidth * 3;
            float autoScrollThresholdXInPixels = tabCameraPositioner.GetActualResolutionWidth() / 3f;

            bool isMeetingThreshold = notationObjectEndPosXInPixels > autoScrollThresholdXInPixels;
            // A ghost measure is wanted only while the threshold is met and this drag step has a
            // negative x delta.
            bool shouldCreateNewMeasure = isMeetingThreshold && data.delta.x < 0;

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
        PointerEventData data = (eventData as PointerEventData);
        if (data == null) return;

        // Each drag starts with no ghost measure pending.
        shouldThisDragCreateNewMeasure = false;
    }

    public void HandleBackgroundEventDetectorOnEndDrag(BaseEventData eventData)
    {
        PointerEventData data = (eventData as PointerEventData);
        if (data == null) return;

        if (shouldThisDragCreateNewMeasure)
        {
            // A ghost measure that is still showing at drag end is added as a real measure.
            // Otherwise the scroll drag is ended normally.
            tabEditorCanvas.AddMeasureToEnd();
        }
        else
        {
            tabEditorCanvas.EndScrollDrag();
        }
    }

    public void HandleBackgroundEventDetectorPointerUp()
    {
        // Every pointer-up clears the active selection first. It reports a short click only if the
        // press was never scrolled and did not become a marquee.
        tabEditorCanvas.DeselectActiveObjects();
        if (isPossibleLongClick && !isDraggingMarquee)
        {
            tabEditorCanvas.HandleBackgroundShortClick();
        }

        if (isDraggingMarquee)
        {
            isDraggingMarquee = false;
            if (currentMarquee != null)
            {
                currentMarquee.HandleMarqueeDragEnd();
            }
        }

        isPossibleLongClick = false;
    }

    private void AddEventTriggers()
    {
        gameObject.AddEventTrigger(EventTriggerType.BeginDrag, HandleBackgroundEventDetectorOnBeginDrag);
        gameObject.AddEventTrigger(EventTriggerType.Drag, HandleBackgroundEventDetectorOnDrag);
        gameObject.AddEventTrigger(EventTriggerType.EndDrag, HandleBackgroundEventDetectorOnEndDrag);
        gameObject.AddEventTrigger(EventTriggerType.PointerUp, HandleBackgroundEventDetectorPointerUp);
        gameObject.AddEventTrigger(EventTriggerType.PointerDown, HandleBackgroundEventDetectorPointerDown);
    }

    public void MoveToXPos(float xPos)
    {
        Vector3 adjustedScrollPos = gameObject.transform.localPosition;
        // Only x changes, and y and z keep their current local values.
        adjustedScrollPos.x = xPos;
        gameObject.transform.localPosition = adjustedScrollPos;
    }

    public void SetMarqueeActive(bool isActive)
    {
        currentMarquee.SetMarqueeActive(isActive);
    }

    public void ClearMarquee()
    {
        if (currentMarquee != null)
        {
            currentMarquee.ClearMarquee();
            currentMarquee = null;
        }
    }

    public void SetMarqueeAllowed(bool isAllowed)
    {
        isMarqueeAllowed = isAllowed;
    }

    public void TriggerLongMarqueeClick(Vector2 startPosition)
    {
        if (!isMarqueeAllowed)
        {
            return;
        }
        isPossibleLongClick = true;
        pointerDownStartPosition = startPosition;
        // The marquee starts with zero size at the press position, and
        // HandleBackgroundEventDetectorOnDrag then resizes it.
        currentMarquee = tabEditorCanvas.CreateMarquee(pointerDownStartPosition, marqueeSelectionPrefab);
        isDraggingMarquee = true;
    }

    private void TriggerLongPasteClick()
    {
        if (!isMarqueeAllowed)
        {
            return;
        }
        // The press's x position is turned into a tick, which is passed on as the paste target.
        int targetBeat = coordsToExerciseTimeConverter.XCoordToTick(pointerDownStartPosition.x);
        tabEditorCanvas.HandleGhostPasteStarted(targetBeat);
    }

    private System.Collections.IEnumerator StartLongClickDetection()
    {
        yield return new WaitForSeconds(marqueeClickTime);
        // The flags are checked again after the wait, because a drag or release during the wait
        // cancels the long click.
        if (isPossibleLongClick && !isDraggingMarquee)
        {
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
}
