/*
 * Maintains the scrollable editing layer of a tab score: string lines, measure and grid lines, one
 * block per note or chord, bar edit items, the add-measures popup and the property popups.
 * Rendering follows the visible area. On every scroll or redraw it computes which measures and
 * events fall inside a padded tick window around the view. Objects outside the window go back to
 * editorObjectPool, and missing ones are taken from it and placed by tick through the coordinate
 * converter. Each pass bumps a counter that its own finished event lowers, and a delayed coroutine
 * raises RenderingFinished once the counter settles at zero. InjectDependencies must run before
 * any rendering, and Awake and OnDestroy pair their static event subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MusicScore;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class NotationObjectController : MonoBehaviour
{
    /// <summary>
    /// Raised at the end of each measure-line pass and each bar-edit pass. Awake attaches
    /// OnRenderProcessFinished to both, so they are non-null and the counter is increased before
    /// each pass.
    /// </summary>
    public event EventHandler MeasureLineRenderingFinished;
    public event EventHandler BarEditRenderingFinished;
    /// <summary>
    /// Raised only by CompleteRenderProcessCoroutine, a fixed delay after the pending-pass counter
    /// has dropped to zero.
    /// </summary>
    public event EventHandler RenderingFinished;

    /// <summary>
    /// Set to this component's own GameObject in Awake, so it and NotationObjectRoot refer to the
    /// same object.
    /// </summary>
    private GameObject notationObjectRoot;
    public Transform NotationObjectRoot { get { return transform; } }
    [SerializeField]
    private Transform tabEventRoot;
    [SerializeField]
    private Transform measureLineRoot;
    [SerializeField]
    private Transform gridLineRoot;
    [SerializeField]
    private Transform clipboardRoot;
    [SerializeField]
    private Transform barEditRoot;
    [SerializeField]
    private Transform topLayerRoot;
    /// <summary>
    /// Assigned only by CreateAddMeasuresPopup. ReDraw and the ghost-measure methods use it without
    /// a null check, so that method must run before them. ReCreateMeasureAndGridLines checks for
    /// null.
    /// </summary>
    private AddMeasuresPopup addMeasuresPopup;
    [SerializeField]
    private GameObject stringLinePrefab;
    [SerializeField]
    private BarEditItem barEditItemPrefab;
    [SerializeField]
    private FretSelectionPopup fretSelectionPopupPrefab;
    [SerializeField]
    private ChordSelectionPopup chordSelectionPopupPrefab;
    [SerializeField]
    private AddMeasuresPopup addMeasuresPopupPrefab;
    [SerializeField]
    private GameObject pasteSelectionPopupPrefab;
    [SerializeField]
    private GroupSelectionPopup groupSelectionPopupPrefab;
    /// <summary>
    /// Receives the tab event, measure line and grid line roots in Awake, and supplies and takes
    /// back every pooled note block and background line used here.
    /// </summary>
    [SerializeField]
    private EditorObjectPool editorObjectPool;

    /// <summary>
    /// Rebuilt by DrawTabStringLines, one entry per string, with index 0 as the top string. The
    /// closest-string and range-marker methods read it.
    /// </summary>
    private List<GameObject> stringLines = new List<GameObject>();
    /// <summary>
    /// Copied from StringCount only when DrawTabStringLines runs, so changing StringCount has no
    /// effect until the lines are drawn again.
    /// </summary>
    private int tabStringCount = 1;
    public int StringCount { get; set; }
    
    /// <summary>
    /// Vertical pixel distance between two neighbouring string lines, taken from the string mapper
    /// on each DrawTabStringLines call.
    /// </summary>
    private float singleStringSpan;

    /// <summary>
    /// Seconds the completion coroutine waits before it checks the counter again and raises
    /// RenderingFinished.
    /// </summary>
    private const float RenderProcessEventDelay = 0.5f;
    /// <summary>
    /// Number of render passes started but not yet reported finished. OnRenderProcessFinished never
    /// lowers it below zero.
    /// </summary>
    private int renderProcessCounter;
    public bool IsRendering { get { return renderProcessCounter > 0; } }
    public bool IsInPartMarkersEditMode { get; set; }
    public bool IsPartMarkersFaded { get; set; }

    /// <summary>
    /// Duration in seconds of every scale-in and marker-move tween started here.
    /// </summary>
    private float openTweenTime = 0.3f;
    /// <summary>
    /// Vertical shift applied to a range marker for each string by which the count differs from
    /// six. See SetRangeMarkerTransform.
    /// </summary>
    private const float VerticalMeasureCompensationPerString = 0.5f;
    
    private RectTransform rectTransform;
    /// <summary>
    /// Horizontal gap in pixels between the first and second exercise range markers on the end bar.
    /// </summary>
    private const float SpacingBetweenRangeMarkers = 20f;

    /// <summary>
    /// Reused between calls: GetTabEventsWhichShouldBeRendered clears and refills it and returns
    /// this same instance. A caller holding the result sees it change on the next call.
    /// </summary>
    private List<TabEvent> tabEventsWhichShouldBeRendered;    // DATA!
    /// <summary>
    /// Reused the same way by GetRenderedTabEvents, which clears it on every call.
    /// </summary>
    private List<TabEvent> alreadyRenderedTabEvents;
    /// <summary>
    /// Reused by GetMeasuresWhichShouldBeRendered, which clears it on each call and returns this
    /// instance.
    /// </summary>
    private List<TabMeasure> tabMeasuresWhichShouldBeRendered;    // DATA!
    /// <summary>
    /// Reused by GetRenderedTabMeasures, which clears and refills it.
    /// </summary>
    private List<TabMeasure> alreadyRenderedTabMeasures;

    private CoordsToExerciseTimeConverter coordsToExerciseTimeConverter;
    private CoordsToStringIndexMapper coordsToStringIndexMapper;
    private TabCameraPositioner tabCameraPositioner;
    private MusicScoreTab musicScoreTab;
    private Action waveformRepositionCallback;
    private Action timelineUpdateCallback;
    private CanvasScaleUtils canvasScaleUtils;

    /// <summary>
    /// Must be called before any drawing method, since almost every method here reads these
    /// references. The two callbacks may be null, and each is checked before it is invoked.
    /// </summary>
    public void InjectDependencies(CoordsToExerciseTimeConverter coordsToExerciseTimeConverter, CoordsToStringIndexMapper coordsToStringIndexMapper, TabCameraPositioner tabCameraPositioner, MusicScoreTab musicScoreTab, Action waveformRepositionCallback, Action timelineUpdateCallback, CanvasScaleUtils canvasScaleUtils)
    {
        this.coordsToExerciseTimeConverter = coordsToExerciseTimeConverter;
        this.coordsToStringIndexMapper = coordsToStringIndexMapper;
        this.tabCameraPositioner = tabCameraPositioner;
        this.musicScoreTab = musicScoreTab;
        this.waveformRepositionCallback = waveformRepositionCallback;
        this.timelineUpdateCallback = timelineUpdateCallback;
        this.canvasScaleUtils = canvasScaleUtils;
    }

    /// <summary>
    /// Caches this object and its RectTransform, hands the pool its three roots and presizes the
    /// reusable lists. It also subscribes to static scroll and part-marker events, so every live
    /// instance reacts to them until OnDestroy.
    /// </summary>
    protected void Awake()
    {
        notationObjectRoot = gameObject;
        rectTransform = gameObject.GetComponent<RectTransform>();
        IsScrollingEnabled = true;
        editorObjectPool.InjectDependencies(tabEventRoot, measureLineRoot, gridLineRoot);

        tabEventsWhichShouldBeRendered = new List<TabEvent>(100);
        alreadyRenderedTabEvents = new List<TabEvent>(100);
        tabMeasuresWhichShouldBeRendered = new List<TabMeasure>(20);
        alreadyRenderedTabMeasures = new List<TabMeasure>(20);

        // ScrollChanged is static, so each scroll reruns pruning and rendering of the visible
        // content on this instance.
        TabCameraPositioner.ScrollChanged += HandleScrollChanged;

        // Ensure that render process has been completed before showing rendering is finished stuff.
        MeasureLineRenderingFinished += OnRenderProcessFinished;
        BarEditRenderingFinished += OnRenderProcessFinished;

        // Moving a part marker triggers a full ReDraw, and a replacement in progress shifts
        // markers between measure lines.
        PartMarker.PartMarkerMoved += HandlePartMarkerMoved;
        PartMarker.IsReplacingPartMarker += HandleIsReplacingPartMarker;
    }

    /// <summary>
    /// Removes the handlers Awake added. The static events would otherwise keep calling into a
    /// destroyed controller.
    /// </summary>
    protected void OnDestroy()
    {
        MeasureLineRenderingFinished -= OnRenderProcessFinished;
        BarEditRenderingFinished -= OnRenderProcessFinished;
        TabCameraPositioner.ScrollChanged -= HandleScrollChanged;
        PartMarker.PartMarkerMoved -= HandlePartMarkerMoved;
        PartMarker.IsReplacingPartMarker -= HandleIsReplacingPartMarker;
    }

    /// <summary>
    /// Swaps the score model here and in every string line. Nothing is redrawn, so blocks already
    /// shown still point at events of the previous tab.
    /// </summary>
    public void UpdateMusicScoreTab(MusicScoreTab newMusicScoreTab)
    {
        musicScoreTab = newMusicScoreTab;
        foreach (var stringLine in stringLines)
        {
            stringLine.GetComponent<TabStringLine>().UpdateMusicScoreTab(newMusicScoreTab);
        }
    }

    /// <summary>
    /// Asks each string line to drop a note it started creating but has not finished.
    /// </summary>
    public void CancelUnfinishedNewNotes()
    {
        foreach (var stringLine in stringLines)
        {
            TabStringLine tsl = stringLine.GetComponent<TabStringLine>();
            tsl.CancelUnfinishedNewNote();
        }
    }

    /// <summary>
    /// Clears all drawn content: grid lines, measure lines and note blocks return to the pool,
    /// while bar edit items are destroyed because they are instantiated rather than pooled.
    /// </summary>
    private void MoveVisibleObjectsToPools()
    {
        MoveGridLinesToPool();
        MoveMeasureLinesToPool();
        MoveAllEditorTabEventsToPool();
        DestroyBarEditItems();
    }

    /// <summary>
    /// Draws the content for a newly loaded tab. It adds bar edit items for every measure without
    /// removing existing ones, then renders the visible notes and lines and lets the waveform
    /// follow the new width.
    /// </summary>
    public void RenderMeasureAndGridLinesAndTabEvents(MusicScoreTab tab)
    {
        AdjustNotationObjectControllerWidth();
        CreateBarEditItemsForAllMeasures(tab.TabMeasures);
        PruneAndRenderEditorTabEvents();
        PruneAndRenderMeasureAndGridLines();

        if (waveformRepositionCallback != null)
        {
            waveformRepositionCallback();
        }
    }

    /// <summary>
    /// Rebuilds everything, for example after a zoom or part-marker move. Pooling first leaves
    /// nothing counted as rendered, so the prune-and-render pass recreates every visible object at
    /// the current scale. Bar edit items are only re-sized when bar edit mode is on.
    /// </summary>
    public void ReDraw()
    {
        MoveVisibleObjectsToPools();
        CreateBarEditItemsForAllMeasures(musicScoreTab.TabMeasures);
        AdjustNotationObjectControllerWidth();
        ResizeStringLines();
        PruneAndRenderVisibleTabContent();

        if (barEditRoot.gameObject.activeSelf)
        {
            ReDrawBarEditItems();
        }

        // Keeps the add-measures popup just after the last measure, whose end x may have changed
        // with zoom or measure count.
        addMeasuresPopup.MoveToAfterLastMeasure(coordsToExerciseTimeConverter.GetNotationObjectRootEndXPositionInCoords());
        if (waveformRepositionCallback != null)
        {
            waveformRepositionCallback();
        }
    }
    
    /// <summary>
    /// Returns every child of the tab event root to the pool, including ones already inactive.
    /// </summary>
    public void MoveAllEditorTabEventsToPool()
    {
        foreach (Transform child in tabEventRoot)
        {
            editorObjectPool.InsertEditorTabEventToPool(child.GetComponent<EditorTabEvent>());
        }
    }

    /// <summary>
    /// Works only on objects that share the grid line root's parent. An editable object becomes the
    /// last sibling, so Unity UI draws it on top and it gets pointer hits first. A non-editable one
    /// is placed directly after the grid line root.
    /// </summary>
    public void SetNotationObjectEditable(Transform target, bool isEditable)
    {
        if (target.parent != gridLineRoot.parent)
        {
            return;
        }

        if (isEditable)
        {
            target.SetAsLastSibling();
        }
        else
        {
            target.SetSiblingIndex(gridLineRoot.GetSiblingIndex() + 1);
        }
    }

    /// <summary>
    /// Destroys the previous string lines and creates StringCount new ones under StringLineRoot.
    /// Each line is as wide as the notation root, centred vertically around zero, with string 0 at
    /// the top. Each lower string's image is 1.25 times thicker than the one above.
    /// </summary>
    public void DrawTabStringLines()
    {   
        // reset any already existing lines
        foreach (GameObject oldStringLine in stringLines)
        {
            // Destroy only takes effect at the end of the frame. Detaching first removes the old
            // line from StringLineRoot at once, so ResizeStringLines and child lookups in the same
            // frame see only the new lines.
            oldStringLine.transform.SetParent(null);
            Destroy(oldStringLine);
        }
        stringLines = new List<GameObject>();

        Transform stringLineRootTransform = notationObjectRoot.transform.Find("StringLineRoot");
        
        tabStringCount = StringCount;
        singleStringSpan = coordsToStringIndexMapper.GetPixelDiffPerStringFromScrollBarSlider();
        // Half the total height of all strings, used to centre them. With a span of 20 and 6
        // strings it is 60.
        float totalStringLineVerticalCenterOffsetFromCanvasYCenter = (singleStringSpan * tabStringCount) / 2;

        float baseImageHeight = 3;  // pixels

        for (int i = 0; i < tabStringCount; i++)
        {
            GameObject newStringObject = Instantiate(stringLinePrefab);
            TabStringLine tsl = newStringObject.GetComponent<TabStringLine>();
            // Each line receives IsTabEditable, so it can refuse new notes while a popup is open,
            // and PruneAndRenderEditorTabEvents, so it can redraw after adding one. The last flag
            // is false only for the Voice instrument.
            tsl.InjectDependencies(coordsToStringIndexMapper, musicScoreTab, IsTabEditable, PruneAndRenderEditorTabEvents,
                ProfileManager.CurrentInstrument != Instrument.Voice);
            newStringObject.name = stringLinePrefab.name + i;
            newStringObject.transform.SetParent(stringLineRootTransform);
            newStringObject.transform.localScale = Vector3.one;
            // Centre of string i. With a span of 20 and 6 strings, i = 0 gives 120 - 0 - 10 - 60 =
            // 50 and i = 5 gives 120 - 100 - 10 - 60 = -50, so the lines sit 20 apart, symmetric
            // around zero.
            newStringObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, singleStringSpan * tabStringCount - i * singleStringSpan - singleStringSpan/2 - totalStringLineVerticalCenterOffsetFromCanvasYCenter);
            RectTransform rectTransform = newStringObject.GetComponent<RectTransform>();
            Vector2 rectTransformSizeDelta = rectTransform.sizeDelta;
            rectTransformSizeDelta.x = coordsToExerciseTimeConverter.GetNotationObjectRootEndXPositionInCoords();
            rectTransform.sizeDelta = rectTransformSizeDelta;

            // Thickness grows geometrically by string index: 3 pixels for i = 0 and 3 × 1.25^5 ≈
            // 9.16 pixels for i = 5.
            float stringImageHeight = Mathf.Pow(1.25f, i) * baseImageHeight;
            tsl.SetStringImageSize(stringImageHeight);
            
            // Store the line
            stringLines.Add(newStringObject);
        }
    }

    /// <summary>
    /// Only a null list falls back to 0. stringIndex must still lie within the drawn lines, or the
    /// list indexer throws.
    /// </summary>
    public float GetStringLineLocalPosY(int stringIndex)
    {
        return stringLines != null ? stringLines[stringIndex].gameObject.transform.localPosition.y : 0;
    }

    public float GetStringLineAnchoredPosY(int stringIndex)
    {
        return stringLines != null ? stringLines[stringIndex].gameObject.GetComponent<RectTransform>().anchoredPosition.y : 0;
    }

    /// <summary>
    /// Reads localPosition rather than anchoredPosition, so the result is in the parent's local
    /// space, like the positions compared in GetClosestStringIndex.
    /// </summary>
    public float GetClosestStringY(Vector3 position)
    {
        int stringIndex = GetClosestStringIndex(position);
        return stringLines[stringIndex].transform.localPosition.y;
    }

    /// <summary>
    /// Linear scan on vertical distance only. The strict comparison keeps the lower index when two
    /// strings are equally close. An empty or null list yields 0.
    /// </summary>
    public int GetClosestStringIndex(Vector3 position)
    {
        if (stringLines != null)
        {
            int closestStringIndex = 0;
            float closestDistance = float.MaxValue;
            for (int i = 0; i < stringLines.Count; i++)
            {
                float distance = Mathf.Abs(stringLines[i].transform.localPosition.y - position.y);
                if (distance < closestDistance)
                {
                    closestStringIndex = i;
                    closestDistance = distance;
                }
            }

            return closestStringIndex;
        }
        return 0;
    }

    /// <summary>
    /// Distance between the centres of the top and bottom string. For 6 strings 20 apart this gives
    /// 100. Before any line exists it falls back to StringCount × span, which for the same numbers
    /// gives 120.
    /// </summary>
    public float GetVerticalStringSpan()
    {
        if (stringLines == null || stringLines.Count == 0)
        {
            return StringCount * coordsToStringIndexMapper.GetPixelDiffPerStringFromScrollBarSlider();
        }

        RectTransform topRect = stringLines.First().GetComponent<RectTransform>();
        RectTransform bottomRect = stringLines.Last().GetComponent<RectTransform>();
        return Mathf.Abs(topRect.anchoredPosition.y - bottomRect.anchoredPosition.y);
    }

    /// <summary>
    /// Rebuilds only the background layer and bar edit items for a tab whose measures changed,
    /// leaving note blocks untouched. The grid spacing drawn in the pass comes from
    /// TabEditorCanvas.Instance.TicksPerGridDivision.
    /// </summary>
    public void ReCreateMeasureAndGridLines(MusicScoreTab tab, int ticksPerGridDivision)
    {
        MoveMeasureLinesToPool();
        MoveGridLinesToPool();
        DestroyBarEditItems();
        CreateBarEditItemsForAllMeasures(tab.TabMeasures);
        AdjustNotationObjectControllerWidth();
        ResizeStringLines();
        PruneAndRenderMeasureAndGridLines();

        if (addMeasuresPopup != null)
        {
            addMeasuresPopup.MoveToAfterLastMeasure(coordsToExerciseTimeConverter.GetNotationObjectRootEndXPositionInCoords());
        }
    }

    /// <summary>
    /// Walks from the last child to the first, so every child is still visited if returning a line
    /// to the pool removes it from measureLineRoot.
    /// </summary>
    public void MoveMeasureLinesToPool()
    {
        int initialChildCount = measureLineRoot.childCount;
        for (int i = initialChildCount-1; i >= 0; i--)
        {
            editorObjectPool.InsertMeasureLineToPool(measureLineRoot.GetChild(i).GetComponent<TabBackgroundLine>());
        }
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so childCount stays the same during the loop
    /// and every item is reached.
    /// </summary>
    private void DestroyBarEditItems()
    {
        for (int i = 0; i < barEditRoot.childCount; i++)
        {
            Destroy(barEditRoot.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Lists only grid lines active in the hierarchy, leaving out the inactive ones parked under
    /// the root.
    /// </summary>
    public List<TabBackgroundLine> GetActiveGridLines()
    {
        List<TabBackgroundLine> activeGridLines = new List<TabBackgroundLine>();
        int gridLineCount = gridLineRoot.childCount;
        for (int i = 0; i < gridLineCount; i++)
        {
            if (gridLineRoot.GetChild(i).gameObject.activeInHierarchy)
            {
                activeGridLines.Add(gridLineRoot.GetChild(i).GetComponent<TabBackgroundLine>());
            }
        }

        return activeGridLines;
    }

    public void MoveGridLinesToPool()
    {
        for (int i = 0; i < gridLineRoot.childCount; i++)
        {
            editorObjectPool.InsertGridLineToPool(gridLineRoot.GetChild(i).GetComponent<TabBackgroundLine>());
        }
    }

    /// <summary>
    /// When bar edit mode is turned off, the root is pushed back behind editable content and
    /// selections are cleared before it is hidden. When turned on, it is shown, resized to the
    /// current zoom, given the action callback and raised to the top sibling.
    /// </summary>
    public void SetBarsEditMode(bool isEnabled, EditorUiUtils.EditorAction editorActionCallback)
    {
        BarEditController barEditController = barEditRoot.GetComponent<BarEditController>();

        if (!isEnabled)
        {
            SetNotationObjectEditable(barEditRoot, false);
            barEditController.ClearSelections();
        }
        
        barEditRoot.gameObject.SetActive(isEnabled);

        if (isEnabled)
        {
            ReDrawBarEditItems();
            barEditController.EditorActionCallback = editorActionCallback;
            SetNotationObjectEditable(barEditRoot, true);
        }
    }

    public List<BarEditItem> GetSelectedBars()
    {
        BarEditController barEditController = barEditRoot.GetComponent<BarEditController>();
        return barEditController.GetSelections();
    }

    public BarEditItem GetActiveSelectedBar()
    {
        BarEditController barEditController = barEditRoot.GetComponent<BarEditController>();
        return barEditController.GetActiveItem();
    }

    public void ClearSelectedBars()
    {
        BarEditController barEditController = barEditRoot.GetComponent<BarEditController>();
        barEditController.ClearSelections();
    }

    /// <summary>
    /// True when a rendered block overlaps any of the given events and is not in the ignored list,
    /// such as blocks that are the dragged events themselves.
    /// </summary>
    public bool IsOverlappingExistingTabEvents(List<EditorTabEvent> ignoredEditorTabEvents, List<TabEvent> tabEvents)
    {
        // Filter out only those editor tab events which are now overlapping with actual tab events.
        List<EditorTabEvent> overlappingEditorTabEvents = FindOverlappingEditorTabEvents(tabEvents);
        return overlappingEditorTabEvents.Any(editorEvent => !ignoredEditorTabEvents.Contains(editorEvent));
    }

    /// <summary>
    /// Checks only blocks currently rendered, so events pruned outside the render window are never
    /// reported. A block overlapping several of the given events is added once for each of them.
    /// </summary>
    public List<EditorTabEvent> FindOverlappingEditorTabEvents(List<TabEvent> tabEvents)
    {
        List<EditorTabEvent> overlappingEditorTabEvents = new List<EditorTabEvent>();

        // Go through all the possibly overlapping events.
        List<EditorTabEvent> editorTabEvents = GetActiveEditorTabEvents();
        foreach (EditorTabEvent possiblyOverlappingEditorEvent in editorTabEvents)
        {
            // First handle the situation possibilities where at least the other one is a chord. The overlap is then not
            // restricted by strings, only by time.
            foreach (TabEvent tabEvent in tabEvents)
            {
                // If either side is a chord, matching in time alone counts as overlap, because a
                // chord occupies all strings.
                if (tabEvent.IsChord || possiblyOverlappingEditorEvent.parentTabEvent.IsChord)
                {
                    if (possiblyOverlappingEditorEvent.parentTabEvent.IsOverlappingInTime(tabEvent))
                    {
                        overlappingEditorTabEvents.Add(possiblyOverlappingEditorEvent);
                    }
                    continue;
                }
                // Otherwise do the check involving both the time and the strings.
                if (possiblyOverlappingEditorEvent.parentTabEvent.IsOverlappingInTimeAndStrings(tabEvent))
                {
                    overlappingEditorTabEvents.Add(possiblyOverlappingEditorEvent);
                }
            }
        }

        return overlappingEditorTabEvents;
    }

    /// <summary>
    /// Clears selection and closes any property popup on every block under the tab event root,
    /// inactive pooled ones included.
    /// </summary>
    public void DeselectActiveObjects()
    {
        foreach (Transform child in tabEventRoot)
        {
            EditorTabEvent childApp = child.GetComponent<EditorTabEvent>();
            if (childApp != null)
            {
                childApp.DeselectIfActive();
                childApp.ClosePropertySelectionPopupIfOpen();
            }
        }
    }

    /// <summary>
    /// False while any block has its fret or chord popup open. String lines call this before they
    /// create new notes.
    /// </summary>
    public bool IsTabEditable()
    {
        foreach (Transform child in tabEventRoot)
        {
            EditorTabEvent childApp = child.GetComponent<EditorTabEvent>();
            if (childApp != null && childApp.IsPropertySelectionPopupOpen())
            {
                return false;
            }
        }
        return true;
    }
    
    /// <summary>
    /// Active children only. Inactive ones are pooled objects still parented here.
    /// </summary>
    public List<EditorTabEvent> GetActiveEditorTabEvents()
    {
        List<EditorTabEvent> activeTabEvents = new List<EditorTabEvent>();
        int numTabEvents = tabEventRoot.childCount;
        for (int i = 0; i < numTabEvents; i++)
        {
            if (tabEventRoot.GetChild(i).gameObject.activeInHierarchy)
            {
                activeTabEvents.Add(tabEventRoot.GetChild(i).GetComponent<EditorTabEvent>());
            }
        }

        return activeTabEvents;
    }

    /// <summary>
    /// Lists active children as TabMeasureLine. Callers filter them further by ParentTabMeasure or
    /// name.
    /// </summary>
    public List<TabMeasureLine> GetActiveMeasureLines()
    {
        List<TabMeasureLine> activeTabMeasures = new List<TabMeasureLine>();
        int numTabMeasures = measureLineRoot.childCount;
        for (int i = 0; i < numTabMeasures; i++)
        {
            if (measureLineRoot.GetChild(i).gameObject.activeInHierarchy)
            {
                activeTabMeasures.Add(measureLineRoot.GetChild(i).GetComponent<TabMeasureLine>());
            }
        }

        return activeTabMeasures;
    }

    /// <summary>
    /// Returns the model events behind the active blocks in the reused list, so the result is only
    /// valid until the next call.
    /// </summary>
    public List<TabEvent> GetRenderedTabEvents()
    {
        alreadyRenderedTabEvents.Clear();
        int numTabEvents = tabEventRoot.childCount;
        for (int i = 0; i < numTabEvents; i++)
        {
            if (tabEventRoot.GetChild(i).gameObject.activeInHierarchy)
            {
                alreadyRenderedTabEvents.Add(tabEventRoot.GetChild(i).GetComponent<EditorTabEvent>().parentTabEvent);
            }
        }

        return alreadyRenderedTabEvents;
    }

    /// <summary>
    /// Lines without a parent measure, meaning the end bar and ghost lines, are left out, so a
    /// later pass never counts them as rendered measures.
    /// </summary>
    public List<TabMeasure> GetRenderedTabMeasures()
    {
        alreadyRenderedTabMeasures.Clear();
        int numTabMeasures = measureLineRoot.childCount;
        for (int i = 0; i < numTabMeasures; i++)
        {
            Transform rootChild = measureLineRoot.GetChild(i);
            if (rootChild.gameObject.activeInHierarchy && rootChild.GetComponent<TabBackgroundLine>().ParentTabMeasure != null)
            {
                alreadyRenderedTabMeasures.Add(measureLineRoot.GetChild(i).GetComponent<TabBackgroundLine>().ParentTabMeasure);
            }
        }

        return alreadyRenderedTabMeasures;
    }

    /// <summary>
    /// Returns the screen's left edge plus cursorPositionRatio of the screen width. For a left edge
    /// of 1000, a width of 1920 and a ratio of 0.25, that is 1000 + 480 = 1480.
    /// </summary>
    public float GetScrollingPositionForCursorPlaybackStart(float cursorPositionRatio)
    {
        float screenLeftEdgeFromCoordCenter = tabCameraPositioner.GetScreenLeftEdgePositionXFromScrollPositionX();
        float screenCoordCenter = screenLeftEdgeFromCoordCenter + tabCameraPositioner.GetActualResolutionWidth() / 2;
        bool isWithinFirstQuarter = screenCoordCenter > cursorPositionRatio * tabCameraPositioner.GetActualResolutionWidth();
    
        if (isWithinFirstQuarter)
        {
            float timeOnScreen = cursorPositionRatio * tabCameraPositioner.GetActualResolutionWidth();
            return screenLeftEdgeFromCoordCenter + timeOnScreen;
        }
        else
        {
            return screenLeftEdgeFromCoordCenter + cursorPositionRatio * tabCameraPositioner.GetActualResolutionWidth();
        }
    }

    /// <summary>
    /// X of the measure line root's anchored position, where tick-based content begins.
    /// </summary>
    public float GetEditorContentStartPointX()
    {
        RectTransform rt = measureLineRoot.GetComponent<RectTransform>();
        return rt.anchoredPosition.x;
    }

    /// <summary>
    /// Set to true in Awake.
    /// </summary>
    public bool IsScrollingEnabled { get; set; }

    public void ResizeMarquee(MarqueeSelection marquee, Vector2 startPosition, Vector2 currentPosition)
    {
        marquee.ResizeMarquee(marquee, startPosition, currentPosition);
    }

    /// <summary>
    /// The marquee starts as a 10×10 box at the press position in this object's local space.
    /// ResizeMarquee stretches it as the pointer drags.
    /// </summary>
    public MarqueeSelection CreateMarquee(Vector2 position, MarqueeSelection marqueePrefab, TabEditorCanvas tabEditorCanvas)
    {
        MarqueeSelection marquee = Instantiate(marqueePrefab);
        marquee.name = "MarqueeSelection";
        marquee.transform.SetParent(notationObjectRoot.transform);
        marquee.transform.localScale = Vector3.one;

        // Positions are relative to parent transform here!
        marquee.transform.localPosition = new Vector3(position.x, position.y);
        marquee.GetComponent<RectTransform>().sizeDelta = new Vector2(10, 10);  // Actual size done once user starts dragging.

        return marquee;
    }

    /// <summary>
    /// Each event is copied, so trimming never alters the caller's events. With a tab ending at
    /// tick 3840, a copy from 3600 to 4080 is shortened to end at 3840. Copies left with no
    /// positive duration are not drawn.
    /// </summary>
    public void CreateGhostPasteTabEvents(List<TabEvent> tabEvents)
    {
        // These events have their positions already shifted based on the "pasting position".
        foreach (TabEvent tabEvent in tabEvents)
        {
            // Tick at which the last measure ends, which is the end of the tab.
            int notationObjectRootEndTime = musicScoreTab.TabMeasures.Last().GetMeasureEndTick(musicScoreTab.TicksPerQuarter);    // Stop rendering events after the tab end.
            TabEvent copyOfTabEvent = new TabEvent(tabEvent);

            // Trim copied events so that they don't extend beyond the end of the tab.
            if (copyOfTabEvent.EndTick > notationObjectRootEndTime)
            {
                copyOfTabEvent.ShortenFromEnd(notationObjectRootEndTime);
            }

            // Draw only events with at least one tick to be drawn (so not those completely beyond the end of tab).
            // This should also prevent zero-length events trimmed from a bit further away too.
            if (copyOfTabEvent.Duration <= 0)
            {
                continue;
            }

            // Ghost blocks are freshly instantiated under clipboardRoot and shown
            // semi-transparent, separate from pooled blocks.
            EditorTabEvent newlyCreatedEvent = CreateClipboardEditorTabEvent(copyOfTabEvent);
            newlyCreatedEvent.ShowAsGhostEvent(true);
        }
    }

    /// <summary>
    /// Destroys instead of pooling because clipboard blocks are created with Instantiate rather
    /// than taken from the pool.
    /// </summary>
    public void ClearGhostPasteClipboard()
    {
        foreach (Transform child in clipboardRoot)
        {
            Destroy(child.gameObject);
        }
    }
    
    /// <summary>
    /// Checks only active blocks, comparing world-space corners so that scaling and depth are
    /// accounted for.
    /// </summary>
    public List<EditorTabEvent> GetTabEventsIntersectingWithMarquee(RectTransform marqueeRect)
    {
        // Note that scrollRect.anchoredPosition does not give the wanted result here because it does not take into
        // account element's depth transformation.
        List<EditorTabEvent> tabEventsIntersectingMarquee = new List<EditorTabEvent>();
        foreach (Transform child in tabEventRoot)
        {
            // Omit children which are inactive (and thus not visible).
            if (child.gameObject.activeInHierarchy && AreRectsIntersecting(marqueeRect, child.GetComponent<RectTransform>()))
            {
                tabEventsIntersectingMarquee.Add(child.GetComponent<EditorTabEvent>());
            }
        }
        return tabEventsIntersectingMarquee;
    }

    /// <summary>
    /// Passed to each pooled block as its removal callback. It deletes the event from the score
    /// model and then returns the block to the pool.
    /// </summary>
    public void RemoveEditorTabEvent(EditorTabEvent editorTabEvent)
    {
        musicScoreTab.Remove(editorTabEvent.parentTabEvent);
        editorObjectPool.InsertEditorTabEventToPool(editorTabEvent);
    }

    /// <summary>
    /// Passed to each measure line as its removal callback. The runtime type decides which pool
    /// list the line goes back to.
    /// </summary>
    private void RemoveBackgroundLine(TabBackgroundLine backgroundLine)
    {
        if (backgroundLine is TabMeasureLine)
        {
            editorObjectPool.InsertMeasureLineToPool(backgroundLine);
        }
        else
        {
            editorObjectPool.InsertGridLineToPool(backgroundLine);
        }
    }

    /// <summary>
    /// Passed to each measure line. It only triggers the timeline refresh callback, when one was
    /// given, and does not read the marker.
    /// </summary>
    private void UpdatePartMarkerToTimeline(PartMarker partMarker)
    {
        if (timelineUpdateCallback != null)
        {
            timelineUpdateCallback();
        }
    }

    /// <summary>
    /// Takes a pooled block and places it from the model. X comes from the onset tick, y from the
    /// strings the event covers, width from the duration and height from the note count. It is a
    /// chord only with more than one note and a harmony set.
    /// </summary>
    public EditorTabEvent RenderEditorTabEvent(TabEvent tabEvent)
    {
        EditorTabEvent editorTabEvent = editorObjectPool.GetEditorTabEventFromPool();
        editorTabEvent.InjectDependencies(coordsToStringIndexMapper, coordsToExerciseTimeConverter, canvasScaleUtils, RemoveEditorTabEvent);
        editorTabEvent.parentTabEvent = tabEvent;

        Vector3 position = new Vector3();
        position.x = coordsToExerciseTimeConverter.GetXPixelPositionFromTick(tabEvent.OnsetTick);
        position.y = editorTabEvent.GetCenterPositionBasedOnStrings();
        editorTabEvent.gameObject.transform.localPosition = position;

        float eventWidth = coordsToExerciseTimeConverter.GetPixelLengthFromTicks(tabEvent.Duration);
        float eventHeight = coordsToStringIndexMapper.GetStringCountPixelSpan(tabEvent.Frets.Notes.Count);
        editorTabEvent.NoteWidth = eventWidth;
        editorTabEvent.NoteHeight = eventHeight;

        EditorTabEvent.TabEventType eventType = tabEvent.Frets.Notes.Count > 1 && tabEvent.Frets.Harmony != null
            ? EditorTabEvent.TabEventType.CHORD : EditorTabEvent.TabEventType.SINGLE_NOTE;
        editorTabEvent.SetType(eventType);

        if (eventType == EditorTabEvent.TabEventType.CHORD)
        {
            editorTabEvent.ApplyChordColors(false);
        }
        else
        {
            editorTabEvent.ApplySingleNoteColors();
            // The model is changed as well: an event drawn as a single note has its Harmony
            // cleared. A one-note event with a harmony loses it when rendered.
            editorTabEvent.parentTabEvent.Frets.Harmony = null;
        }
        
        return editorTabEvent;
    }
    
    /// <summary>
    /// Same placement and type rules as RenderEditorTabEvent, but the block is newly instantiated,
    /// parented under clipboardRoot and given no removal callback, so it cannot delete anything
    /// from the score.
    /// </summary>
    public EditorTabEvent CreateClipboardEditorTabEvent(TabEvent tabEvent)
    {
        EditorTabEvent editorTabEvent = editorObjectPool.InstantiateAndSetupEditorTabEvent();
        editorTabEvent.gameObject.SetActive(true);
        editorTabEvent.InjectDependencies(coordsToStringIndexMapper, coordsToExerciseTimeConverter, canvasScaleUtils, null);
        editorTabEvent.transform.SetParent(clipboardRoot);
        editorTabEvent.parentTabEvent = tabEvent;
        
        Vector3 position = new Vector3();
        position.x = coordsToExerciseTimeConverter.GetXPixelPositionFromTick(tabEvent.OnsetTick);
        position.y = editorTabEvent.GetCenterPositionBasedOnStrings();
        editorTabEvent.gameObject.transform.localPosition = position;

        float eventWidth = coordsToExerciseTimeConverter.GetPixelLengthFromTicks(tabEvent.Duration);
        float eventHeight = coordsToStringIndexMapper.GetStringCountPixelSpan(tabEvent.Frets.Notes.Count);
        editorTabEvent.NoteWidth = eventWidth;
        editorTabEvent.NoteHeight = eventHeight;

        EditorTabEvent.TabEventType eventType = tabEvent.Frets.Notes.Count > 1 && tabEvent.Frets.Harmony != null
            ? EditorTabEvent.TabEventType.CHORD : EditorTabEvent.TabEventType.SINGLE_NOTE;
        editorTabEvent.SetType(eventType);

        if (eventType == EditorTabEvent.TabEventType.CHORD)
        {
            editorTabEvent.ApplyChordColors(false);
        }
        else
        {
            editorTabEvent.ApplySingleNoteColors();
            // Clears Harmony on the event passed in. From CreateGhostPasteTabEvents that is the
            // copy, so the pasted source is unaffected.
            editorTabEvent.parentTabEvent.Frets.Harmony = null;
        }
        
        return editorTabEvent;
    }

    /// <summary>
    /// Takes a pooled measure line, places it at the onset tick and resets stripe, colours, tick
    /// range, range markers and part-marker state. A line reused from the pool therefore shows
    /// nothing left over from its last use.
    /// </summary>
    public TabMeasureLine CreateMeasureLine(int onsetTick, int durationTicks, CoordsToExerciseTimeConverter converter, TabMeasure parentTabMeasure, string nameSuffix = "", bool animate = false, bool unusedOption = false)
    {
        TabMeasureLine measureLine = editorObjectPool.GetMeasureLineFromPool();
        measureLine.InjectDependencies(converter, parentTabMeasure, RemoveBackgroundLine, UpdatePartMarkerToTimeline, musicScoreTab, topLayerRoot, canvasScaleUtils);

        // Do not let Unity append "(Clone)" to object names since we depend on the actual name.
        measureLine.name = "TabMeasureLine";

        // The suffix is the measure index for real measures, "_GHOST" for ghost previews and empty
        // for the end bar. RemoveGhostMeasure and AddLastMeasureObjects search on these names.
        measureLine.name += nameSuffix;

        measureLine.transform.SetParent(measureLineRoot.transform);

        if (animate)
        {
            measureLine.transform.localScale = Vector3.zero;
            // With animate set, the line grows from zero to full size over openTweenTime through
            // DOTween.
            measureLine.transform.DOScale(1, openTweenTime);
        }
        else
        {
            measureLine.transform.localScale = Vector3.one;
        }

        Vector3 position = new Vector3();
        position.x = converter.GetXPixelPositionFromTick(onsetTick);
        measureLine.transform.localPosition = position;

        // Set background stripe color.
        measureLine.BackgroundStripe.color = measureLine.UnEvenMeasureColor;
        // Set history cover stripe height.
        measureLine.BackgroundStripe.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 900);
        // Set measure line color.
        measureLine.GetComponent<Image>().color = measureLine.NormalMeasureLineColor;
        measureLine.OnsetTick = onsetTick;
        measureLine.DurationTicks = durationTicks;
        
        // Default to hidden marker
        measureLine.ExerciseRangeMarker1.gameObject.SetActive(false);
        measureLine.ExerciseRangeMarker2.gameObject.SetActive(false);

        // Newly drawn lines follow the current part-marker edit and fade settings, so they match
        // lines already on screen.
        measureLine.SetParkerMarkerEditMode(IsInPartMarkersEditMode);
        measureLine.SetPartMarkersFaded(IsPartMarkersFaded);

        return measureLine;
    }

    /// <summary>
    /// Previews one extra measure while the user pulls past the end. The ghost measure line sits at
    /// the ghost measure's end. With a 1920-tick measure and a 480-tick grid there are 1920 / 480 =
    /// 4 divisions, so grid lines go at +480, +960 and +1440.
    /// </summary>
    public void CreateGhostMeasureAtEnd(int ghostMeasureStartTick, int measureDurationTicks, int ticksPerGridDivision)
    {
        addMeasuresPopup.ShowReleaseToAddElements();
        // Runs before the ghost line is created, so the only line without a parent measure at this
        // point is the end bar, whose markers are moved.
        MoveEndRangeMarkersOneMeasureLater();
        CreateMeasureLine(ghostMeasureStartTick + measureDurationTicks, measureDurationTicks, coordsToExerciseTimeConverter, null, "_GHOST", true);
        int divisionAmountPerMeasure = measureDurationTicks / ticksPerGridDivision;
        for (int i = 1; i < divisionAmountPerMeasure; i++)
        {
            RenderGridLine(ghostMeasureStartTick + i * ticksPerGridDivision, null, coordsToExerciseTimeConverter, "_GHOST", i, true);
        }
    }

    /// <summary>
    /// Removes every measure and grid line whose name contains "GHOST", walking backwards so
    /// removals do not shift the indexes still to be visited.
    /// </summary>
    public void RemoveGhostMeasure(int ghostMeasureStartTick)
    {
        addMeasuresPopup.ShowPullToAddElements();
        ResetActiveEndRangeMarkers();
        for (int i = measureLineRoot.childCount-1; i >= 0; i--)
        {
            if (measureLineRoot.GetChild(i).name.Contains("GHOST"))
            {
                editorObjectPool.InsertMeasureLineToPool(measureLineRoot.GetChild(i).GetComponent<TabBackgroundLine>());
            }
        }
        for (int i = gridLineRoot.childCount-1; i >= 0; i--)
        {
            if (gridLineRoot.GetChild(i).name.Contains("GHOST"))
            {
                editorObjectPool.InsertGridLineToPool(gridLineRoot.GetChild(i).GetComponent<TabBackgroundLine>());
            }
        }
    }

    /// <summary>
    /// Bar edit items are instantiated, not pooled. Each covers its measure's full width at the
    /// current zoom and has a fixed height of 360.
    /// </summary>
    private BarEditItem CreateBarEditItem(Vector3 position, int onsetTick, int durationTicks, string nameSuffix = "", bool animate = false)
    {
        BarEditItem barEditItem = Instantiate(barEditItemPrefab);
        barEditItem.name = barEditItemPrefab.name;
        barEditItem.name += nameSuffix;

        barEditItem.transform.SetParent(barEditRoot.transform);

        if (animate)
        {
            barEditItem.transform.localScale = Vector3.zero;
            barEditItem.transform.DOScale(1, openTweenTime);
        }
        else
        {
            barEditItem.transform.localScale = Vector3.one;
        }

        barEditItem.transform.localPosition = position;
        barEditItem.OnsetTick = onsetTick;
        barEditItem.DurationTicks = durationTicks;

        float eventWidth = coordsToExerciseTimeConverter.GetPixelLengthFromTicks(durationTicks);

        // There is no point to control editor event height by number of strings, so we let the event expand beyond
        // the string area, to make sure there is no place to create new tab events without dragging the limit
        // up or down.

        Vector2 itemSize = new Vector2(eventWidth, 360);
        barEditItem.SetItemSize(itemSize);

        return barEditItem;
    }

    /// <summary>
    /// Slides the end bar's two range markers to the ghost measure's end, keeping the second marker
    /// SpacingBetweenRangeMarkers to the right of the first. Without a line lacking a parent
    /// measure there is nothing to move.
    /// </summary>
    private void MoveEndRangeMarkersOneMeasureLater()
    {
        // Find out the last tab measure
        // If not found there, then we have nothing to do.

        List<TabMeasureLine> activeTabMeasureLines = GetActiveMeasureLines();
        List<TabMeasureLine> lastTabMeasuresLines = activeTabMeasureLines.Where(measureLine => measureLine.ParentTabMeasure == null).ToList();

        if (lastTabMeasuresLines.Count == 0)
        {
            return;
        }

        TabMeasureLine lastTabMeasureLine = lastTabMeasuresLines.First();
        float newRangeMarker1X = coordsToExerciseTimeConverter.GetGhostMeasureEndXPositionInCoords();

        Vector2 markerPos = lastTabMeasureLine.ExerciseRangeMarker1.GetComponent<RectTransform>().anchoredPosition;
        markerPos.x = newRangeMarker1X;
        lastTabMeasureLine.ExerciseRangeMarker1.GetComponent<RectTransform>().DOAnchorPos(markerPos, openTweenTime);

        markerPos = lastTabMeasureLine.ExerciseRangeMarker2.GetComponent<RectTransform>().anchoredPosition;
        markerPos.x = newRangeMarker1X + SpacingBetweenRangeMarkers;
        lastTabMeasureLine.ExerciseRangeMarker2.GetComponent<RectTransform>().DOAnchorPos(markerPos, openTweenTime);
    }

    /// <summary>
    /// Tweens the markers of every line with a visible first marker back: the first to x = 0, the
    /// second to the length of a sixteenth note. At 480 ticks per quarter that is the pixel length
    /// of 120 ticks.
    /// </summary>
    private void ResetActiveEndRangeMarkers()
    {
        // Find out all tab measure lines for which the range markers are active and deactivate them.
        List<TabMeasureLine> tabMeasureLinesForWhichRangeMarkersAreActive = GetActiveMeasureLines().Where(measureLine => measureLine.ExerciseRangeMarker1.isActiveAndEnabled).ToList();

        foreach (TabMeasureLine tabMeasureLine in tabMeasureLinesForWhichRangeMarkersAreActive)
        {
            Vector2 markerPos = tabMeasureLine.ExerciseRangeMarker1.GetComponent<RectTransform>().anchoredPosition;
            markerPos.x = 0;
            tabMeasureLine.ExerciseRangeMarker1.GetComponent<RectTransform>().DOAnchorPos(markerPos, openTweenTime);

            float range2PosX = coordsToExerciseTimeConverter.GetPixelLengthFromTicks(TabEditorCanvas.Instance.GetTicksPerQuarter() / 4f);
            markerPos = tabMeasureLine.ExerciseRangeMarker2.GetComponent<RectTransform>().anchoredPosition;
            markerPos.x = range2PosX;
            tabMeasureLine.ExerciseRangeMarker2.GetComponent<RectTransform>().DOAnchorPos(markerPos, openTweenTime);
        }
    }

    /// <summary>
    /// Adds grid lines for every measure in the render window using the given division, without
    /// first returning the existing grid lines to the pool.
    /// </summary>
    public void ReRenderVisibleGridLines(int ticksPerGridDivision)
    {
        RenderGridLines(GetMeasuresWhichShouldBeRendered(musicScoreTab), musicScoreTab.TicksPerQuarter, ticksPerGridDivision);
    }

    /// <summary>
    /// Renders every given event unconditionally and returns the new blocks in the same order.
    /// Events already rendered get a second block.
    /// </summary>
    public List<EditorTabEvent> RenderEditorTabEvents(List<TabEvent> tabEvents)
    {
        List<EditorTabEvent> createdEvents = new List<EditorTabEvent>();
        foreach (TabEvent tabEvent in tabEvents)
        {
            EditorTabEvent ete = RenderEditorTabEvent(tabEvent);
            createdEvents.Add(ete);
        }

        return createdEvents;
    }

    /// <summary>
    /// Creates the popup 50 pixels right of the last measure's end. Its sibling index is taken from
    /// the grid line root, so it must be created after that root is in place.
    /// </summary>
    public void CreateAddMeasuresPopup()
    {
        addMeasuresPopup = GameObject.Instantiate(addMeasuresPopupPrefab);
        addMeasuresPopup.gameObject.name = addMeasuresPopupPrefab.name;
        addMeasuresPopup.gameObject.transform.SetParent(notationObjectRoot.transform);
        addMeasuresPopup.gameObject.transform.localScale = Vector3.one;
        float measureEndX = coordsToExerciseTimeConverter.GetNotationObjectRootEndXPositionInCoords();
        addMeasuresPopup.gameObject.transform.localPosition = new Vector3(measureEndX + 50, 0, 0);

        // Show the popup under measure line but above grid line (this is after grid line has been created).
        addMeasuresPopup.transform.SetSiblingIndex(gridLineRoot.GetSiblingIndex() + 1);
    }

    /// <summary>
    /// Does nothing if popupParent already holds a popup. The event must currently be rendered,
    /// because First throws when no active block matches. The popup grows from zero with a bounce
    /// and rises by three string spans, 60 pixels for a span of 20.
    /// </summary>
    public void OpenFretSelectionPopup(TabEvent tabEvent, RectTransform popupParent)
    {
        if (EditorUiUtils.IsPopupAlreadyOpen(popupParent))
        {
            return;
        }

        // Create pop-up with fret selection grid that fits this string.
        FretSelectionPopup fretSelectionPopup = Instantiate(fretSelectionPopupPrefab);
        fretSelectionPopup.gameObject.name = fretSelectionPopupPrefab.name;

        EditorTabEvent editorTabEvent = GetActiveEditorTabEvents().First(editorEvent => editorEvent.parentTabEvent.Equals(tabEvent));

        // Select correct parent for pop-up.
        fretSelectionPopup.gameObject.transform.SetParent(popupParent);

        // Move popup to be as the last object in hierarchy so that it is always rendered on top of other notes.
        editorTabEvent.transform.SetAsLastSibling();

        fretSelectionPopup.gameObject.transform.localScale = Vector3.zero;

        // Position popup below or above the event.
        RectTransform fretSelectionRect = fretSelectionPopup.GetComponent<RectTransform>();
        EditorUiUtils.PositionPopup(fretSelectionRect, editorTabEvent.GetComponent<RectTransform>(), GetComponentInParent<Canvas>(), Vector2.zero);

        // The two-way link lets IsTabEditable see the open popup and lets the popup write its fret
        // choice back to the block.
        editorTabEvent.SetAttachedPropertySelectionPopup(fretSelectionPopup);
        fretSelectionPopup.SetParentEditorTabEvent(editorTabEvent);

        fretSelectionPopup.InitializeFretButtons(editorTabEvent);

        fretSelectionPopup.gameObject.transform.DOScale(1, openTweenTime).SetEase(Ease.InBounce);
        fretSelectionRect.DOLocalMoveY(fretSelectionRect.localPosition.y + 3 * coordsToStringIndexMapper.GetPixelDiffPerStringFromScrollBarSlider(), openTweenTime);
    }

    /// <summary>
    /// Does nothing if popupParent already has a popup. The chord popup appears at full size
    /// without a tween and is set up for the current instrument.
    /// </summary>
    public void OpenChordSelectionPopup(TabEvent tabEvent, RectTransform popupParent)
    {
        if (EditorUiUtils.IsPopupAlreadyOpen(popupParent))
        {
            return;
        }

        ChordSelectionPopup chordSelectionPopup = Instantiate(chordSelectionPopupPrefab);
        chordSelectionPopup.gameObject.name = chordSelectionPopupPrefab.name;
        chordSelectionPopup.SetInstrument(ProfileManager.CurrentInstrument);
        EditorTabEvent editorTabEvent = GetActiveEditorTabEvents().FirstOrDefault(editorEvent => editorEvent.parentTabEvent.Equals(tabEvent));

        // Select correct parent for pop-up.
        chordSelectionPopup.gameObject.transform.SetParent(popupParent);

        // Move popup to be as the last object in hierarchy so that it is always rendered on top of other notes.
        editorTabEvent.transform.SetAsLastSibling();

        chordSelectionPopup.gameObject.transform.localScale = Vector3.one;

        // Position popup below or above the event.
        EditorUiUtils.PositionPopup(chordSelectionPopup.GetComponent<RectTransform>(), editorTabEvent.GetComponent<RectTransform>(), GetComponentInParent<Canvas>(), Vector2.zero);

        editorTabEvent.SetAttachedPropertySelectionPopup(chordSelectionPopup);
        chordSelectionPopup.SetParentEditorTabEvent(editorTabEvent);
        // A block whose chord type is none opens with no chord preselected.
        if (editorTabEvent.ChordType != MusicXMLUtils.Structure.KindValue.none)
        {
            // Set the editor note specific base and chord type, because the popup is reused for different events.
            chordSelectionPopup.SetPreSelectedChord(editorTabEvent);
        }
    }

    /// <summary>
    /// The popup sits horizontally at the tick's x and vertically at a fixed 280, relative to this
    /// object's RectTransform. The component is returned so the caller can show it once a paste is
    /// confirmed.
    /// </summary>
    public PasteSelectionPopup OpenPasteSelectionPopup(int tick, RectTransform popupParent)
    {
        GameObject ghostSelectionPopup = Instantiate(pasteSelectionPopupPrefab);
        ghostSelectionPopup.GetComponent<PasteSelectionPopup>().InjectDependencies(coordsToExerciseTimeConverter);
        ghostSelectionPopup.name = pasteSelectionPopupPrefab.name;

        // Select correct parent for pop-up.
        ghostSelectionPopup.transform.SetParent(popupParent);
        ghostSelectionPopup.transform.localScale = Vector3.one;

        // Position popup horizontally based on measure position, vertically on middle of the screen.
        float positionX = coordsToExerciseTimeConverter.GetXPixelPositionFromTick(tick);
        float positionY = 280;  // Observed this happens to be near the bottom part of the visible screen
        Vector2 position = new Vector2(positionX, positionY);

        RectTransform ghostSelectionRect = ghostSelectionPopup.GetComponent<RectTransform>();
        EditorUiUtils.PositionPopup(ghostSelectionRect, GetComponent<RectTransform>(), GetComponentInParent<Canvas>(), position);

        // Get reference to show once confirmed
        return ghostSelectionPopup.GetComponent<PasteSelectionPopup>();
    }

    /// <summary>
    /// Placed like the paste popup. The callback is stored on the popup to run when the group
    /// choice is confirmed.
    /// </summary>
    public GroupSelectionPopup OpenGroupSelectionPopup(int tick, RectTransform popupParent, Action groupSelectionCallback)
    {
        GroupSelectionPopup groupSelectionPopup = Instantiate(groupSelectionPopupPrefab);
        groupSelectionPopup.name = groupSelectionPopupPrefab.name;
        groupSelectionPopup.transform.SetParent(popupParent);
        groupSelectionPopup.transform.localScale = Vector3.one;

        // Position popup horizontally based on measure position, vertically on middle of the screen.
        float positionX = coordsToExerciseTimeConverter.GetXPixelPositionFromTick(tick);
        float positionY = 280;  // Observed this happens to be near the bottom part of the visible screen
        Vector2 position = new Vector2(positionX, positionY);

        RectTransform ghostSelectionRect = groupSelectionPopup.GetComponent<RectTransform>();
        EditorUiUtils.PositionPopup(ghostSelectionRect, GetComponent<RectTransform>(), GetComponentInParent<Canvas>(), position);

        // Get reference to show once confirmed
        groupSelectionPopup.InjectDependencies(groupSelectionCallback);
        return groupSelectionPopup.GetComponent<GroupSelectionPopup>();
    }

    /// <summary>
    /// Closes popups on active blocks only.
    /// </summary>
    public void ClosePopups()
    {
        foreach (EditorTabEvent editorTabEvent in GetActiveEditorTabEvents())
        {
            editorTabEvent.ClosePropertySelectionPopupIfOpen();
        }
    }

    /// <summary>
    /// Each render pass raises a finished event that ends up here. The counter is lowered but never
    /// goes below zero. When it reaches zero and someone listens for RenderingFinished, the delayed
    /// completion coroutine is started.
    /// </summary>
    public void OnRenderProcessFinished(object sender, EventArgs args)
    {
        if (renderProcessCounter < 1)
        {
            return;
        }
        renderProcessCounter--;

        if (renderProcessCounter == 0 && RenderingFinished != null && gameObject != null)
        {
            StopCoroutine(CompleteRenderProcessCoroutine());
            StartCoroutine(CompleteRenderProcessCoroutine());
        }
    }
    
    /// <summary>
    /// Checks the counter again after the delay, so a pass started during the wait delays
    /// RenderingFinished until that pass also reports back.
    /// </summary>
    private IEnumerator CompleteRenderProcessCoroutine()
    {
        yield return new WaitForSeconds(RenderProcessEventDelay);

        if (renderProcessCounter == 0 && RenderingFinished != null && gameObject != null)
        {
            RenderingFinished(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Notes are handled before measure and grid lines. Both use the same padded window around the
    /// view.
    /// </summary>
    private void PruneAndRenderVisibleTabContent()
    {
        PruneAndRenderEditorTabEvents();
        PruneAndRenderMeasureAndGridLines();
    }

    /// <summary>
    /// Pruning runs before the rendered set is collected, so the set holds only blocks still inside
    /// the window and exactly the missing events are rendered.
    /// </summary>
    private void PruneAndRenderEditorTabEvents()
    {
        List<TabEvent> visibleEvents = GetTabEventsWhichShouldBeRendered(musicScoreTab);
        PruneOutNonVisibleEditorTabEvents(visibleEvents);
        List<TabEvent> renderedEvents = GetRenderedTabEvents();
        RenderNonRenderedEditorTabEvents(renderedEvents, visibleEvents);
    }

    /// <summary>
    /// Returns active blocks whose model event is outside the window to the pool. The check relies
    /// on the window list holding the same TabEvent instances as the blocks.
    /// </summary>
    private void PruneOutNonVisibleEditorTabEvents(List<TabEvent> visibleTabEvents)
    {
        for (int i = 0; i < tabEventRoot.childCount; i++)
        {
            if (tabEventRoot.GetChild(i).gameObject.activeInHierarchy)
            {
                EditorTabEvent editorEvent = tabEventRoot.GetChild(i).GetComponent<EditorTabEvent>();

                if (!visibleTabEvents.Contains(editorEvent.parentTabEvent))
                {
                    editorObjectPool.InsertEditorTabEventToPool(editorEvent);
                }
            }
        }
    }

    /// <summary>
    /// Lines without a parent measure, meaning the end bar and ghost lines, are never pruned here,
    /// so they stay on screen while scrolling.
    /// </summary>
    private void PruneOutNonVisibleMeasureLines(List<TabMeasure> visibleMeasures)
    {
        for (int i = 0; i < measureLineRoot.childCount; i++)
        {
            if (measureLineRoot.GetChild(i).gameObject.activeInHierarchy)
            {
                TabBackgroundLine measureLine = measureLineRoot.GetChild(i).GetComponent<TabBackgroundLine>();

                if (!visibleMeasures.Contains(measureLine.ParentTabMeasure) && measureLine.ParentTabMeasure != null)
                {
                    editorObjectPool.InsertMeasureLineToPool(measureLine);
                }
            }
        }
    }

    /// <summary>
    /// Grid lines are matched to measures by their parent. Ghost grid lines have no parent, never
    /// match, and are pooled by the next scroll.
    /// </summary>
    private void PruneOutNonVisibleGridLines(List<TabMeasure> visibleMeasures)
    {
        for (int i = 0; i < gridLineRoot.childCount; i++)
        {
            if (gridLineRoot.GetChild(i).gameObject.activeInHierarchy)
            {
                TabBackgroundLine gridLine = gridLineRoot.GetChild(i).GetComponent<TabBackgroundLine>();

                if (!visibleMeasures.Contains(gridLine.ParentTabMeasure))
                {
                    editorObjectPool.InsertGridLineToPool(gridLine);
                }
            }
        }
    }

    private void RenderNonRenderedEditorTabEvents(List<TabEvent> renderedTabEvents, List<TabEvent> visibleTabEvents)
    {
        for (int i = 0; i < visibleTabEvents.Count; i++)
        {
            TabEvent visibleTabEvent = visibleTabEvents[i];
            if (!renderedTabEvents.Contains(visibleTabEvent))
            {
                RenderEditorTabEvent(visibleTabEvent);
            }
        }
    }

    /// <summary>
    /// Draws the measure line and its grid lines for each window measure not yet shown. The counter
    /// is raised before drawing and the finished event is raised after, so RenderingFinished waits
    /// for this pass.
    /// </summary>
    private void RenderNonRenderedTabMeasures(List<TabMeasure> renderedMeasures, List<TabMeasure> visibleMeasures)
    {
        // Ensure all rendering is completed before firing event.
        if (MeasureLineRenderingFinished != null) { renderProcessCounter++; }

        for (int i = 0; i < visibleMeasures.Count; i++)
        {
            TabMeasure visibleMeasure = visibleMeasures[i];
            if (!renderedMeasures.Contains(visibleMeasure))
            {
                RenderMeasureLine(visibleMeasure);
                // Grid lines are drawn only for newly rendered measures, so measures already shown
                // do not get them twice.
                RenderGridLinesForMeasure(visibleMeasure, musicScoreTab.TicksPerQuarter, TabEditorCanvas.Instance.TicksPerGridDivision);
            }
        }

        if (MeasureLineRenderingFinished != null)
        {
            MeasureLineRenderingFinished(this, EventArgs.Empty);
        }
    }
    
    /// <summary>
    /// Window measures are computed once and used both for pruning and for choosing what to draw.
    /// </summary>
    private void PruneAndRenderMeasureAndGridLines()
    {
        List<TabMeasure> visibleMeasures = GetMeasuresWhichShouldBeRendered(musicScoreTab);
        PruneOutNonVisibleMeasureLines(visibleMeasures);
        PruneOutNonVisibleGridLines(visibleMeasures);
        List<TabMeasure> renderedMeasures = GetRenderedTabMeasures();
        RenderNonRenderedTabMeasures(renderedMeasures, visibleMeasures);
    }

    private void RenderGridLines(List<TabMeasure> tabMeasures, int ticksPerQuarter, int ticksPerGridDivision)
    {
        for (int i = 0; i < tabMeasures.Count; i++)
        {
            RenderGridLinesForMeasure(tabMeasures[i], ticksPerQuarter, ticksPerGridDivision);
        }
    }
    
    /// <summary>
    /// One grid line for each division inside the measure, skipping the one at the measure start. A
    /// 4/4 measure at 480 ticks per quarter lasts 1920 ticks, so a 480-tick grid gives 4 divisions
    /// and lines at +480, +960 and +1440. Integer division drops any remainder: 1440 / 960 gives 1,
    /// so no lines are drawn.
    /// </summary>
    private void RenderGridLinesForMeasure(TabMeasure tabMeasure, int ticksPerQuarter, int ticksPerGridDivision)
    {
        int measureIndex = GetMeasureIndexInTab(tabMeasure);
        int divisionAmountPerMeasure = tabMeasure.Time.GetMeasureDurationInTicks(ticksPerQuarter) / ticksPerGridDivision;

        // First grid line (index 0) is measure line, so start from 1.
        for (int i = 1; i < divisionAmountPerMeasure; i++)
        {
            RenderGridLine(tabMeasure.MeasureStartTick + i * ticksPerGridDivision, tabMeasure, coordsToExerciseTimeConverter,
                measureIndex.ToString(), i);
        }
    }

    /// <summary>
    /// Grid lines are named "TabGridLine" plus suffix and index, for example "TabGridLine3,2" for
    /// the second line of measure 3, or "TabGridLine_GHOST,1" for a ghost one.
    /// </summary>
    private void RenderGridLine(int onsetTick, TabMeasure parentTabMeasure, CoordsToExerciseTimeConverter converter, string nameSuffix = "", int gridIndex = 0, bool animate = false)
    {
        TabBackgroundLine gridLine = editorObjectPool.GetGridLineFromPool();
        gridLine.InjectDependencies(parentTabMeasure);

        // Do not let Unity append "(Clone)" to object names since we depend on the actual name.
        gridLine.name = "TabGridLine";
        gridLine.name += nameSuffix + "," + gridIndex;

        gridLine.transform.SetParent(gridLineRoot.transform);

        if (animate)
        {
            gridLine.transform.localScale = Vector3.zero;
            gridLine.transform.DOScale(1, openTweenTime);
        }
        else
        {
            gridLine.transform.localScale = Vector3.one;
        }

        Vector3 position = new Vector3();
        position.x = converter.GetXPixelPositionFromTick(onsetTick);
        gridLine.transform.localPosition = position;

        // Update line's onset tick for PartMarkerEditFollow
        gridLine.GetComponent<TabBackgroundLine>().OnsetTick = onsetTick;
    }

    /// <summary>
    /// Carries the time signature forward: a measure with no Time uses the last one seen, starting
    /// from the canvas default. RenderMeasureLine, by contrast, reads tabMeasure.Time directly.
    /// </summary>
    private void CreateBarEditItemsForAllMeasures(List<TabMeasure> tabMeasures)
    {
        BarEditController barEditController = barEditRoot.GetComponent<BarEditController>();

        TimeSignature currentTimeSignature = TabEditorCanvas.Instance.TimeSignature;
        for (int i = 0; i < tabMeasures.Count; i++)
        {
            TabMeasure tabMeasure = tabMeasures[i];
            int measureIndex = GetMeasureIndexInTab(tabMeasure);

            if (tabMeasure.Time != null)
            {
                currentTimeSignature = tabMeasure.Time;
            }

            int measureDuration = currentTimeSignature.GetMeasureDurationInTicks(musicScoreTab.TicksPerQuarter);

            Vector3 position = new Vector3(coordsToExerciseTimeConverter.GetXPixelPositionFromTick(tabMeasure.MeasureStartTick), 0);
            BarEditItem barEditItem = CreateBarEditItem(position, tabMeasure.MeasureStartTick, measureDuration,
                measureIndex.ToString());
            barEditController.AddItem(barEditItem);
        }
    }

    /// <summary>
    /// Draws one measure line sized to the measure's full duration. The end bar is also placed when
    /// this is the tab's last measure.
    /// </summary>
    private void RenderMeasureLine(TabMeasure tabMeasure)
    {
        int measureIndex = GetMeasureIndexInTab(tabMeasure);
        
        TimeSignature currentTimeSignature = tabMeasure.Time;
        int measureDuration = currentTimeSignature.GetMeasureDurationInTicks(musicScoreTab.TicksPerQuarter);
        
        TabMeasureLine tabMeasureLine = CreateMeasureLine(tabMeasure.MeasureStartTick, measureDuration, coordsToExerciseTimeConverter, tabMeasure, measureIndex.ToString());
        // Indexes count from zero, so index 1, the second measure, is even and index 0 is not.
        tabMeasureLine.IsEvenMeasure = (measureIndex + 1) % 2 == 0;
        tabMeasureLine.SetMeasureWidth(coordsToExerciseTimeConverter.GetPixelLengthFromTicks(measureDuration));

        // Multi-measure rests could have consecutive measures defined with RehearsalMark.
        if (!string.IsNullOrEmpty(tabMeasure.RehearsalMark))
        {
            tabMeasureLine.PartMarkerText = tabMeasure.RehearsalMark;
        }

        if (IsLastMeasureOfTab(tabMeasure))
        {
            AddLastMeasureObjects(tabMeasure);
        }
    }

    /// <summary>
    /// Makes every string line and its image as wide as the notation root, for use after zoom or
    /// measure changes.
    /// </summary>
    private void ResizeStringLines()
    {
        float newWidth = coordsToExerciseTimeConverter.GetNotationObjectRootEndXPositionInCoords();
        Transform stringLineRootTransform = notationObjectRoot.transform.Find("StringLineRoot");
        foreach (Transform stringLine in stringLineRootTransform)
        {
            RectTransform rt = stringLine.GetComponent<RectTransform>();
            Vector2 sizeDelta = rt.sizeDelta;
            sizeDelta.x = newWidth;
            rt.sizeDelta = sizeDelta;

            sizeDelta = stringLine.GetComponent<TabStringLine>().stringImage.GetComponent<RectTransform>().sizeDelta;
            sizeDelta.x = newWidth;
            stringLine.GetComponent<TabStringLine>().stringImage.GetComponent<RectTransform>().sizeDelta = sizeDelta;
        }
    }

    /// <summary>
    /// Re-places and re-sizes every bar edit item at the current zoom and raises
    /// BarEditRenderingFinished, so RenderingFinished also waits for this pass.
    /// </summary>
    private void ReDrawBarEditItems()
    {
        if (BarEditRenderingFinished != null) { renderProcessCounter++; }

        for (int i = 0; i < barEditRoot.childCount; i++)
        {
            BarEditItem barEditItem = barEditRoot.GetChild(i).GetComponent<BarEditItem>();
            barEditItem.transform.PositionForNewZoom(coordsToExerciseTimeConverter.GetXPixelPositionFromTick(barEditItem.OnsetTick));
            barEditItem.transform.localScale = Vector3.one;

            float eventWidth = coordsToExerciseTimeConverter.GetPixelLengthFromTicks(barEditItem.DurationTicks);

            // There is no point to control editor event height by number of strings, so we let the event expand beyond
            // the string area, to make sure there is no place to create new tab events without dragging the limit
            // up or down.

            Vector2 itemSize = new Vector2(eventWidth, 360);
            barEditItem.SetItemSize(itemSize);
        }

        // Rendering is done after scale transforms (it is done deferred during frame).
        if (BarEditRenderingFinished != null)
        {
            BarEditRenderingFinished(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Places the end bar after the last measure, carrying the exercise range markers. Any existing
    /// non-ghost end bar is pooled first, so re-rendering the last measure never leaves two end
    /// bars.
    /// </summary>
    private void AddLastMeasureObjects(TabMeasure tabMeasure)
    {
        int measureEndTick = tabMeasure.GetMeasureEndTick(musicScoreTab.TicksPerQuarter);
        int measureDuration = tabMeasure.GetMeasureDurationInTicks(musicScoreTab.TicksPerQuarter);
        // Return any end bar still shown to the pool so only one exists.
        foreach (TabMeasureLine existingLine in GetActiveMeasureLines().Where(line => line.ParentTabMeasure == null && !line.name.Contains("GHOST")))
        {
            editorObjectPool.InsertMeasureLineToPool(existingLine);
        }
        TabMeasureLine additionalTabMeasureLine = CreateMeasureLine(measureEndTick, measureDuration, coordsToExerciseTimeConverter, null, string.Empty);
        Color measureColor = additionalTabMeasureLine.AddMeasureColor;
        // The 0.3 alpha applies only to the line image. The background stripe keeps the
        // full-opacity add-measure colour.
        measureColor.a = 0.3f;

        // This is the end bar and instrument range markers go there.
        additionalTabMeasureLine.BackgroundStripe.color = additionalTabMeasureLine.AddMeasureColor;
        additionalTabMeasureLine.BackgroundStripe.GetComponent<RectTransform>().sizeDelta = new Vector2(2000, 1000);
        additionalTabMeasureLine.GetComponent<Image>().color = measureColor;
        additionalTabMeasureLine.ExerciseRangeMarker1.gameObject.SetActive(true);
        additionalTabMeasureLine.ExerciseRangeMarker2.gameObject.SetActive(true);

        // The first marker sits on the end bar and the second SpacingBetweenRangeMarkers (20)
        // pixels to its right. Both are stretched to the strings' height.
        SetRangeMarkerTransform(additionalTabMeasureLine.ExerciseRangeMarker1.gameObject, 0);
        SetRangeMarkerTransform(additionalTabMeasureLine.ExerciseRangeMarker2.gameObject, SpacingBetweenRangeMarkers);

        additionalTabMeasureLine.ExerciseRangeMarker2.color = new Color(0.502f, 0.788f, 0f, 1);
    }

    /// <summary>
    /// The window extends a quarter of the screen width in ticks on each side of the edge ticks. A
    /// measure is included when its start or its end falls inside the window. With a window of 1000
    /// to 3000, a measure from 2500 to 4420 is included through its start.
    /// </summary>
    private List<TabMeasure> GetMeasuresWhichShouldBeRendered(MusicScoreTab tab)
    {
        tabMeasuresWhichShouldBeRendered.Clear();
        int screenLeftEdgeTick = GetScreenLeftEdgeNotationObjectRootRelativeTick();
        int screenRightEdgeTick = GetScreenRightEdgeNotationObjectRootRelativeTick();
        int renderPaddingTicks = coordsToExerciseTimeConverter.GetTicksFromPixelLength(tabCameraPositioner.GetActualResolutionWidth()/4);  // Forces context for example spanners as they get hidden (still displayed until scrolled a bit away).
        int renderStartTick = screenLeftEdgeTick - renderPaddingTicks;
        int renderEndTick = screenRightEdgeTick + renderPaddingTicks;

        for (int i = 0; i < tab.TabMeasures.Count; i++)
        {
            TabMeasure tabMeasure = tab.TabMeasures[i];

            if ((tabMeasure.MeasureStartTick <= renderEndTick && tabMeasure.MeasureStartTick >= renderStartTick) || (tabMeasure.GetMeasureEndTick(tab.TicksPerQuarter) <= renderEndTick && tabMeasure.GetMeasureEndTick(tab.TicksPerQuarter) >= renderStartTick))
            {
                tabMeasuresWhichShouldBeRendered.Add(tabMeasure);
            }
        }

        return tabMeasuresWhichShouldBeRendered;
    }

    /// <summary>
    /// Applies the standard horizontal margin, then sets the width to the end x of the last
    /// measure.
    /// </summary>
    private void AdjustNotationObjectControllerWidth()
    {
        EditorUiUtils.ApplyHorizontalMargin(transform, EditorUiUtils.NotationObjectCtrlMarginWidth);
        rectTransform.SetWidth(coordsToExerciseTimeConverter.GetNotationObjectRootEndXPositionInCoords());
    }

    /// <summary>
    /// Tests overlap of the two world-space bounding boxes on both axes. Boxes that only touch at
    /// an edge still count as intersecting, because the checks use strict comparisons.
    /// </summary>
    private bool AreRectsIntersecting(RectTransform marqueeRect, RectTransform tabEventRect)
    {
        Vector3[] ovrKavaWorldPoints = new Vector3[4];
        marqueeRect.GetWorldCorners(ovrKavaWorldPoints);
        Vector3[] tabEventWorldPoints = new Vector3[4];
        tabEventRect.GetWorldCorners(tabEventWorldPoints);

        if (ovrKavaWorldPoints.Max(point => point.x) < tabEventWorldPoints.Min(point => point.x))
        {
            return false;
        }

        if (ovrKavaWorldPoints.Min(point => point.x) > tabEventWorldPoints.Max(point => point.x))
        {
            return false;
        }

        if (ovrKavaWorldPoints.Max(point => point.y) < tabEventWorldPoints.Min(point => point.y))
        {
            return false;
        }

        if (ovrKavaWorldPoints.Min(point => point.y) > tabEventWorldPoints.Max(point => point.y))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Root end x minus the screen's left edge, in the converter's coordinates.
    /// </summary>
    private float GetCurrentScrollingViewStartXOnTabEventRoot()
    {
        // TabEventRoot leftmost point on screen.
        float tabEventRootX = coordsToExerciseTimeConverter.GetNotationObjectRootEndXPositionInCoords();
        float screenValueLeft = tabCameraPositioner.GetScreenLeftEdgePositionXFromScrollPositionX();
        float screenStartX = tabEventRootX - screenValueLeft;
        return screenStartX;
    }

    /// <summary>
    /// Adds one screen width to the start value.
    /// </summary>
    private float GetCurrentScrollingViewEndXOnTabEventRoot()
    {
        float viewStartX = GetCurrentScrollingViewStartXOnTabEventRoot();
        return viewStartX + tabCameraPositioner.GetActualResolutionWidth();
    }

    /// <summary>
    /// Sets the marker's height to the string span plus one pixel per string: 100 + 6 = 106 for six
    /// strings 20 apart. The y offset is added to the current position rather than replacing it.
    /// </summary>
    private void SetRangeMarkerTransform(GameObject rangeMarker, float positionX)
    {
        RectTransform rt = rangeMarker.GetComponent<RectTransform>();
        float verticalSpan = GetVerticalStringSpan();
        rt.sizeDelta = new Vector2(rt.rect.width, verticalSpan + stringLines.Count);

        float verticalCompensation = 0;
        // Four strings give 0.5 × 2 = +1. Eight strings give 6 - 8 = -2, and subtracting 0.5 × -2
        // also gives +1, so any count other than six moves the marker up by 0.5 per string of
        // difference.
        if (stringLines.Count < 6)
        {
            verticalCompensation += VerticalMeasureCompensationPerString * (6 - stringLines.Count);
        }
        else if (stringLines.Count > 6)
        {
            verticalCompensation -= VerticalMeasureCompensationPerString * (6 - stringLines.Count);
        }

        Vector2 rtAnchoredPosition = rt.anchoredPosition;
        rtAnchoredPosition.x = positionX;
        rtAnchoredPosition.y += verticalCompensation;
        rt.anchoredPosition = rtAnchoredPosition;
    }

    /// <summary>
    /// Every scroll step reruns pruning and rendering against the new view.
    /// </summary>
    private void HandleScrollChanged()
    {
        PruneAndRenderVisibleTabContent();
    }

    /// <summary>
    /// Uses the same padded window and start-or-end rule as for measures. An event is included when
    /// its onset or end tick lies inside the window.
    /// </summary>
    private List<TabEvent> GetTabEventsWhichShouldBeRendered(MusicScoreTab tab)
    {
        tabEventsWhichShouldBeRendered.Clear();
        int screenLeftEdgeTick = GetScreenLeftEdgeNotationObjectRootRelativeTick();
        int screenRightEdgeTick = GetScreenRightEdgeNotationObjectRootRelativeTick();
        int renderPaddingTicks = coordsToExerciseTimeConverter.GetTicksFromPixelLength(tabCameraPositioner.GetActualResolutionWidth()/4);  // Forces context for example spanners as they get hidden (still displayed until scrolled a bit away).
        int renderStartTick = screenLeftEdgeTick - renderPaddingTicks;
        int renderEndTick = screenRightEdgeTick + renderPaddingTicks;

        for (int i = 0; i < musicScoreTab.TabEvents.Count; i++)
        {
            TabEvent tabEvent = tab.TabEvents[i];
            if ((tabEvent.OnsetTick <= renderEndTick && tabEvent.OnsetTick >= renderStartTick) || (tabEvent.EndTick <= renderEndTick && tabEvent.EndTick >= renderStartTick))
            {
                tabEventsWhichShouldBeRendered.Add(tabEvent);
            }
        }

        return tabEventsWhichShouldBeRendered;
    }

    /// <summary>
    /// Returns the tick at the screen's left edge plus half a screen width.
    /// </summary>
    private int GetScreenLeftEdgeNotationObjectRootRelativeTick()
    {
        // In Unity coords.
        float screenLeftEdgeFromCoordCenter = tabCameraPositioner.GetScreenLeftEdgePositionXFromScrollPositionX();
        float screenCoordCenter = screenLeftEdgeFromCoordCenter + tabCameraPositioner.GetActualResolutionWidth()/2;
        int screenCoordCenterInTicks = coordsToExerciseTimeConverter.GetTicksFromPixelLength(screenCoordCenter);
        return screenCoordCenterInTicks;
    }

    /// <summary>
    /// Returns the tick at the screen's right edge plus half a screen width, computed the same way
    /// as the left value.
    /// </summary>
    private int GetScreenRightEdgeNotationObjectRootRelativeTick()
    {
        // In Unity coords.
        float screenLeftEdgeFromCoordCenter = tabCameraPositioner.GetScreenRightEdgePositionXFromScrollPositionX();
        float screenCoordCenter = screenLeftEdgeFromCoordCenter + tabCameraPositioner.GetActualResolutionWidth()/2;
        int screenCoordCenterInTicks = coordsToExerciseTimeConverter.GetTicksFromPixelLength(screenCoordCenter);
        return screenCoordCenterInTicks;
    }

    /// <summary>
    /// Compares by reference and returns -1 for a measure not in the current tab.
    /// </summary>
    private int GetMeasureIndexInTab(TabMeasure tabMeasure)
    {
        return musicScoreTab.TabMeasures.FindIndex(measure => measure == tabMeasure);
    }

    private bool IsFirstMeasureOfTab(TabMeasure tabMeasure)
    {
        return musicScoreTab.TabMeasures.First() == tabMeasure;
    }

    private bool IsLastMeasureOfTab(TabMeasure tabMeasure)
    {
        return musicScoreTab.TabMeasures.Last() == tabMeasure;
    }

    /// <summary>
    /// Any part-marker move rebuilds all drawn content.
    /// </summary>
    private void HandlePartMarkerMoved(PartMarker sender, EventArgs args)
    {
        ReDraw();
    }

    /// <summary>
    /// During a swap, the dragged measure's marker moves to the target line and every other line's
    /// marker returns to its original place. A null measure ends the swap, and every line except
    /// the target puts its marker back.
    /// </summary>
    private void HandleIsReplacingPartMarker(TabMeasure currentMovedMeasure, TabMeasureLine targetMeasureLine, EventArgs args)
    {
        // currentMovedMeasure could be null when ending the swap. Need to move all the part markers that were moved back to their original place.
        if (currentMovedMeasure != null)
        {
            for (int i = 0; i < measureLineRoot.childCount; i++)
            {
                TabMeasureLine tabMeasurelineChild = measureLineRoot.GetChild(i).GetComponent<TabMeasureLine>();
                if (tabMeasurelineChild != null)
                {
                    if (tabMeasurelineChild.ParentTabMeasure == currentMovedMeasure)
                    {
                        tabMeasurelineChild.MovePartMarkerToOtherMeasureLinePos(targetMeasureLine);
                    }
                    else if (tabMeasurelineChild != targetMeasureLine)
                    {
                        tabMeasurelineChild.MovePartMarkerBackToOriginalPos(false);
                    }
                }
            }
        }
        else
        {
            for (int i = 0; i < measureLineRoot.childCount; i++)
            {
                TabMeasureLine tabMeasurelineChild = measureLineRoot.GetChild(i).GetComponent<TabMeasureLine>();
                if (tabMeasurelineChild != null && tabMeasurelineChild != targetMeasureLine)
                {
                    tabMeasurelineChild.MovePartMarkerBackToOriginalPos(false);
                }
            }
        }

    }

}
