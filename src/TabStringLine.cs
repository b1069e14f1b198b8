/*
 * Turns pointer gestures on one tab string line into new notes or a marquee selection. It uses the
 * shared TabEditorCanvas instance for coordinate mapping, note creation and popups. Awake
 * registers four event triggers. A press starts a timer, and a drag before the timer ends
 * stretches a new note across time and, when chords are allowed, across strings. A press held
 * still for marqueeClickTime sends later Drag events to the background controller for marquee
 * selection until release. On release, a plain click becomes a note one grid division long, while
 * a finished drag finalizes the dragged note and opens a fret or chord popup.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class TabStringLine : MonoBehaviour
{
    // Public Properties
    public Image stringImage;

    // Private Fields
    private float marqueeClickTime = 0.75f;
    private bool isDraggingNewNote;
    private EditorTabEvent draggedNewNote;
    private Vector2 newNoteDragStart;
    /// <summary>
    /// Set on pointer down and cleared by any drag, pointer up or cancel; the long-click coroutine
    /// only acts if this is still true when its wait ends.
    /// </summary>
    private bool isPossibleLongClick;
    private bool isDraggingMarquee;
    /// <summary>
    /// Press position in notation-root space, handed to the background controller when a long click
    /// starts the marquee.
    /// </summary>
    private Vector2 pointerDownStartPosition;
    private CoordsToStringIndexMapper coordsToStringIndexMapper;
    private bool isChordsAllowed;

    // Cached references for dependancy injection
    private Func<bool> isTabEditableCallback;

    // Public Methods
    public void Awake()
    {
        AddEventTriggers();
    }

    /// <summary>
    /// HandleOnDrag uses the mapper without a null check, so this must run before note drags. A
    /// null editability callback leaves the tab editable, and chords are allowed by default.
    /// </summary>
    public void InjectDependencies(CoordsToStringIndexMapper mapper, Func<bool> isTabEditableCallback, 
        bool isChordsAllowed = true)
    {
        this.coordsToStringIndexMapper = mapper;
        this.isTabEditableCallback = isTabEditableCallback;
        this.isChordsAllowed = isChordsAllowed;
    }

    /// <summary>
    /// Removes the in-progress dragged note through RemoveNote and forgets it, so a later pointer
    /// up skips HandleDragEnd for that note.
    /// </summary>
    public void CancelUnfinishedNewNote()
    {
        isPossibleLongClick = false;
        isDraggingMarquee = false;
        if (draggedNewNote != null)
        {
            draggedNewNote.RemoveNote();
        }
        draggedNewNote = null;
    }

    // Event Handlers
    public void HandleBeginDrag(BaseEventData data)
    {
        // While a marquee is active, drags belong to the background controller, so no note is
        // started.
        if (isDraggingMarquee)
        {
            return;
        }

        PointerEventData pointerEventData = data as PointerEventData;
        if (pointerEventData == null)
        {
            return;
        }

        if (isTabEditableCallback != null && !isTabEditableCallback.Invoke())
        {
            return;
        }

        // Clears any current selection before the new note is created.
        TabEditorCanvas.Instance.DeselectActiveObjects();
        isDraggingNewNote = true;
        var pos = TabEditorCanvas.Instance.MapPointerToNotationObjectRootPos(pointerEventData);
        newNoteDragStart = pos;
        draggedNewNote = TabEditorCanvas.Instance.CreateNoteOnString(pos);
        // The start x is replaced with the created note's own local x, so width is measured from
        // where the note was placed rather than from the raw pointer x.
        newNoteDragStart.x = draggedNewNote.transform.localPosition.x;
    }

    public void HandleOnDrag(BaseEventData data)
    {
        if (isDraggingMarquee)
        {
            return;
        }

        // Any movement rules out a long click, so the pending coroutine will not start a marquee.
        isPossibleLongClick = false;
        PointerEventData pointerEventData = data as PointerEventData;
        if (pointerEventData == null)
        {
            return;
        }

        if (isDraggingNewNote && draggedNewNote != null)
        {
            var pos = TabEditorCanvas.Instance.MapPointerToNotationObjectRootPos(pointerEventData);
            // Width is the signed pointer distance from the note's start x; e.g. a note at x 100
            // with the pointer at x 160 gives a width change of 60.
            var noteWidthDifference = pos.x - newNoteDragStart.x;
            List<int> currentStringIndexes;
            // Without chords the range runs from start to start, so the note stays on the string
            // under the drag start; with chords it covers the strings between the start and the
            // pointer.
            if (!isChordsAllowed)
            {
                currentStringIndexes = coordsToStringIndexMapper.GetStringIndexes(newNoteDragStart, newNoteDragStart);
            }
            else
            {
                currentStringIndexes = coordsToStringIndexMapper.GetStringIndexes(newNoteDragStart, pos);
            }
            if (draggedNewNote.HasChangedStringIndexes(currentStringIndexes))
            {
                draggedNewNote.SpecifyStrings(currentStringIndexes);
            }
            draggedNewNote.ChangeNoteWidth(noteWidthDifference);
        }
    }

    public void HandlePointerDown(BaseEventData data)
    {
        // A press on the string ends any pending paste flow first.
        if (!TabEditorCanvas.Instance.IsClipboardEmpty)
        {
            TabEditorCanvas.Instance.HandlePasteFlowEnded();
        }

        isPossibleLongClick = true;

        pointerDownStartPosition =
            TabEditorCanvas.Instance.MapFromBackgroundScrollRectToNotationObjectRootPos(
                (PointerEventData) data);

        // Each press starts its own timer; a drag or an early release clears isPossibleLongClick,
        // so that timer ends without effect.
        StartCoroutine(StartLongClickDetection());
       
    }

    public void HandlePointerUp(BaseEventData data)
    {
        isPossibleLongClick = false;
        // Release is handled in order: marquee first, then a note drag, and only otherwise a click
        // that creates a note.
        if (isDraggingMarquee)
        {
            isDraggingMarquee = false;
            TabEditorCanvas.Instance.GetBackGroundObjectController().HandleBackgroundEventDetectorPointerUp();

            // TriggerLongClick added a forwarding listener to the Drag entry; clearing the runtime
            // listeners removes it, and HandleOnDrag is added back so note dragging still works.
            var eventTrigger = gameObject.GetComponent<EventTrigger>();
            var ev = eventTrigger.triggers.Find(E => E.eventID == EventTriggerType.Drag);
            ev.callback.RemoveAllListeners();
            ev.callback.AddListener((eventData) => HandleOnDrag(eventData));
        }
        else if (isDraggingNewNote)
        {
            if (draggedNewNote != null)
            {
                HandleDragEnd();
            }
            isDraggingNewNote = false;
        }
        else if (data != null)
        {
            // A release with no drag and no marquee counts as a click and places a note one grid
            // division long.
            CreateMinimumLengthNote(data);
        }
    }

    // Private Methods
    public void SetStringImageSize(float height)
    {
        // Keeps the image's size struct but copies the line's own width and applies the given
        // height.
        Vector2 size = stringImage.GetComponent<RectTransform>().sizeDelta;
        size.x = gameObject.GetComponent<RectTransform>().sizeDelta.x;
        size.y = height;
        stringImage.GetComponent<RectTransform>().sizeDelta = size;
    }

    private void AddEventTriggers()
    {
        EventTriggerHelper.AddEventTrigger(gameObject, EventTriggerType.Drag, HandleOnDrag);
        EventTriggerHelper.AddEventTrigger(gameObject, EventTriggerType.BeginDrag, HandleBeginDrag);
        EventTriggerHelper.AddEventTrigger(gameObject, EventTriggerType.PointerUp, HandlePointerUp);
        EventTriggerHelper.AddEventTrigger(gameObject, EventTriggerType.PointerDown, HandlePointerDown);
    }

    /// <summary>
    /// Handles a click the way a drag end is handled: the same editability check, a note one grid
    /// division wide, a fret guess and the fret popup.
    /// </summary>
    private void CreateMinimumLengthNote(BaseEventData data)
    {
        PointerEventData pointerEvent = data as PointerEventData;
        if (pointerEvent == null)
        {
            return;
        }

        if (isTabEditableCallback != null && !isTabEditableCallback.Invoke())
        {
            return;
        }

        var pos = TabEditorCanvas.Instance.MapPointerToNotationObjectRootPos(pointerEvent);

        EditorTabEvent newNote = TabEditorCanvas.Instance.CreateNoteOnString(pos);
        newNote.ChangeNoteWidth(TabEditorCanvas.Instance.TicksPerGridDivision);

        newNote.FinalizeNote(false, true, true);

        TabEditorCanvas.Instance.GuessFretOrChord(newNote);
        TabEditorCanvas.Instance.OpenFretSelectionPopup(newNote);

        // The new note enters the score once it has its length (it was created with none).
        TabEditorCanvas.Instance.InsertAndOverrideExistingNotes(new List<EditorTabEvent>() {newNote});
    }

    private void HandleDragEnd()
    {
        if (isDraggingMarquee)
        {
            isDraggingMarquee = false;
        }

        draggedNewNote.FinalizeNote(false, true, true);
        TabEditorCanvas.Instance.GuessFretOrChord(draggedNewNote);

        // A note spanning several strings gets the chord popup instead of the fret popup.
        if (draggedNewNote.IsSingleNote)
        {
            TabEditorCanvas.Instance.OpenFretSelectionPopup(draggedNewNote);
        }
        else
        {
            TabEditorCanvas.Instance.OpenChordSelectionPopup(draggedNewNote);
        }

        // The new note enters the score once it has its length, overriding what it overlaps.
        TabEditorCanvas.Instance.InsertAndOverrideExistingNotes(new List<EditorTabEvent>() {draggedNewNote});

        draggedNewNote = null;
        isDraggingNewNote = false;
    }

    private IEnumerator StartLongClickDetection()
    {
        // Waits the hold time once; the check afterwards decides whether the press still counts as
        // a long click.
        yield return new WaitForSeconds(marqueeClickTime);

        if (isPossibleLongClick && !isDraggingMarquee)
        {
            TriggerLongClick();
        }
    }

    /// <summary>
    /// Switches this line into marquee mode. The background controller starts its marquee at the
    /// press position and receives later Drag events, while HandleOnDrag returns early because
    /// isDraggingMarquee is set.
    /// </summary>
    public void TriggerLongClick()
    {
        isDraggingMarquee = true;

        EventTrigger eventTrigger = gameObject.GetComponent<EventTrigger>();
        EventTrigger.Entry ev = eventTrigger.triggers.Find(E => E.eventID == EventTriggerType.Drag);

        BackgroundObjectController backgroundObjectController =
            TabEditorCanvas.Instance.GetBackGroundObjectController();
        backgroundObjectController.TriggerLongMarqueeClick(this.pointerDownStartPosition);

        ev.callback.AddListener((eventData) => backgroundObjectController.HandleBackgroundEventDetectorOnDrag(eventData));
    }
}
