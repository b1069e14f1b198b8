using System.Collections.Generic;
using System.Linq;
using MusicScore;
using UnityEngine;

/// <summary>
/// The tab editor's copy and paste: the events selected with the marquee, the copies taken from
/// them, and where the next paste goes. Pasted copies keep their spacing, the earliest starting at
/// the insertion tick.
/// </summary>
public class TabEventClipboard
{
    private readonly TabEditorCanvas tabEditorCanvas;
    private readonly List<EditorTabEvent> selectedEvents = new List<EditorTabEvent>();
    private readonly List<TabEvent> copiedEvents = new List<TabEvent>();
    private int pasteInsertionTick;

    /// <summary>The mapper and converter are the editor's; selection and paste work in ticks.</summary>
    public TabEventClipboard(TabEditorCanvas tabEditorCanvas, CoordsToStringIndexMapper coordsToStringIndexMapper,
        CoordsToExerciseTimeConverter coordsToExerciseTimeConverter)
    {
        this.tabEditorCanvas = tabEditorCanvas;
    }

    public bool HasSelectedEvents
    {
        get { return selectedEvents.Count > 0; }
    }

    /// <summary>True while nothing has been copied.</summary>
    public bool IsEmpty
    {
        get { return copiedEvents.Count == 0; }
    }

    public List<EditorTabEvent> GetSelectedEvents()
    {
        return new List<EditorTabEvent>(selectedEvents);
    }

    /// <summary>Selects exactly the events under the marquee.</summary>
    public void SelectEventsInMarquee(RectTransform marquee)
    {
        ClearSelection();
        selectedEvents.AddRange(tabEditorCanvas.GetTabEventsIntersectingWithMarquee(marquee));
        foreach (var editorTabEvent in selectedEvents)
            editorTabEvent.IsSelected = true;
    }

    /// <summary>The tick where the selection starts (its earliest onset).</summary>
    public int GetSelectionBounds()
    {
        return selectedEvents.Min(editorTabEvent => editorTabEvent.parentTabEvent.OnsetTick);
    }

    public void ClearSelection()
    {
        foreach (var editorTabEvent in selectedEvents)
        {
            if (editorTabEvent != null)
                editorTabEvent.IsSelected = false;
        }
        selectedEvents.Clear();
    }

    /// <summary>Copies the selected events; the copies no longer change with the originals.</summary>
    public void CopySelectedEvents()
    {
        copiedEvents.Clear();
        copiedEvents.AddRange(selectedEvents.Select(editorTabEvent => new TabEvent(editorTabEvent.parentTabEvent)));
    }

    public void ClearCopiedEvents()
    {
        copiedEvents.Clear();
    }

    public void SetPasteInsertionTick(int tick)
    {
        pasteInsertionTick = tick;
    }

    /// <summary>
    /// New copies of the copied events moved to the insertion tick: copies at 480 and 720 pasted at
    /// 1920 land at 1920 and 2160.
    /// </summary>
    public List<TabEvent> GetEventsToPaste()
    {
        if (copiedEvents.Count == 0)
            return new List<TabEvent>();
        int shift = pasteInsertionTick - copiedEvents.Min(tabEvent => tabEvent.OnsetTick);
        return copiedEvents.Select(tabEvent => new TabEvent(tabEvent) { OnsetTick = tabEvent.OnsetTick + shift }).ToList();
    }
}
