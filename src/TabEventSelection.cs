/*
 * Keeps the editor's selected tab events and a clipboard of copied events, and rewires each
 * selected event's EventTrigger so dragging one selected event moves all of them. Marquee
 * selection adds HandleBeginDrag and HandleEndDrag to each hit event. HandleBeginDrag replaces the
 * dragged event's Drag and EndDrag listeners with its own handlers plus those of every other
 * selected event, and HandleEndDrag puts back only the dragged event's own handlers. Copied events
 * are rebuilt from the selection and shifted so the earliest starts at tick zero, ready to be
 * offset to a paste position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MusicScore;
using UnityEngine;
using UnityEngine.EventSystems;

public class TabEventSelection
{
    /// <summary>
    /// Set by each constructor call, so Instance returns the most recently built selection.
    /// </summary>
    private static TabEventSelection instance;

    private StringLayout stringLayout;
    private TickWidthConverter tickConverter;

    /// <summary>
    /// Filled by CopySelectedEvents from each selected event's parentTabEvent and kept normalized
    /// to start at tick zero.
    /// </summary>
    private List<TabEvent> copiedEvents = new List<TabEvent>();
    private List<EditorTabEvent> selectedEvents = new List<EditorTabEvent>();

    /// <summary>
    /// The selected events other than the one being dragged, captured when the drag begins.
    /// </summary>
    private EditorTabEvent[] draggedEvents;

    private TabEditorCanvas tabEditorCanvas;

    public TabEventSelection(TabEditorCanvas tabEditorCanvas, StringLayout stringLayout, TickWidthConverter tickConverter)
    {
        this.tabEditorCanvas = tabEditorCanvas;
        this.stringLayout = stringLayout;
        this.tickConverter = tickConverter;
        instance = this;
    }

    public static TabEventSelection Instance
    {
        get { return instance; }
    }

    public void ClearCopiedEvents()
    {
        copiedEvents.Clear();
    }

    public bool IsEmpty
    {
        get { return HasCopiedEvents == false && HasSelectedEvents == false; }
    }

    public bool HasCopiedEvents
    {
        get { return copiedEvents != null && copiedEvents.Count > 0; }
    }

    public bool HasSelectedEvents
    {
        get { return selectedEvents != null && selectedEvents.Count > 0; }
    }

    #region Editing

    public void CopySelectedEvents()
    {
        // A new list is assigned, so a list returned earlier by GetCopiedEvents keeps its old
        // contents.
        copiedEvents = new List<TabEvent>();
        foreach (EditorTabEvent tabEvent in selectedEvents)
        {
            copiedEvents.Add(new TabEvent(tabEvent.parentTabEvent));
        }

        NormalizeCopiedEvents();
    }

    #endregion

    #region Move Handling

    public void HandleBeginDrag(BaseEventData eventData)
    {
        tabEditorCanvas.HandleOnDragStart();
        // The dragged object must carry an EditorTabEvent and an EventTrigger with Drag and
        // EndDrag entries; if Find returns null, the calls below throw.
        EditorTabEvent draggedEvent = eventData.selectedObject.GetComponent<EditorTabEvent>();
        var eventTrigger = draggedEvent.gameObject.GetComponent<EventTrigger>();

        // the current drag handler has to be replaced with this one, and attached to the single / non-selected tab event as well on drag start

        EventTrigger.Entry dragEntry = eventTrigger.triggers.Find(entry => entry.eventID == EventTriggerType.Drag);
        EventTrigger.Entry endDragEntry = eventTrigger.triggers.Find(entry => entry.eventID == EventTriggerType.EndDrag);

        // Clearing also drops the HandleEndDrag listener added by SelectWithMarquee, so it is
        // re-added last below and runs after every event has handled the end of the drag.
        dragEntry.callback.RemoveAllListeners();
        endDragEntry.callback.RemoveAllListeners();

        dragEntry.callback.AddListener(data => draggedEvent.HandleOnDrag(data));
        endDragEntry.callback.AddListener(data => draggedEvent.HandleEndDrag());

        // If the dragged event is not in the selection, every selected event is taken.
        draggedEvents = GetOtherSelectedEvents(draggedEvent).ToArray();
        for (int i = 0; i < draggedEvents.Length; i++)
        {
            // Copied into a local so each lambda captures its own event and not the shared loop
            // index.
            EditorTabEvent otherEvent = draggedEvents[i];
            dragEntry.callback.AddListener(data => otherEvent.HandleOnDrag(data));
            endDragEntry.callback.AddListener(data => otherEvent.HandleEndDrag());
        }

        endDragEntry.callback.AddListener(HandleEndDrag);
    }

    /// <summary>
    /// Resets the trigger to the dragged event's own handlers. The BeginDrag entry is left alone,
    /// so the next drag of a still-selected event goes through HandleBeginDrag again, which re-adds
    /// this handler.
    /// </summary>
    public void HandleEndDrag(BaseEventData eventData)
    {
        EditorTabEvent draggedEvent = eventData.selectedObject.GetComponent<EditorTabEvent>();
        var eventTrigger = draggedEvent.gameObject.GetComponent<EventTrigger>();

        EventTrigger.Entry dragEntry = eventTrigger.triggers.Find(entry => entry.eventID == EventTriggerType.Drag);
        EventTrigger.Entry endDragEntry = eventTrigger.triggers.Find(entry => entry.eventID == EventTriggerType.EndDrag);

        dragEntry.callback.RemoveAllListeners();
        endDragEntry.callback.RemoveAllListeners();

        dragEntry.callback.AddListener(data => draggedEvent.HandleOnDrag(data));
        endDragEntry.callback.AddListener(data => draggedEvent.HandleEndDrag());
    }

    #endregion

    #region EvtTrig

    private List<EditorTabEvent> GetOtherSelectedEvents(EditorTabEvent draggedEvent)
    {
        return selectedEvents.Where(entry => entry.Equals(draggedEvent) == false).ToList();
    }

    #endregion
    
    public bool IsEventSelected(EditorTabEvent tabEvent)
    {
        return GetSelectedEvents().Contains(tabEvent);
    }

    /// <summary>
    /// Returns true at the first selected event outside either bound; an empty selection gives
    /// false.
    /// </summary>
    public bool IsAnySelectedEventOutOfBounds()
    {
        // checks if any of the selected items, cant be pasted

        foreach (EditorTabEvent tabEvent in selectedEvents)
        {
            RectTransform rectTransform = tabEvent.GetComponent<RectTransform>();
            if (stringLayout.IsOutsideVertically(rectTransform) || tickConverter.IsOutsideHorizontally(rectTransform))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns false at the first event fully inside both bounds; an empty selection gives true.
    /// </summary>
    public bool AreAllSelectedEventsOutOfBounds()
    {
        // checks if all of the selected items are out of the bounds of the tab window

        foreach (EditorTabEvent tabEvent in selectedEvents)
        {
            RectTransform rectTransform = tabEvent.GetComponent<RectTransform>();
            if (stringLayout.IsOutsideVertically(rectTransform) == false && tickConverter.IsOutsideHorizontally(rectTransform) == false)
            {
                return false;
            }
        }

        return true;
    }

    public bool IsOverlappingExistingTabEvents()
    {
        return tabEditorCanvas.IsGraphicallyOverlappingExistingTabEvents(selectedEvents);
    }

    /// <summary>
    /// Assigns a new list, so the selection holds only events hit by this marquee, and it stays
    /// empty when there is no canvas.
    /// </summary>
    public void SelectWithMarquee(RectTransform marquee)
    {
        // only selects from available tab events (without copy paste preview)

        selectedEvents = new List<EditorTabEvent>();
        
        if (tabEditorCanvas == null)
            return;
        
        foreach (EditorTabEvent tabEvent in tabEditorCanvas.GetTabEventsIntersectingWithMarquee(marquee))
        {
            tabEvent.IsSelected = true;
            selectedEvents.Add(tabEvent);

            var eventTrigger = tabEvent.gameObject.GetComponent<EventTrigger>();

            EventTrigger.Entry beginDragEntry =
                eventTrigger.triggers.Find(entry => entry.eventID == EventTriggerType.BeginDrag);
            EventTrigger.Entry endDragEntry = eventTrigger.triggers.Find(entry => entry.eventID == EventTriggerType.EndDrag);

            // These listeners are what ClearSelection removes later.
            beginDragEntry.callback.AddListener(HandleBeginDrag);
            endDragEntry.callback.AddListener(HandleEndDrag);
        }
    }

    public List<TabEvent> GetCopiedEvents() => 
        copiedEvents;

    public List<EditorTabEvent> GetSelectedEvents() => 
        selectedEvents;

    /// <summary>
    /// Needs a non-empty selection, since index 0 is read; as a side effect the selection stays in
    /// onset order.
    /// </summary>
    public int GetFirstSelectedOnsetTick()
    {
        SortSelectedEvents();
        return selectedEvents[0].parentTabEvent.OnsetTick;
    }

    public void ClearSelection()
    {
        // unsubscribes from delegates, clears the collection of selected items

        foreach (EditorTabEvent tabEvent in selectedEvents)
        {
            // Unity's null check also skips events whose objects have been destroyed.
            if (tabEvent == null)
                continue;

            tabEvent.IsSelected = false;

            var eventTrigger = tabEvent.GetComponent<EventTrigger>();

            EventTrigger.Entry beginDragEntry = eventTrigger.triggers.Find(entry => entry.eventID == EventTriggerType.BeginDrag);
            EventTrigger.Entry endDragEntry = eventTrigger.triggers.Find(entry => entry.eventID == EventTriggerType.EndDrag);

            beginDragEntry.callback.RemoveListener(HandleBeginDrag);
            endDragEntry.callback.RemoveListener(HandleEndDrag);
        }

        // Clears the list in place, so a list returned earlier by GetSelectedEvents is emptied
        // too.
        selectedEvents.Clear();
    }

    public void OffsetCopiedEvents(int tickOffset)
    {
        // Normalizing first keeps repeated offsets from adding up: onsets 480 and 960 become 0 and
        // 480, and an offset of 1920 gives 1920 and 2400.
        NormalizeCopiedEvents();

        foreach (TabEvent tabEvent in copiedEvents)
        {
            tabEvent.OnsetTick += tickOffset;
        }
    }

    private void NormalizeCopiedEvents()
    {
        // A null or empty clipboard is left unchanged.
        if (copiedEvents == null || copiedEvents.Count <= 0) return;

        SortCopiedEvents();

        int firstOnsetTick = copiedEvents[0].OnsetTick;
        foreach (TabEvent tabEvent in copiedEvents)
        {
            tabEvent.OnsetTick -= firstOnsetTick;
        }
    }

    private void SortCopiedEvents()
    {
        // OrderBy is stable, so events with the same onset keep their copy order.
        copiedEvents = copiedEvents.OrderBy(tabEvent => tabEvent.OnsetTick).ToList();
    }

    private void SortSelectedEvents()
    {
        selectedEvents = selectedEvents.OrderBy(tabEvent => tabEvent.parentTabEvent.OnsetTick).ToList();
    }
}
