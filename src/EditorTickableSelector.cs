/*
 * Keeps two groups of tab notes: the note views picked with a marquee, and a clipboard of note
 * data copied from them. SelectedEventsInMarquee marks the views and hooks their BeginDrag and
 * EndDrag triggers. When one selected note starts a drag, AssignDragTriggers rewires that note's
 * Drag and EndDrag triggers so a single drag moves every selected note. When the drag ends,
 * AssignPointerUpTriggers puts the grabbed note back to moving only itself. CopyEvents fills the
 * clipboard with onsets shifted so the earliest note sits at tick 0, and
 * OffsetCopiedClipboardTabEvents then moves that group to a target tick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MusicScore;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EditorTickableSelector
{
    [SerializeField] GroupSelectionPopup groupPopup;

    /// <summary>
    /// Each constructor call overwrites this, so Instance returns the most recently constructed
    /// selector.
    /// </summary>
    static EditorTickableSelector instance;
    TabEditorYToStringConverter yToStringConverter;
    /// <summary>
    /// Clipboard of note data that is kept apart from the views, so later edits to the views do not
    /// move these onsets.
    /// </summary>
    List<TabEvent> copiedTabEvents = new List<TabEvent>();
    /// <summary>
    /// The note views in the current marquee selection, which are also the notes that move together
    /// during a group drag.
    /// </summary>
    List<EditorTabEvent> selectedEditorTabEvents = new List<EditorTabEvent>();
    /// <summary>
    /// The drag closures read this field when they run, not when they are added, so a later
    /// AssignDragTriggers call changes what earlier listeners index.
    /// </summary>
    EditorTabEvent[] tabEventsArray;
    TabEditorCanvas tabEditorCanvas;

    public EditorTickableSelector(TabEditorCanvas tabEditorCanvas, TabEditorYToStringConverter yToStringConverter)
    {
        this.tabEditorCanvas = tabEditorCanvas;
        this.yToStringConverter = yToStringConverter;
        instance = this;
    }

    public static EditorTickableSelector Instance { get { return instance; } }

    public void ClearCopiedEvents()
    {
        copiedTabEvents.Clear();
    }

    public bool IsEmpty
    {
        // True only when both the clipboard and the selection are empty.
        get { return !HasCopiedEvents && !HasSelectedEvents; }
    }

    public bool HasCopiedEvents
    {
        get { return copiedTabEvents != null && copiedTabEvents.Count > 0; }
    }

    public bool HasSelectedEvents
    {
        get { return selectedEditorTabEvents != null && selectedEditorTabEvents.Count > 0; }
    }

    /// <summary>
    /// Builds a new TabEvent from each selected view's parentTabEvent, then makes the onsets
    /// relative. For example, onsets 480, 192 and 288 become 288, 0 and 96.
    /// </summary>
    public void CopyEvents()
    {
        copiedTabEvents = new List<TabEvent>();
        foreach (EditorTabEvent tabEvent in selectedEditorTabEvents)
        {
            copiedTabEvents.Add(new TabEvent(tabEvent.parentTabEvent));
        }

        OffsetTabEventsToAppearWithRespectToMouse();
    }

    /// <summary>
    /// The EventTrigger needs Drag and EndDrag entries, because Find returns null when an entry is
    /// missing. Listeners are cleared first so that repeated drags do not stack handlers.
    /// </summary>
    public void AssignDragTriggers(BaseEventData baseEventData)
    {
        tabEditorCanvas.HandleOnDragStart();

        // The event's selectedObject is taken as the note under the mouse that started the drag.
        EditorTabEvent gtpMouseSelectedTabEvent = baseEventData.selectedObject.GetComponent<EditorTabEvent>();
        var gtpMouseSelectedEventTrigger = gtpMouseSelectedTabEvent.gameObject.GetComponent<EventTrigger>();

        var dragTrigger = gtpMouseSelectedEventTrigger.triggers.Find(aParam => aParam.eventID == EventTriggerType.Drag);
        var endDragTrigger = gtpMouseSelectedEventTrigger.triggers.Find(aParam => aParam.eventID == EventTriggerType.EndDrag);
        dragTrigger.callback.RemoveAllListeners();
        endDragTrigger.callback.RemoveAllListeners();

        dragTrigger.callback.AddListener((baseEventData1) => { gtpMouseSelectedTabEvent.HandleOnDrag(baseEventData1); });
        endDragTrigger.callback.AddListener((baseEventData1) => { gtpMouseSelectedTabEvent.HandleEndDrag(); });

        // Holds every other selected note, so the grabbed note is not moved twice.
        tabEventsArray = GetOtherSelectedSelectableTabEvents(gtpMouseSelectedTabEvent).ToArray();
        for (int i = 0; i < tabEventsArray.Length; i++)
        {
            // A for loop shares one variable across all iterations, so each lambda needs its own
            // copy to keep its index rather than the final value.
            int index = i;
            dragTrigger.callback.AddListener((baseEventData1) => { tabEventsArray[index].HandleOnDrag(baseEventData1); });
            endDragTrigger.callback.AddListener((baseEventData1) => { tabEventsArray[index].HandleEndDrag(); });
        }
        // Added last, so it runs only after every note has handled EndDrag and then strips these
        // group listeners again.
        endDragTrigger.callback.AddListener(AssignPointerUpTriggers);
    }

    /// <summary>
    /// Also removes itself from EndDrag, so a group drag happens only when BeginDrag re-enters
    /// AssignDragTriggers.
    /// </summary>
    public void AssignPointerUpTriggers(BaseEventData baseEventData)
    {
        EditorTabEvent gtpMouseSelectedTabEvent = baseEventData.selectedObject.GetComponent<EditorTabEvent>();
        var gtpMouseSelectedEventTrigger = gtpMouseSelectedTabEvent.gameObject.GetComponent<EventTrigger>();
        var dragTrigger = gtpMouseSelectedEventTrigger.triggers.Find(aParam => aParam.eventID == EventTriggerType.Drag);
        var endDragTrigger = gtpMouseSelectedEventTrigger.triggers.Find(aParam => aParam.eventID == EventTriggerType.EndDrag);
        dragTrigger.callback.RemoveAllListeners();
        endDragTrigger.callback.RemoveAllListeners();

        dragTrigger.callback.AddListener((baseEventData1) => { gtpMouseSelectedTabEvent.HandleOnDrag(baseEventData1); });
        endDragTrigger.callback.AddListener((baseEventData1) => { gtpMouseSelectedTabEvent.HandleEndDrag(); });
    }

    private List<EditorTabEvent> GetOtherSelectedSelectableTabEvents(EditorTabEvent gtpMouseSelectedTabEvent)
    {
        // Matches with Equals. If the grabbed note is not in the selection, every selected note is
        // returned.
        return (from gtpTabEvent in selectedEditorTabEvents where !gtpTabEvent.Equals(gtpMouseSelectedTabEvent) select gtpTabEvent).ToList();
    }

    /// <summary>
    /// Returns true only when gtp belongs to the current selection.
    /// </summary>
    public bool IsGraphicallyOverlappingExistingTabEvents(EditorTabEvent gtp)
    {
        return GetSelectedEvents().Contains(gtp);
    }

    /// <summary>
    /// Returns true as soon as one selected note lies outside the string band checked by
    /// IsTabNoteOnSignificantlyDifferentNotationLine. An empty selection gives false.
    /// </summary>
    public bool AreAllEventsAboveScore()
    {
        foreach (EditorTabEvent gtp in selectedEditorTabEvents)
        {
            if (yToStringConverter.IsTabNoteOnSignificantlyDifferentNotationLine(gtp.GetComponent<RectTransform>()))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns true only when every selected note lies outside that band, so an empty selection
    /// gives true.
    /// </summary>
    public bool AreAllEventsBelowScore()
    {
        foreach (EditorTabEvent gtp in selectedEditorTabEvents)
        {
            if (!yToStringConverter.IsTabNoteOnSignificantlyDifferentNotationLine(gtp.GetComponent<RectTransform>()))
            {
                return false;
            }
        }

        return true;
    }

    public bool IsGlissandoOverlapping()
    {
        return tabEditorCanvas.IsGraphicallyOverlappingExistingTabEvents(selectedEditorTabEvents);
    }

    /// <summary>
    /// Replaces the selection list but does not clear IsSelected or the listeners on views selected
    /// earlier. DeselectSelectedEvents does that, so it has to run first to keep the flags and
    /// listeners consistent.
    /// </summary>
    public void SelectedEventsInMarquee(RectTransform marquee)
    {
        selectedEditorTabEvents = new List<EditorTabEvent>();
        // Without a canvas, the selection is left empty.
        if (tabEditorCanvas == null)
        {
            return;
        }
        foreach (EditorTabEvent gtp in tabEditorCanvas.GetTabEventsIntersectingWithMarquee(marquee))
        {
            gtp.IsSelected = true;
            selectedEditorTabEvents.Add(gtp);
            var eventTrigger = gtp.gameObject.GetComponent<EventTrigger>();
            var gtpOnBeginDragTrigger = eventTrigger.triggers.Find(aParam => aParam.eventID == EventTriggerType.BeginDrag);
            var gtpOnEndDragTrigger = eventTrigger.triggers.Find(aParam => aParam.eventID == EventTriggerType.EndDrag);
            gtpOnBeginDragTrigger.callback.AddListener(AssignDragTriggers);
            gtpOnEndDragTrigger.callback.AddListener(AssignPointerUpTriggers);
        }
    }

    public List<MusicScore.TabEvent> GetTabEventsToCopy() { return copiedTabEvents; }

    public List<EditorTabEvent> GetSelectedEvents() { return selectedEditorTabEvents; }

    /// <summary>
    /// Reorders the selection list in place as a side effect. An empty selection throws at index 0.
    /// </summary>
    public int GetLeftmostOnsetTabEventInSelection()
    {
        SortSelectedGtpsByOnsetTimeAscending();
        return selectedEditorTabEvents[0].parentTabEvent.OnsetTick;
    }

    /// <summary>
    /// Skips entries that compare equal to null, which in Unity includes destroyed objects.
    /// </summary>
    public void DeselectSelectedEvents()
    {
        foreach (EditorTabEvent gtp in selectedEditorTabEvents)
        {
            if (gtp == null)
            {
                continue;
            }
            gtp.IsSelected = false;
            var gtpEventTrigger = gtp.GetComponent<EventTrigger>();
            var gtpOnBeginDragTrigger = gtpEventTrigger.triggers.Find(aParam => aParam.eventID == EventTriggerType.BeginDrag);
            var gtpOnEndDragTrigger = gtpEventTrigger.triggers.Find(aParam => aParam.eventID == EventTriggerType.EndDrag);

            gtpOnBeginDragTrigger.callback.RemoveListener(AssignDragTriggers);
            gtpOnEndDragTrigger.callback.RemoveListener(AssignPointerUpTriggers);
        }
        // Only the list is cleared, so views removed from it keep no group hooks from this method.
        selectedEditorTabEvents.Clear();
    }

    /// <summary>
    /// Normalises before adding, so repeated calls do not pile up offsets. For example, relative
    /// onsets 0, 96 and 288 with tick 960 become 960, 1056 and 1248.
    /// </summary>
    public void OffsetCopiedClipboardTabEvents(int tick)
    {
        OffsetTabEventsToAppearWithRespectToMouse();
        foreach (TabEvent gtp in copiedTabEvents)
        {
            gtp.OnsetTick += tick;
        }
    }

    /// <summary>
    /// Does nothing on an empty clipboard, so CopyEvents with no selection leaves an empty list.
    /// </summary>
    void OffsetTabEventsToAppearWithRespectToMouse()
    {
        if (copiedTabEvents == null || copiedTabEvents.Count <= 0)
        {
            return;
        }
        // The sort is required so that index 0 holds the earliest onset, which is the value
        // subtracted from all notes.
        SortCopiedGtpsByOnsetTimeAscending();

        int leftmostEventOfCopiedGroupTick = copiedTabEvents[0].OnsetTick;
        foreach (TabEvent gtp in copiedTabEvents)
        {
            gtp.OnsetTick -= leftmostEventOfCopiedGroupTick;
        }
    }

    void SortCopiedGtpsByOnsetTimeAscending()
    {
        copiedTabEvents = copiedTabEvents.OrderBy(aParam => aParam.OnsetTick).ToList();
    }

    void SortSelectedGtpsByOnsetTimeAscending()
    {
        selectedEditorTabEvents = selectedEditorTabEvents.OrderBy(aParam => aParam.parentTabEvent.OnsetTick).ToList();
    }
}
