/*
 * Turns pointer input on a tab string line into new notes through the TabEditorCanvas singleton. A
 * press starts a long-click timer. A drag creates a note at the press point, stretches its width
 * and string span as the pointer moves, and on release inserts it and may open a fret or chord
 * popup. A release with no drag in progress inserts a note one grid division long. If the press is
 * held past marqueeClickTime without dragging, the line switches to marquee mode: its drag events
 * go to the background controller until release restores them. The injected callbacks gate editing
 * and trigger redraws.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TabStringLine : MonoBehaviour
{
    public Image stringImage;

    private bool isDraggingNewNote;
    private EditorTabEvent draggedNewNote;
    /// <summary>
    /// The y value is the pointer's position at drag start, but x is replaced by the created note's
    /// local x, so widths are measured from the note.
    /// </summary>
    private Vector2 newNoteDragStart;

    /// <summary>
    /// Set on press and cleared by any drag, release or cancel; the long-click coroutine reads it
    /// after the delay.
    /// </summary>
    private bool isPossibleLongClick;
    private bool isDraggingMarquee;
    private Vector2 pointerDownStartPosition;
    /// <summary>
    /// Seconds a press must be held without dragging before marquee mode starts.
    /// </summary>
    private float marqueeClickTime = 0.75f;

    private CoordsToStringIndexMapper coordsToStringIndexMapper;
    private MusicScore.MusicScoreTab musicScoreTab;

    /// <summary>
    /// When false, dragged notes stay on the starting string.
    /// </summary>
    private bool isChordsAllowed;

    // Getter for function is used, since when the callback is added, it won't be editable yet.
    // Gotta wait until the song is done loading, which is done via events.
    private System.Func<bool> isTabEditableCallback;

    private System.Action redrawTabEventsCallback;

    public void Awake()
    {
        AddEventTriggers();
    }

    public void InjectDependencies(CoordsToStringIndexMapper coordsToStringIndexMapper, MusicScore.MusicScoreTab musicScoreTab, System.Func<bool> isTabEditableCallback, System.Action redrawTabEventsCallback, bool isChordsAllowed = true)
    {
        this.coordsToStringIndexMapper = coordsToStringIndexMapper;
        this.musicScoreTab = musicScoreTab;
        this.isTabEditableCallback = isTabEditableCallback;
        this.isChordsAllowed = isChordsAllowed;
        this.redrawTabEventsCallback = redrawTabEventsCallback;
    }

    public void UpdateMusicScoreTab(MusicScore.MusicScoreTab musicScoreTab)
    {
        this.musicScoreTab = musicScoreTab;
    }

    public void CancelUnfinishedNewNote()
    {
        isPossibleLongClick = false;
        isDraggingMarquee = false;

        // Removes a half-dragged note and clears the long-click and marquee flags.
        if (draggedNewNote != null)
            draggedNewNote.RemoveNote();

        draggedNewNote = null;
    }

    public void HandleBeginDrag(BaseEventData eventData)
    {
        // In marquee mode the drag belongs to the background selection, so no note is started.
        if (isDraggingMarquee)
            return;

        PointerEventData pointerData = eventData as PointerEventData;

        if (pointerData == null)
            return;

        if (isTabEditableCallback != null && !isTabEditableCallback())
            return;

        // Any selection is cleared before the new note appears.
        TabEditorCanvas.Instance.DeselectActiveObjects();

        isDraggingNewNote = true;
        var pointerPosition = TabEditorCanvas.Instance.MapPointerToNotationObjectRootPos(pointerData);
        newNoteDragStart = pointerPosition;
        draggedNewNote = TabEditorCanvas.Instance.CreateNoteOnString(pointerPosition);
        // The created note may not sit exactly at the pointer, so width is measured from the
        // note's x.
        newNoteDragStart.x = draggedNewNote.transform.localPosition.x;
    }

    public void HandleOnDrag(BaseEventData eventData)
    {
        if (isDraggingMarquee)
            return;

        // Any movement cancels the pending long click, even for non-pointer event data.
        isPossibleLongClick = false;

        PointerEventData pointerData = eventData as PointerEventData;

        if (pointerData == null)
            return;

        if (isDraggingNewNote && draggedNewNote != null)
        {
            Vector2 pointerPosition = TabEditorCanvas.Instance.MapPointerToNotationObjectRootPos(pointerData);
            // Width is the horizontal distance from the start; for example, a start at x=100 and a
            // pointer at x=340 give 240, and dragging left gives a negative width.
            var newNoteWidth = pointerPosition.x - newNoteDragStart.x;

            // Note if chords are not allowed based on the settings of this string line, then force single strings.
            List<int> stringIndexes = isChordsAllowed
                                          ? coordsToStringIndexMapper.GetStringIndexesFromYCoords(newNoteDragStart, pointerPosition)
                                          : coordsToStringIndexMapper.GetStringIndexesFromYCoords(newNoteDragStart, newNoteDragStart);

            // Adjust the y positioning as long as we are dragging it so it moves accordingly.
            if (draggedNewNote.HasChangedStringIndexes(stringIndexes))
                draggedNewNote.SpecifyStrings(stringIndexes);
            draggedNewNote.ChangeNoteWidth(newNoteWidth);
        }
    }

    public void HandlePointerDown(BaseEventData eventData)
    {
        // A non-empty clipboard means a paste flow is in progress; pressing the string ends it.
        if (!TabEditorCanvas.Instance.IsClipboardEmpty)
            TabEditorCanvas.Instance.HandlePasteFlowEnded();

        isPossibleLongClick = true;
        // Stored as the marquee start point; the cast expects pointer event data.
        pointerDownStartPosition = TabEditorCanvas.Instance.MapFromBackgroundScrollRectToNotationObjectRootPos((PointerEventData)eventData);
        StartCoroutine(StartLongClickDetection());
    }

    public void HandlePointerUp(BaseEventData eventData)
    {
        isPossibleLongClick = false;

        if (isDraggingMarquee)
        {
            isDraggingMarquee = false;
            // Ends the marquee in the background controller, then resets the Drag entry to
            // HandleOnDrag alone, dropping the listener that TriggerLongClick added.
            TabEditorCanvas.Instance.GetBackGroundObjectController().HandleBackgroundEventDetectorPointerUp();
            var eventTriggerLocal = gameObject.GetComponent<EventTrigger>();
            EventTrigger.Entry dragDetection =
                eventTriggerLocal.triggers.Find(entry => entry.eventID == EventTriggerType.Drag);
            dragDetection.callback.RemoveAllListeners();
            dragDetection.callback.AddListener((e) => HandleOnDrag(e));
        }
        else if (isDraggingNewNote)
        {
            // The flag is cleared even if the dragged note was already cancelled.
            if (draggedNewNote != null)
                HandleDragEnd();
            isDraggingNewNote = false;
        }
        else if(eventData != null)
        {
            // A plain click with no drag or marquee creates a minimum-length note.
            CreateMinimumLengthNote(eventData);
        }
    }

    public void SetStringImageSize(float lineThickness)
    {
        var rectSize = stringImage.GetComponent<RectTransform>().sizeDelta;
        // Width follows this line's own rect; height becomes the line thickness.
        rectSize.x = gameObject.GetComponent<RectTransform>().sizeDelta.x;
        rectSize.y = lineThickness;
        stringImage.GetComponent<RectTransform>().sizeDelta = rectSize;
    }

    private void AddEventTriggers()
    {
        EventTriggerCallbackAssigner.AssignTrigger(gameObject, EventTriggerType.Drag, HandleOnDrag);
        EventTriggerCallbackAssigner.AssignTrigger(gameObject, EventTriggerType.BeginDrag, HandleBeginDrag);
        EventTriggerCallbackAssigner.AssignTrigger(gameObject, EventTriggerType.PointerUp, HandlePointerUp);
        EventTriggerCallbackAssigner.AssignTrigger(gameObject, EventTriggerType.PointerDown, HandlePointerDown);
    }

    private void CreateMinimumLengthNote(BaseEventData eventData)
    {
        PointerEventData pointerData = eventData as PointerEventData;

        if (pointerData == null)
            return;

        if (isTabEditableCallback != null && !isTabEditableCallback())
            return;

        var pointerPosition = TabEditorCanvas.Instance.MapPointerToNotationObjectRootPos(pointerData);
        EditorTabEvent note = (EditorTabEvent)TabEditorCanvas.Instance.CreateNoteOnString(pointerPosition);

        // Width is set straight to one grid division instead of being dragged.
        note.ChangeNoteWidth(TabEditorCanvas.Instance.TicksPerGridDivision);
        note.FinalizeNote(false, true, true);
        // The note is finalized, its tab event is copied into a new score event and inserted with
        // InsertAndOverride, then the note is pointed at the copy and finalized again.
        var newMusicScoreTabEvent = new MusicScore.TabEvent(note.parentTabEvent);

        musicScoreTab.InsertAndOverride(newMusicScoreTabEvent);
        note.parentTabEvent = newMusicScoreTabEvent;
        note.FinalizeNote(false, true, true);

        redrawTabEventsCallback();

        // If the note is no longer active after the redraw, no fret guess or popup follows.
        if (note.isActiveAndEnabled)
        {
            TabEditorCanvas.Instance.GuessFretOrChord(note);
            TabEditorCanvas.Instance.OpenFretSelectionPopup(note.parentTabEvent);
        }
    }

    private void HandleDragEnd()
    {
        if (isDraggingMarquee)
            isDraggingMarquee = false;

        
        // Captured before finalizing and inserting, and used as the popup's target.
        var originalMusicScoreTabEvent = draggedNewNote.parentTabEvent;

        draggedNewNote.FinalizeNote(false, true, true);

        // The fret or chord is guessed before insertion, and the note is finalized again after it.
        TabEditorCanvas.Instance.GuessFretOrChord(draggedNewNote);
        TabEditorCanvas.Instance.InsertAndOverrideExistingNotes(new List<EditorTabEvent>() { draggedNewNote });
        draggedNewNote.FinalizeNote(false, true, true);

        if (draggedNewNote.isActiveAndEnabled)
        {
            // When IsSingleNote is true the fret popup opens; otherwise the chord popup opens.
            if(draggedNewNote.IsSingleNote)
                TabEditorCanvas.Instance.OpenFretSelectionPopup(originalMusicScoreTabEvent);
            else
                TabEditorCanvas.Instance.OpenChordSelectionPopup(originalMusicScoreTabEvent);
        }

        // Clearing both ends the drag, so later pointer-ups take the click path.
        draggedNewNote = null;
        isDraggingNewNote = false;
    }

    IEnumerator StartLongClickDetection()
    {
        // After the wait, fires only if no drag, release or cancel cleared the flag and marquee
        // mode is not already on.
        yield return new WaitForSeconds(marqueeClickTime);

        if (isPossibleLongClick && !isDraggingMarquee)
            TriggerLongClick();
    }

    public void TriggerLongClick()
    {
        // Set first, so HandleBeginDrag and HandleOnDrag ignore further drags on this line.
        isDraggingMarquee = true;
        var eventTrigger = gameObject.GetComponent<EventTrigger>();
        EventTrigger.Entry dragDetection =
            eventTrigger.triggers.Find(entry => entry.eventID == EventTriggerType.Drag);
        var backgroundEventDetector = TabEditorCanvas.Instance.GetBackGroundObjectController();
        backgroundEventDetector.TriggerLongMarqueeClick(pointerDownStartPosition);
        // Adds the background drag handler beside HandleOnDrag, which returns early in marquee
        // mode; HandlePointerUp removes it again. This expects the EventTrigger to hold a Drag
        // entry.
        dragDetection.callback.AddListener((e) => backgroundEventDetector.HandleBackgroundEventDetectorOnDrag(e));
    }
}
