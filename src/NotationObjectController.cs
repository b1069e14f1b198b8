/*
 * Draws and maintains the visible content of a tablature editor inside a Unity UI hierarchy:
 * horizontal string lines, one measure line per measure with evenly spaced grid lines, note
 * objects for tab events, bar-edit items, and the closing end line with its range markers.
 * Positions come from the tick-to-X and string-to-Y converters passed to InjectDependencies, which
 * has to run before any drawing. On every scroll change it derives a tick window around the
 * screen, returns off-screen notes and lines to a shared object pool, and renders the ones still
 * missing. Reused lists hold the visible and rendered items between passes. A counter of open
 * render passes raises RenderingFinished half a second after it drops back to zero. It also spawns
 * the editing popups, the selection marquee, ghost measures while the tab is being extended, and
 * ghost paste previews.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using DG.Tweening;
using System.Linq;
using MusicScore;
using UnityEngine;
using UnityEngine.UI;

public class NotationObjectController : MonoBehaviour
{
  /// <summary>
  /// Seconds CompleteRenderProcessCoroutine waits after the counter reaches zero before it checks
  /// the counter again and raises RenderingFinished.
  /// </summary>
  private const float RenderProcessEventDelay = 0.5f;
  /// <summary>
  /// Vertical offset per missing string below six that SetRangeMarkerTransform adds to a range
  /// marker; four strings give 0.5 × (6 − 4) = 1 unit.
  /// </summary>
  private const float VerticalMeasureCompensationPerString = .5f;
  /// <summary>
  /// Horizontal gap, in anchored units, between the two range markers of the end line; the second
  /// marker sits this far right of the first.
  /// </summary>
  private const float SpacingBetweenRangeMarkers = 20f;

  /// <summary>
  /// Raised at the end of each measure-line pass in RenderNonRenderedTabMeasures; Awake subscribes
  /// OnRenderProcessFinished to it, and that handler closes the pass the method opened.
  /// </summary>
  public event EventHandler MeasureLineRenderingFinished;
  /// <summary>
  /// Raised at the end of ReDrawBarEditItems and wired in Awake to the same counter handler as
  /// MeasureLineRenderingFinished.
  /// </summary>
  public event EventHandler BarEditRenderingFinished;
  /// <summary>
  /// Raised by CompleteRenderProcessCoroutine when no render pass is open after the delay;
  /// OnRenderProcessFinished starts that coroutine only while this event has subscribers.
  /// </summary>
  public event EventHandler RenderingFinished;

  public Transform NotationObjectRoot { get { return transform; } }
  /// <summary>
  /// Number of strings to draw, read by DrawTabStringLines and by the estimate in
  /// GetVerticalStringSpan before any string exists; setting it redraws nothing by itself.
  /// </summary>
  public int StringCount { get; set; }
  /// <summary>
  /// True while a measure-line or bar-edit pass has incremented renderProcessCounter and its
  /// finished event has not yet decremented it.
  /// </summary>
  public bool IsRendering { get { return renderProcessCounter > 0; } }

  /// <summary>
  /// Parent of the editor tab events handed out by the pool; pruning, overlap checks and marquee
  /// hits all walk its children, and Awake passes it, measureLineRoot and gridLineRoot to the pool.
  /// </summary>
  [SerializeField]
  private Transform tabEventRoot = null;
  [SerializeField]
  private Transform measureLineRoot = null;
  /// <summary>
  /// Its sibling index anchors the layering used by SetNotationObjectEditable and
  /// CreateAddMeasuresPopup, which both place objects directly after it.
  /// </summary>
  [SerializeField]
  private Transform gridLineRoot = null;
  /// <summary>
  /// Holds freshly instantiated ghost paste events; ClearGhostPasteClipboard destroys them rather
  /// than pooling them.
  /// </summary>
  [SerializeField]
  private Transform clipboardRoot = null;
  /// <summary>
  /// Holds the bar-edit items and carries the BarEditController; it is shown only in bar edit mode,
  /// and ReDraw repositions its items only while it is active.
  /// </summary>
  [SerializeField]
  private Transform barEditRoot = null;

  // Open Animation Specifics
  private float openTweenTime = .3f;

  /// <summary>
  /// Created by CreateAddMeasuresPopup and null until then.
  /// </summary>
  private AddMeasuresPopup addMeasuresPopup;
  private GameObject notationObjectRoot;
  /// <summary>
  /// String line objects in creation order, with index 0 the topmost; DrawTabStringLines replaces
  /// the whole list, and the closest-string, position and span queries read it.
  /// </summary>
  private List<GameObject> stringLines = new List<GameObject>();
  /// <summary>
  /// Copy of StringCount taken when the strings were last drawn.
  /// </summary>
  private int tabStringCount = 1;

  // Prefabs
  [SerializeField]
  private GameObject stringLinePrefab = null;
  [SerializeField]
  private BarEditItem barEditItemPrefab = null;
  [SerializeField]
  private FretSelectionPopup fretSelectionPopupPrefab = null;
  [SerializeField]
  private ChordSelectionPopup chordSelectionPopupPrefab = null;
  [SerializeField]
  private AddMeasuresPopup addMeasuresPopupPrefab = null;
  [SerializeField]
  private GameObject pasteSelectionPopupPrefab = null;
  [SerializeField]
  private GroupSelectionPopup groupSelectionPopupPrefab = null;
  [SerializeField]
  private PlaybackMarker playbackMarkerPrefab = null;
  /// <summary>
  /// Supplies and takes back measure lines, grid lines and editor tab events, so scrolling reuses
  /// objects instead of instantiating new ones.
  /// </summary>
  [SerializeField]
  private EditorObjectPool editorObjectPool = null;

  // Scale Computers
  private float singleStringSpan;

  // Coordinate Conversion Dependencies
  private int renderProcessCounter;
  private RectTransform rectTransform;
  /// <summary>
  /// These four lists are allocated once in Awake and cleared on every query. The getters return
  /// these same instances, so a list a caller holds is overwritten by the next call to the same
  /// getter.
  /// </summary>
  private List<TabEvent> tabEventsWhichShouldBeRendered;
  private List<TabEvent> alreadyRenderedTabEvents;
  private List<TabMeasure> tabMeasuresWhichShouldBeRendered;
  private List<TabMeasure> alreadyRenderedTabMeasures;
  private CoordsToExerciseTimeConverter coordsToExerciseTimeConverter;
  private CoordsToStringIndexMapper coordsToStringIndexMapper;
  private TabCameraPositioner tabCameraPositioner;
  private MusicScoreTab musicScoreTab;
  // Action to call when reposition of marker needs to be invoked
  private Action waveformRepositionCallback;

  /// <summary>
  /// Waits RenderProcessEventDelay seconds, then raises RenderingFinished only if the counter is
  /// still zero, someone is listening, and the component was not destroyed in the meantime. Unity's
  /// overloaded null check reports a destroyed object as null.
  /// </summary>
  private IEnumerator CompleteRenderProcessCoroutine()
  {
    yield return new WaitForSeconds(RenderProcessEventDelay);
    if (renderProcessCounter != 0 || RenderingFinished == null || gameObject == null)
    {
      yield break;
    }

    RenderingFinished(this, EventArgs.Empty);
  }

  #region GENERAL FUNCTIONS

  /// <summary>
  /// Stores the tick/X converter, the string/Y mapper, the camera positioner, the score and the
  /// waveform callback. Every render, prune and popup method reads these, so this call has to come
  /// before any of them.
  /// </summary>
  public void InjectDependencies(CoordsToExerciseTimeConverter coordsToExerciseTimeConverter,
    CoordsToStringIndexMapper coordsToStringIndexMapper, TabCameraPositioner tabCameraPositioner,
    MusicScoreTab musicScoreTab, Action waveformRepositionCallback)
  {
    this.coordsToExerciseTimeConverter = coordsToExerciseTimeConverter;
    this.coordsToStringIndexMapper = coordsToStringIndexMapper;
    this.tabCameraPositioner = tabCameraPositioner;
    this.musicScoreTab = musicScoreTab;
    this.waveformRepositionCallback = waveformRepositionCallback;
  }

  /// <summary>
  /// Prepares the pool, the reusable lists and the event wiring; the converters and the score
  /// arrive later through InjectDependencies.
  /// </summary>
  protected void Awake()
  {
    notationObjectRoot = gameObject;
    rectTransform = gameObject.GetComponent<RectTransform>();
    IsScrollingEnabled = true;
    // The pool needs the three roots before it can hand out or take back objects, so this comes
    // before any rendering.
    editorObjectPool.InjectDependencies(tabEventRoot, measureLineRoot, gridLineRoot);
    tabEventsWhichShouldBeRendered = new List<TabEvent>(100);
    alreadyRenderedTabEvents = new List<TabEvent>(100);
    tabMeasuresWhichShouldBeRendered = new List<TabMeasure>(20);
    alreadyRenderedTabMeasures = new List<TabMeasure>(20);
    // ScrollChanged is static, so this subscription outlives the component unless OnDestroy
    // removes it.
    TabCameraPositioner.ScrollChanged += HandleScrollChanged;
    // Both finished events feed the same decrement, so measure-line passes and bar-edit passes
    // share one counter.
    MeasureLineRenderingFinished += OnRenderProcessFinished;
    BarEditRenderingFinished += OnRenderProcessFinished;
  }

  /// <summary>
  /// Removes the same three handlers Awake added; without the static ScrollChanged removal, a
  /// destroyed controller would still be called on every scroll.
  /// </summary>
  protected void OnDestroy()
  {
    MeasureLineRenderingFinished -= OnRenderProcessFinished;
    BarEditRenderingFinished -= OnRenderProcessFinished;
    TabCameraPositioner.ScrollChanged -= HandleScrollChanged;
  }

  /// <summary>
  /// Refreshes notes first and then measure and grid lines, each against the current camera window.
  /// </summary>
  private void PruneAndRenderVisibleTabContent()
  {
    PruneAndRenderEditorTabEvents();
    PruneAndRenderMeasureAndGridLines();
  }

  /// <summary>
  /// Computes the events in the window and pools every active editor event whose TabEvent is not
  /// among them. It then reads what is still active and renders only the missing events, so pruning
  /// first keeps the rendered list free of objects that are about to go.
  /// </summary>
  private void PruneAndRenderEditorTabEvents()
  {
    // Prune Events
    var visibleTabEvents = GetTabEventsWhichShouldBeRendered(musicScoreTab);
    PruneOutNonVisibleEditorTabEvents(visibleTabEvents);
    // Render Needed Events
    var renderedTabEvents = GetRenderedTabEvents();
    RenderNonRenderedEditorTabEvents(renderedTabEvents, visibleTabEvents);
  }

  /// <summary>
  /// Checks only active children, so objects already returned to the pool are skipped; membership
  /// uses the TabEvent's equality through List.Contains.
  /// </summary>
  private void PruneOutNonVisibleEditorTabEvents(List<TabEvent> tabEvents)
  {
    for (int i = 0; i < tabEventRoot.childCount; i++)
    {
      if (tabEventRoot.GetChild(i).gameObject.activeInHierarchy)
      {
        EditorTabEvent currentEditorTabEvent = tabEventRoot.GetChild(i).GetComponent<EditorTabEvent>();
        if (!tabEvents.Contains(currentEditorTabEvent.parentTabEvent))
        {
          editorObjectPool.InsertEditorTabEventToPool(currentEditorTabEvent);
        }
      }
    }
  }

  /// <summary>
  /// Lines with no parent measure, which are the closing end line and ghost lines, are never pruned
  /// here, so they survive scrolling until something pools them explicitly.
  /// </summary>
  private void PruneOutNonVisibleMeasureLines(List<TabMeasure> tabMeasures)
  {
    for (int i = 0; i < measureLineRoot.childCount; i++)
    {
      if (measureLineRoot.GetChild(i).gameObject.activeInHierarchy)
      {
        TabBackgroundLine currentLine = measureLineRoot.GetChild(i).GetComponent<TabBackgroundLine>();
        if (!tabMeasures.Contains(currentLine.ParentTabMeasure) && currentLine.ParentTabMeasure != null)
        {
          editorObjectPool.InsertMeasureLineToPool(currentLine);
        }
      }
    }
  }

  /// <summary>
  /// Same walk for grid lines, but with no exception for lines that have no parent measure.
  /// </summary>
  private void PruneOutNonVisibleGridLines(List<TabMeasure> tabMeasures)
  {
    for (int i = 0; i < gridLineRoot.childCount; i++)
    {
      if (gridLineRoot.GetChild(i).gameObject.activeInHierarchy)
      {
        TabBackgroundLine currentLine = gridLineRoot.GetChild(i).GetComponent<TabBackgroundLine>();
        if (!tabMeasures.Contains(currentLine.ParentTabMeasure))
        {
          editorObjectPool.InsertGridLineToPool(currentLine);
        }
      }
    }
  }

  /// <summary>
  /// For each visible event without an active editor object, renders one from the pool; events
  /// already shown keep their existing object and position.
  /// </summary>
  private void RenderNonRenderedEditorTabEvents(List<TabEvent> renderedTabEvents, List<TabEvent> visibleTabEvents)
  {
    for (int j = 0; j < visibleTabEvents.Count; j++)
    {
      var visibleEvent = visibleTabEvents[j];
      if (!renderedTabEvents.Contains(visibleEvent))
      {
        RenderEditorTabEvent(visibleEvent);
      }
    }
  }

  /// <summary>
  /// Opens a render pass (counter +1) only when someone listens to MeasureLineRenderingFinished.
  /// Raising that event at the end closes the pass again through OnRenderProcessFinished.
  /// </summary>
  private void RenderNonRenderedTabMeasures(List<TabMeasure> renderedTabMeasures, List<TabMeasure> visibleTabMeasures)
  {
    if (MeasureLineRenderingFinished != null)
    {
      renderProcessCounter += 1;
    }
    for (int j = 0; j < visibleTabMeasures.Count; j++)
    {
      var visibleLine = visibleTabMeasures[j];
      if (!renderedTabMeasures.Contains(visibleLine))
      {
        RenderMeasureLine(visibleLine);
        // Grid lines are created together with the measure line and only for measures that had no
        // measure line yet, so a measure already on screen keeps its old grid even if the division
        // changed.
        RenderGridLinesForMeasure(visibleLine, musicScoreTab.TicksPerQuarter, TabEditorCanvas.Instance.TicksPerGridDivision);
      }
    }
    if (MeasureLineRenderingFinished != null)
    {
      MeasureLineRenderingFinished(this, EventArgs.Empty);
    }
  }

  /// <summary>
  /// One visible-measure list drives both prunes and the render step. It must not be fetched again
  /// in between, because GetMeasuresWhichShouldBeRendered reuses and clears that list.
  /// </summary>
  private void PruneAndRenderMeasureAndGridLines()
  {
    var visibleTabMeasures = GetMeasuresWhichShouldBeRendered(musicScoreTab);
    PruneOutNonVisibleMeasureLines(visibleTabMeasures);
    PruneOutNonVisibleGridLines(visibleTabMeasures);
    var renderedTabMeasures = GetRenderedTabMeasures();
    RenderNonRenderedTabMeasures(renderedTabMeasures, visibleTabMeasures);
  }

  /// <summary>
  /// Renders grid lines for every measure in the list without checking whether the measure already
  /// has some.
  /// </summary>
  private void RenderGridLines(List<TabMeasure> measuresWhichShouldBeVisible, int ticksPerQuarter, int ticksPerGridDivision)
  {
    for (int i = 0; i < measuresWhichShouldBeVisible.Count; i++)
    {
      RenderGridLinesForMeasure(measuresWhichShouldBeVisible[i], ticksPerQuarter, ticksPerGridDivision);
    }
  }

  /// <summary>
  /// Places one grid line per division strictly inside the measure; the measure's own line marks
  /// its start and the next measure's line marks its end. A 1920-tick measure with 240 ticks per
  /// division gives 1920 / 240 = 8, so seven lines go from start+240 to start+1680. Integer
  /// division drops any remainder, and a zero division throws DivideByZeroException.
  /// </summary>
  private void RenderGridLinesForMeasure(TabMeasure measure, int ticksPerQuarter, int ticksPerGridDivision)
  {
    int index = GetMeasureIndexInTab(measure);
    int numberOfGridLines = measure.Time.GetMeasureDurationInTicks(ticksPerQuarter) / ticksPerGridDivision;
    for (int j = 1; j < numberOfGridLines; j++)
    {
      RenderGridLine(measure.MeasureStartTick + j * ticksPerGridDivision, measure,
        coordsToExerciseTimeConverter, index.ToString(), j);
    }
  }

  /// <summary>
  /// Takes a grid line from the pool, links it to the measure for the remove callback, and places
  /// it at the tick's X with Y left at zero.
  /// </summary>
  private void RenderGridLine(int tick, TabMeasure tabMeasure, CoordsToExerciseTimeConverter coordsToExerciseTimeConverter,
    string nameExtension = "", int ExtensionNumber = 0, bool isAnimated = false)
  {
    var GridLine = editorObjectPool.GetGridLineFromPool();
    GridLine.InjectDependencies(this.coordsToExerciseTimeConverter, tabMeasure, RemoveBackgroundLine);
    GridLine.name = "TabGridLine";
    // Produces names such as "TabGridLine3,2" for the second line of measure 3, or
    // "TabGridLine_GHOST,1". RemoveGhostMeasure finds ghost lines by the "GHOST" substring, so the
    // name format matters.
    GridLine.name = GridLine.name + nameExtension + "," + ExtensionNumber.ToString();
    GridLine.transform.SetParent(gridLineRoot.transform);
    // An animated line starts at zero scale and grows to full size over openTweenTime with
    // DOTween.
    if (isAnimated)
    {
      GridLine.transform.localScale = Vector3.zero;
      GridLine.transform.DOScale(1, openTweenTime);
    }
    else
    {
      GridLine.transform.localScale = Vector3.one;
    }
    Vector3 localPos = new Vector3();
    localPos.x = coordsToExerciseTimeConverter.GetEditorContentXPositionFromTick(tick);
    GridLine.transform.localPosition = localPos;
    GridLine.GetComponent<TabBackgroundLine>().onsetTick = tick;
  }

  /// <summary>
  /// Creates one bar-edit item per measure and registers it with the BarEditController. A measure
  /// without its own time signature reuses the last one seen, starting from the editor canvas's
  /// signature. For measures 4/4, null, 3/4, the second measure is therefore sized as 4/4.
  /// </summary>
  private void CreateBarEditItemsForAllMeasures(List<TabMeasure> tabMeasures)
  {
    var barEditController = barEditRoot.GetComponent<BarEditController>();
    TimeSignature lastSignature = TabEditorCanvas.Instance.TimeSignature;
    for (int i = 0; i < tabMeasures.Count; i++)
    {
      var measure = tabMeasures[i];
      int index = GetMeasureIndexInTab(measure);
      if (measure.Time != null)
      {
        lastSignature = measure.Time;
      }

      int durationInTicks = lastSignature.GetMeasureDurationInTicks(musicScoreTab.TicksPerQuarter);

      var localPos = new Vector3(coordsToExerciseTimeConverter.GetEditorContentXPositionFromTick(
        measure.MeasureStartTick), 0f, 0);
      BarEditItem barEditItem = CreateBarEditItem(localPos, measure.MeasureStartTick, durationInTicks, index.ToString());
      barEditController.AddItem(barEditItem);
    }
  }

  /// <summary>
  /// Takes the duration straight from measure.Time, so that has to be set. Colors alternate by
  /// index: (index + 1) % 2 marks the second, fourth and later even-numbered measures. The line's
  /// width spans the whole measure, and the last measure also gets the closing end line.
  /// </summary>
  private void RenderMeasureLine(TabMeasure measure)
  {
    int index = GetMeasureIndexInTab(measure);
    TimeSignature signature = measure.Time;
    int durationInTicks = signature.GetMeasureDurationInTicks(musicScoreTab.TicksPerQuarter);
    TabBackgroundLine visibleLine = CreateMeasureLine(measure.MeasureStartTick,
      durationInTicks, coordsToExerciseTimeConverter, measure, index.ToString());
    visibleLine.IsEvenMeasure = (index + 1) % 2 == 0;
    visibleLine.SetMeasureWidth(coordsToExerciseTimeConverter.GetWidthFromTicks(durationInTicks));

    if (IsLastMeasureOfTab(measure))
    {
      AddLastMeasureObjects(measure);
    }
  }

  /// <summary>
  /// Stretches every string line and its image to the content end X, so the strings span the whole
  /// tab after its length changes; the child must be named exactly "StringLineRoot".
  /// </summary>
  private void ResizeStringLines()
  {
    float endXPosition = coordsToExerciseTimeConverter.GetEditorContentEndXPosition();
    Transform stringRoot = NotationObjectRoot.transform.Find("StringLineRoot");
    foreach (Transform item in stringRoot)
    {
      var rect = item.GetComponent<RectTransform>();
      var size = rect.sizeDelta;
      size.x = endXPosition;
      rect.sizeDelta = size;
      size = item.GetComponent<TabStringLine>().stringImage.GetComponent<RectTransform>().sizeDelta;
      size.x = endXPosition;
      item.GetComponent<TabStringLine>().stringImage.GetComponent<RectTransform>().sizeDelta = size;
    }
  }

  /// <summary>
  /// Recomputes each bar item's X and width from its stored ticks, for example after a zoom, with a
  /// fixed height of 360; the pass is counted the same way as measure-line passes.
  /// </summary>
  private void ReDrawBarEditItems()
  {
    if (BarEditRenderingFinished != null)
    {
      renderProcessCounter += 1;
    }

    for (int i = 0; i < barEditRoot.childCount; i++)
    {
      var barEditItem = barEditRoot.GetChild(i).GetComponent<BarEditItem>();
      barEditItem.transform.SetLocalPositionX(coordsToExerciseTimeConverter.
        GetEditorContentXPositionFromTick(barEditItem.OnsetTick));
      barEditItem.transform.localScale = Vector3.one;
      float itemWidth = coordsToExerciseTimeConverter.GetWidthFromTicks(barEditItem.DurationTicks);
      barEditItem.SetItemSize(new Vector2(itemWidth, 360));
    }

    if (BarEditRenderingFinished != null)
    {
      BarEditRenderingFinished(this, EventArgs.Empty);
    }
  }

  /// <summary>
  /// Unity's Destroy takes effect at the end of the frame, so the old lines stay in the hierarchy
  /// until then while DrawTabStringLines already adds the new ones.
  /// </summary>
  private void DestroyStringLines()
  {
    var stringRoot = notationObjectRoot.transform.Find("StringLineRoot");
    foreach (Transform item in stringRoot)
    {
      Destroy(item.gameObject);
    }
  }

  /// <summary>
  /// Builds the closing line of the tab at the last measure's end tick.
  /// </summary>
  private void AddLastMeasureObjects(TabMeasure measure)
  {
    int tick = measure.GetMeasureEndTick(musicScoreTab.TicksPerQuarter);
    int ticks = measure.GetMeasureDurationInTicks(musicScoreTab.TicksPerQuarter);
    // Any end line still shown goes back to the pool first, so only one exists.
    foreach (var shownEndLine in GetActiveMeasureLines().Where(x => x.ParentTabMeasure == null && !x.name.Contains("GHOST")))
    {
      editorObjectPool.InsertMeasureLineToPool(shownEndLine);
    }
    // Gives the end line the last measure's duration and no parent measure, which keeps it out of
    // pruning and out of the rendered-measure list.
    TabBackgroundLine visibleLine = CreateMeasureLine(tick, ticks, coordsToExerciseTimeConverter, null);

    // Add measure colors
    Color col = visibleLine.addMeasureColor;
    // The line image takes the add-measure color at 30% opacity, while the stripe keeps that color
    // fully opaque and is enlarged to 2000 × 1000.
    col.a = .3f;
    visibleLine.backgroundStripe.color = visibleLine.addMeasureColor;
    visibleLine.backgroundStripe.GetComponent<RectTransform>().sizeDelta = new Vector2(2000, 1000);
    visibleLine.GetComponent<Image>().color = col;

    // Activate Edge Range Markers
    visibleLine.exerciseRangeMarker1.gameObject.SetActive(true);
    visibleLine.exerciseRangeMarker2.gameObject.SetActive(true);
    SetRangeMarkerTransform(visibleLine.exerciseRangeMarker1.gameObject, 0f);
    SetRangeMarkerTransform(visibleLine.exerciseRangeMarker2.gameObject, SpacingBetweenRangeMarkers);
    visibleLine.exerciseRangeMarker2.color = new Color(0.502f, 0.788f, 0f, 1);
  }

  /// <summary>
  /// Relies on Unity's corner order from GetWorldCorners (bottom-left, top-left, top-right,
  /// bottom-right) and checks each contained corner against the matching container corner, which is
  /// meaningful for unrotated rects. Coinciding edges still count as contained.
  /// </summary>
  private bool RectContainsAllCorners(RectTransform container, RectTransform contained)
  {
    var containerCorners = new Vector3[4];
    container.GetWorldCorners(containerCorners);
    var containedCorners = new Vector3[4];
    contained.GetWorldCorners(containedCorners);

    if (containedCorners[0].x < containerCorners[0].x || containedCorners[0].y < containerCorners[0].y)
    {
      return false;
    }
    if (containedCorners[1].x < containerCorners[1].x || containedCorners[1].y > containerCorners[1].y)
    {
      return false;
    }
    if (containedCorners[2].x > containerCorners[2].x || containedCorners[2].y > containerCorners[2].y)
    {
      return false;
    }
    if (containedCorners[3].x > containerCorners[3].x || containedCorners[3].y < containerCorners[3].y)
    {
      return false;
    }

    return true;
  }

  /// <summary>
  /// Axis-aligned overlap test on world-space bounds: two rects are apart only if, on some axis,
  /// one's maximum is below the other's minimum. The comparisons are strict, so rects that merely
  /// touch count as intersecting, for example X ranges 0–10 and 10–20.
  /// </summary>
  private bool AreRectsIntersecting(RectTransform first, RectTransform second)
  {
    var firstCorners = new Vector3[4];
    first.GetWorldCorners(firstCorners);
    var secondCorners = new Vector3[4];
    second.GetWorldCorners(secondCorners);

    if (firstCorners.Max(corner => corner.x) < secondCorners.Min(corner => corner.x))
    {
      return false;
    }
    if (firstCorners.Min(corner => corner.x) > secondCorners.Max(corner => corner.x))
    {
      return false;
    }
    if (firstCorners.Max(corner => corner.y) < secondCorners.Min(corner => corner.y))
    {
      return false;
    }
    if (firstCorners.Min(corner => corner.y) > secondCorners.Max(corner => corner.y))
    {
      return false;
    }

    return true;
  }

  /// <summary>
  /// Same corner-by-corner test as RectContainsAllCorners, on X only, ignoring height.
  /// </summary>
  private bool RectContainsHorizontally(RectTransform container, RectTransform contained)
  {
    var containerCorners = new Vector3[4];
    container.GetWorldCorners(containerCorners);
    var containedCorners = new Vector3[4];
    contained.GetWorldCorners(containedCorners);

    if (containedCorners[0].x < containerCorners[0].x)
    {
      return false;
    }
    if (containedCorners[1].x < containerCorners[1].x)
    {
      return false;
    }
    if (containedCorners[2].x > containerCorners[2].x)
    {
      return false;
    }
    if (containedCorners[3].x > containerCorners[3].x)
    {
      return false;
    }

    return true;
  }

  /// <summary>
  /// Checks, corner by corner, that the first and last string lines fall inside the container's
  /// vertical range; the strings in between lie between those two. LINQ's First and Last throw if
  /// no string lines exist yet.
  /// </summary>
  private bool RectContainsVerticallyStringSpan(RectTransform container)
  {
    var containerCorners = new Vector3[4];
    container.GetWorldCorners(containerCorners);
    var lastStringCorners = new Vector3[4];
    stringLines.Last().GetComponent<RectTransform>().GetWorldCorners(lastStringCorners);
    var firstStringCorners = new Vector3[4];
    stringLines.First().GetComponent<RectTransform>().GetWorldCorners(firstStringCorners);

    if (lastStringCorners[0].y < containerCorners[0].y || firstStringCorners[0].y < containerCorners[0].y)
    {
      return false;
    }
    if (lastStringCorners[1].y > containerCorners[1].y || firstStringCorners[1].y > containerCorners[1].y)
    {
      return false;
    }
    if (lastStringCorners[2].y > containerCorners[2].y || firstStringCorners[2].y > containerCorners[2].y)
    {
      return false;
    }
    if (lastStringCorners[3].y < containerCorners[3].y || firstStringCorners[3].y < containerCorners[3].y)
    {
      return false;
    }

    return true;
  }

  private float GetCurrentScrollingViewStartXOnTabEventRoot()
  {
    float contentEndX = coordsToExerciseTimeConverter.GetEditorContentEndXPosition();
    float screenLeftEdgeX = tabCameraPositioner.GetScreenLeftEdgePositionXFromScrollPositionX();
    float viewStartX = contentEndX - screenLeftEdgeX;
    return viewStartX;
  }

  private float GetCurrentScrollingViewEndXOnTabEventRoot()
  {
    float viewStartX = GetCurrentScrollingViewStartXOnTabEventRoot();
    return viewStartX + tabCameraPositioner.GetActualResolutionWidth();
  }

  /// <summary>
  /// Sizes a range marker to the string span plus one unit per string and sets its X. With fewer
  /// than six strings it also raises the marker by 0.5 per missing string; for example, 4 strings
  /// give 0.5 × (6 − 4) = 1.
  /// </summary>
  private void SetRangeMarkerTransform(GameObject rangeMarker, float xPosition)
  {
    var markerRect = rangeMarker.GetComponent<RectTransform>();
    float stringSpan = GetVerticalStringSpan();
    markerRect.sizeDelta = new Vector2(markerRect.rect.width, stringSpan + stringLines.Count);

    float verticalCompensation = 0f;
    if (stringLines.Count < 6)
    {
      verticalCompensation += VerticalMeasureCompensationPerString * (6 - stringLines.Count);
    }
    else if (stringLines.Count > 6)
    {
      verticalCompensation -= VerticalMeasureCompensationPerString * (6 - stringLines.Count);
    }

    // Adds the vertical offset to the marker's current anchored Y instead of setting an absolute
    // value.
    var markerPosition = markerRect.anchoredPosition;
    markerPosition.x = xPosition;
    markerPosition.y += verticalCompensation;
    markerRect.anchoredPosition = markerPosition;
  }

  /// <summary>
  /// Every scroll change re-runs the prune and render over the new window.
  /// </summary>
  private void HandleScrollChanged()
  {
    PruneAndRenderVisibleTabContent();
  }

  /// <summary>
  /// The window is the screen's tick range widened on each side by ticks worth a fifth of the
  /// resolution width, so notes render a little before they scroll into view. An event is kept when
  /// its onset or its end falls inside the window, bounds included. With screen ticks 1000–3000 and
  /// a 200-tick margin, that is any event starting or ending between 800 and 3200.
  /// </summary>
  private List<TabEvent> GetTabEventsWhichShouldBeRendered(MusicScoreTab tab)
  {
    tabEventsWhichShouldBeRendered.Clear();
    int startTick = GetScreenLeftEdgeNotationObjectRootRelativeTick();
    int endTick = GetScreenRightEdgeNotationObjectRootRelativeTick();

    int widthTicks = coordsToExerciseTimeConverter.GetTicksFromWidth(tabCameraPositioner.GetActualResolutionWidth() / 5f);
    int lowerTickBound = startTick - widthTicks;
    int higherTickBound = endTick + widthTicks;

    for (int i = 0; i < musicScoreTab.TabEvents.Count; i++)
    {
      var tabEvent = tab.TabEvents[i];
      if (tabEvent.OnsetTick <= higherTickBound && tabEvent.OnsetTick >= lowerTickBound ||
        tabEvent.EndTick <= higherTickBound && tabEvent.EndTick >= lowerTickBound)
      {
        tabEventsWhichShouldBeRendered.Add(tabEvent);
      }
    }

    return tabEventsWhichShouldBeRendered;
  }

  /// <summary>
  /// Shifts the camera's left-edge X by half the resolution width before converting it to ticks; a
  /// left edge of −960 with a width of 1920 maps to the tick at X 0.
  /// </summary>
  private int GetScreenLeftEdgeNotationObjectRootRelativeTick()
  {
    float screenLeftEdgeX = tabCameraPositioner.GetScreenLeftEdgePositionXFromScrollPositionX();
    float relativeX = screenLeftEdgeX + tabCameraPositioner.GetActualResolutionWidth() / 2f;
    int tick = coordsToExerciseTimeConverter.GetTicksFromWidth(relativeX);
    return tick;
  }

  /// <summary>
  /// Applies the same half-width shift to the right edge.
  /// </summary>
  private int GetScreenRightEdgeNotationObjectRootRelativeTick()
  {
    float screenRightEdgeX = tabCameraPositioner.GetScreenRightEdgePositionXFromScrollPositionX();
    float relativeX = screenRightEdgeX + tabCameraPositioner.GetActualResolutionWidth() / 2f;
    int tick = coordsToExerciseTimeConverter.GetTicksFromWidth(relativeX);
    return tick;
  }

  /// <summary>
  /// Returns the measure's position in the score's list, compared with ==, or −1 if it is absent; a
  /// −1 then shows up in object names.
  /// </summary>
  private int GetMeasureIndexInTab(TabMeasure measure)
  {
    return musicScoreTab.TabMeasures.FindIndex(m => m == measure);
  }

  /// <summary>
  /// LINQ's First here and Last below both throw when the score has no measures.
  /// </summary>
  private bool IsFirstMeasureOfTab(TabMeasure measure)
  {
    return musicScoreTab.TabMeasures.First() == measure;
  }

  private bool IsLastMeasureOfTab(TabMeasure measure)
  {
    return musicScoreTab.TabMeasures.Last() == measure;
  }

  #endregion

  #region PUBLIC FUNCTIONS

  /// <summary>
  /// Same as DrawTabStringLines, which itself destroys and recreates the string lines.
  /// </summary>
  public void ReDrawStringLines()
  {
    DrawTabStringLines();
  }

  /// <summary>
  /// Applies the same window and inclusion rule as GetTabEventsWhichShouldBeRendered, using measure
  /// start and end ticks.
  /// </summary>
  List<TabMeasure> GetMeasuresWhichShouldBeRendered(MusicScoreTab tab)
  {
    tabMeasuresWhichShouldBeRendered.Clear();
    int startTick = GetScreenLeftEdgeNotationObjectRootRelativeTick();
    int endTick = GetScreenRightEdgeNotationObjectRootRelativeTick();

    int widthTicks = coordsToExerciseTimeConverter.GetTicksFromWidth(tabCameraPositioner.GetActualResolutionWidth() / 5f);
    int lowerTickBound = startTick - widthTicks;
    int higherTickBound = endTick + widthTicks;

    for (int i = 0; i < tab.TabMeasures.Count; i++)
    {
      var measure = tab.TabMeasures[i];
      if ((measure.MeasureStartTick <= higherTickBound && measure.MeasureStartTick >= lowerTickBound ||
        measure.GetMeasureEndTick(tab.TicksPerQuarter) <= higherTickBound && measure.GetMeasureEndTick(tab.TicksPerQuarter) >= lowerTickBound))
      {
        tabMeasuresWhichShouldBeRendered.Add(measure);
      }
    }

    return tabMeasuresWhichShouldBeRendered;
  }

  /// <summary>
  /// Only swaps the score reference; nothing is redrawn until a render call follows.
  /// </summary>
  public void UpdateMusicScoreTab(MusicScoreTab newTab)
  {
    this.musicScoreTab = newTab;
  }

  /// <summary>
  /// Sets the top padding and makes the root exactly as wide as the content end X, so the scroll
  /// range follows the tab length.
  /// </summary>
  private void AdjustNotationObjectControllerWidth()
  {
    NotationObjectRoot.SetPaddingTop(TabEditorUtility.NotationObjectCtrlMarginWidth);
    rectTransform.SetSizeDeltaX(coordsToExerciseTimeConverter.GetEditorContentEndXPosition());
  }

  /// <summary>
  /// Forwards the cancel to every current string line.
  /// </summary>
  public void CancelUnfinishedNewNotes()
  {
    foreach (var stringLine in stringLines)
    {
      var stringLineComponent = stringLine.GetComponent<TabStringLine>();
      stringLineComponent.CancelUnfinishedNewNote();
    }
  }

  /* Spawn the GridLines, MeasureLines and EditorTabEvents at the right position and gameobject parent*/
  public void RenderMeasureAndGridLinesAndTabEvents(MusicScoreTab tab, int ticksPerQuarter)
  {
    // Bar items are built from the tab argument, while notes and lines come from the stored score,
    // so the two should be the same tab.
    AdjustNotationObjectControllerWidth();
    CreateBarEditItemsForAllMeasures(tab.TabMeasures);
    PruneAndRenderEditorTabEvents();
    PruneAndRenderMeasureAndGridLines();
    // Repositions the waveform last, after the content width and the lines exist.
    if (waveformRepositionCallback != null)
    {
      waveformRepositionCallback();
    }
  }

  /// <summary>
  /// Clears out all measure lines, grid lines, and bar edit items to object pool and then redraws these items at the current screen position.
  /// </summary>
  public void ReDraw()
  {
    // Order matters. Everything goes back to the pool first, so the visible pass below renders
    // every visible item anew. Bar items are rebuilt before the width is adjusted, strings are
    // resized to the new width, and only then are visible notes and lines rendered.
    MoveVisibleObjectsToPools();
    DestroyBarEditItems();
    CreateBarEditItemsForAllMeasures(musicScoreTab.TabMeasures);
    AdjustNotationObjectControllerWidth();
    ResizeStringLines();
    PruneAndRenderVisibleTabContent();
    if (barEditRoot.gameObject.activeSelf)
    {
      ReDrawBarEditItems();
    }

    // addMeasuresPopup is dereferenced without a null check here, so CreateAddMeasuresPopup must
    // have run before ReDraw.
    addMeasuresPopup.MoveToAfterLastMeasure(coordsToExerciseTimeConverter.GetEditorContentEndXPosition());
    if (waveformRepositionCallback != null)
    {
      waveformRepositionCallback();
    }
  }

  /// <summary>
  /// Pools all grid lines, measure lines and editor events, visible or not, and destroys the
  /// bar-edit items, which are not pooled.
  /// </summary>
  public void MoveVisibleObjectsToPools()
  {
    MoveGridLinesToPool();
    MoveMeasureLinesToPool();
    MoveAllEditorTabEventsToPool();
    DestroyBarEditItems();
  }

  /// <summary>
  /// Sends every child to the pool, active or not.
  /// </summary>
  public void MoveAllEditorTabEventsToPool()
  {
    foreach (Transform child in tabEventRoot)
    {
      editorObjectPool.InsertEditorTabEventToPool(child.GetComponent<EditorTabEvent>());
    }
  }

  /* Prevent unintended inputs while interacting with scrollrect*/
  public void SetNotationObjectEditable(Transform measureNumberRoot, bool isEditable)
  {
    // Reorders only a root that shares a parent with the grid lines and ignores anything else.
    // Later siblings draw on top and receive UI pointer events first. Editable therefore moves the
    // root to the front, and non-editable puts it right after the grid lines, below the rest.
    if (measureNumberRoot.parent != gridLineRoot.parent)
    {
      return;
    }

    if (isEditable)
    {
      measureNumberRoot.SetAsLastSibling();
    }
    else
    {
      measureNumberRoot.SetSiblingIndex(gridLineRoot.GetSiblingIndex() + 1);
    }
  }

  /// <summary>
  /// Rebuilds the strings centered on Y 0, with string 0 on top and one string width between
  /// neighbours. With 6 strings 10 units apart the offset is 30, so string 0 sits at 60 − 0 − 5 −
  /// 30 = 25 and string 5 at 60 − 50 − 5 − 30 = −25.
  /// </summary>
  public void DrawTabStringLines()
  {
    // Existing line objects are destroyed before the list is replaced.
    DestroyStringLines();
    stringLines = new List<GameObject>();
    var stringRoot = notationObjectRoot.transform.Find("StringLineRoot");

    tabStringCount = StringCount;

    singleStringSpan = coordsToStringIndexMapper.GetWidthOfOneString();

    float offset = singleStringSpan * tabStringCount / 2f;
    float thickness = 3.0f;

    for (int i = 0; i < tabStringCount; i++)
    {
      var stringLine = Instantiate(stringLinePrefab);
      var stringLineScript = stringLine.GetComponent<TabStringLine>();
      // IsTabEditable is passed as a delegate, so each string line can ask later whether a
      // property popup is open; the last argument is false only for the ukulele.
      stringLineScript.InjectDependencies(coordsToStringIndexMapper, IsTabEditable,
        ProfileManager.CurrentInstrument != Instrument.Ukulele);
      stringLine.name = stringLinePrefab.name + i;
      stringLine.transform.SetParent(stringRoot);
      stringLine.transform.localScale = Vector3.one;
      stringLine.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, singleStringSpan * tabStringCount - i * singleStringSpan - singleStringSpan / 2f - offset);
      RectTransform rect = stringLine.GetComponent<RectTransform>();
      Vector2 size = rect.sizeDelta;
      size.x = coordsToExerciseTimeConverter.GetEditorContentEndXPosition();
      rect.sizeDelta = size;
      // Stroke thickness grows by a factor of 1.25 per string, from 3 for string 0 to about 9.2
      // for string 5.
      float strokeSize = Mathf.Pow(1.25f, i) * thickness;
      stringLineScript.SetStringImageSize(strokeSize);
      stringLines.Add(stringLine);
    }
  }

  /// <summary>
  /// The index must be within the drawn strings, or the list indexer throws
  /// ArgumentOutOfRangeException; the null branch returns 0.
  /// </summary>
  public float GetStringLineLocalPosY(int stringIndex)
  {
    if (stringLines != null)
    {
      return stringLines[stringIndex].gameObject.transform.localPosition.y;
    }

    return 0f;
  }

  /// <summary>
  /// Same as GetStringLineLocalPosY, but returns the anchored Y instead of the local Y.
  /// </summary>
  public float GetStringLineAnchoredPosY(int stringIndex)
  {
    if (stringLines != null)
    {
      return stringLines[stringIndex].gameObject.GetComponent<RectTransform>().anchoredPosition.y;
    }

    return 0f;
  }

  /// <summary>
  /// Has no guard for an empty list: GetClosestStringIndex returns 0 and the indexer then throws.
  /// </summary>
  public float GetClosestStringY(Vector3 position)
  {
    int closestIndex = GetClosestStringIndex(position);
    return stringLines[closestIndex].transform.localPosition.y;
  }

  /// <summary>
  /// Scans linearly for the smallest Y distance. Because the comparison is strict, a tie keeps the
  /// earlier, upper string: with strings at 25 and 15 and a point at 20, both distances are 5 and
  /// index 0 wins. Returns 0 when there are no strings.
  /// </summary>
  public int GetClosestStringIndex(Vector3 position)
  {
    if (stringLines != null)
    {
      int closestIndex = 0;
      float closestDeltaY = float.MaxValue;
      for (int i = 0; i < stringLines.Count; i++)
      {
        float deltaY = Mathf.Abs(stringLines[i].transform.localPosition.y - position.y);
        if (deltaY < closestDeltaY)
        {
          closestIndex = i;
          closestDeltaY = deltaY;
        }
      }

      return closestIndex;
    }

    return 0;
  }

  /// <summary>
  /// Before any strings exist it estimates StringCount times one string width; afterwards it
  /// measures first to last center, which is one width less. For 6 strings 10 apart that is 60
  /// estimated against 50 measured.
  /// </summary>
  public float GetVerticalStringSpan()
  {
    if (stringLines == null || stringLines.Count == 0)
    {
      return StringCount * coordsToStringIndexMapper.GetWidthOfOneString();
    }

    var firstRect = stringLines.First().GetComponent<RectTransform>();
    var lastRect = stringLines.Last().GetComponent<RectTransform>();

    return Mathf.Abs(firstRect.anchoredPosition.y - lastRect.anchoredPosition.y);
  }

  // Use this instead of Redraw When the grid lines, measure lines, and string length are to change
  public void ReCreateMeasureAndGridLines(MusicScoreTab tab, int ticksPerQuarter)
  {
    // Unlike ReDraw, leaves the editor tab events and their positions untouched, and skips the
    // popup move if the popup has not been created yet.
    MoveMeasureLinesToPool();
    MoveGridLinesToPool();
    DestroyBarEditItems();
    CreateBarEditItemsForAllMeasures(tab.TabMeasures);
    AdjustNotationObjectControllerWidth();
    ResizeStringLines();
    PruneAndRenderMeasureAndGridLines();
    if (addMeasuresPopup != null)
    {
      addMeasuresPopup.MoveToAfterLastMeasure(coordsToExerciseTimeConverter.GetEditorContentEndXPosition());
    }
  }

  /// <summary>
  /// Walks from the last child down, so the indices of children not yet visited stay valid even if
  /// pooling moves a line out of this parent.
  /// </summary>
  public void MoveMeasureLinesToPool()
  {
    int lineCount = measureLineRoot.childCount;
    for (int i = lineCount - 1; i >= 0; i--)
    {
      editorObjectPool.InsertMeasureLineToPool(measureLineRoot.GetChild(i).GetComponent<TabBackgroundLine>());
    }
  }

  /// <summary>
  /// Destroy is deferred to the end of the frame, so childCount stays constant during this loop.
  /// </summary>
  private void DestroyBarEditItems()
  {
    for (int i = 0; i < barEditRoot.childCount; i++)
    {
      Destroy(barEditRoot.GetChild(i).gameObject);
    }
  }

  /// <summary>
  /// Leaves out inactive children.
  /// </summary>
  public List<TabBackgroundLine> GetActiveGridLines()
  {
    List<TabBackgroundLine> activeGridLines = new List<TabBackgroundLine>();
    int numLines = gridLineRoot.childCount;

    for (int i = 0; i < numLines; i++)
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
  /// When leaving, moves the bar root down behind later siblings, clears selections, and then hides
  /// it. When entering, shows it, lays out items for the current zoom, stores the callback, and
  /// brings it to the front so it receives input over the notes.
  /// </summary>
  public void SetBarsEditMode(bool active, ActionWithGameObjectCallback saveNoteMeasuresCallback, RectTransform deleteConfirmTransform)
  {
    var barEditController = barEditRoot.GetComponent<BarEditController>();

    if (!active)
    {
      SetNotationObjectEditable(barEditRoot, false);
      barEditController.ClearSelections();
    }

    barEditRoot.gameObject.SetActive(active);

    if (active)
    {
      ReDrawBarEditItems();
      barEditController.EditorActionCallback = saveNoteMeasuresCallback;
      SetNotationObjectEditable(barEditRoot, true);
    }
  }

  public List<BarEditItem> GetSelectedBars()
  {
    var barEditController = barEditRoot.GetComponent<BarEditController>();
    return barEditController.GetSelections();
  }

  public BarEditItem GetActiveSelectedBar()
  {
    var barEditController = barEditRoot.GetComponent<BarEditController>();
    return barEditController.GetActiveItem();
  }

  public void ClearSelectedBars()
  {
    var barEditController = barEditRoot.GetComponent<BarEditController>();
    barEditController.ClearSelections();
  }

  /// <summary>
  /// Takes a single TabEvent and checks for any existing EditorTabEvents that it might overlap.
  /// A short circuit evaluation is made and immediately returns when finding the first
  /// overlapping event.
  /// </summary>
  /// <param name="ignoredEditorTabEvent"> EditorTabEvent being ignored.</param>
  /// <param name="tabEvent"> New TabEvent to be checked.</param>
  /// <returns>True if the TabEvent being checked will overlap with an existing EditorTabEvent.</returns>
  public bool IsOverlappingExistingTabEvents(EditorTabEvent ignoredEditorTabEvent, TabEvent tabEvent)
  {
    // Wraps the single event and the single ignored object into lists for the list overload.
    var ignoredEditorTabEvents = new List<EditorTabEvent> { ignoredEditorTabEvent };
    return IsOverlappingExistingTabEvents(ignoredEditorTabEvents, new List<TabEvent> { tabEvent });
  }

  /// <summary>
  /// Takes multiple TabEvents and checks for any existing EditorTabEvents that they might overlap.
  /// </summary>
  /// <param name="ignoredEditorTabEvents"> EditorTabEvents being ignored.</param>
  /// <param name="tabEvents"> New TabEvents to be checked.</param>
  /// <returns>True if any of the TabEvents given would overlap with an existing EditorTabEvent.</returns>
  public bool IsOverlappingExistingTabEvents(List<EditorTabEvent> ignoredEditorTabEvents, List<TabEvent> tabEvents)
  {
    // Except drops the ignored objects and also collapses duplicates; an editor event overlapping
    // several inputs appears once per overlap in the found list.
    var overlappingEditorTabEvents = FindOverlappingEditorTabEvents(tabEvents);

    // Remove ignored events from the overlapping events list
    overlappingEditorTabEvents =
      overlappingEditorTabEvents.Except(ignoredEditorTabEvents).ToList();

    return overlappingEditorTabEvents.Count > 0;
  }

  /// <summary>
  /// Takes multiple TabEvents and checks for any existing EditorTabEvents that they might overlap.
  /// </summary>
  /// <param name="tabEvents"> New TabEvents to be checked.</param>
  /// <returns>List of EditorTabEvents that overlap with any of the TabEvents</returns>
  public List<EditorTabEvent> FindOverlappingEditorTabEvents(List<TabEvent> tabEvents)
  {
    // Compares only active, rendered editor events, so events pruned outside the render window are
    // never reported. A match is added once per overlapping input event, so the result can contain
    // duplicates.
    var overlappingEditorTabEvents = new List<EditorTabEvent>();

    var activeEditorTabEvents = GetActiveEditorTabEvents();
    foreach (var activeEditorTabEvent in activeEditorTabEvents)
    {
      foreach (var tabEvent in tabEvents)
      {
        if (activeEditorTabEvent.parentTabEvent.IsOverlappingInTimeAndStrings(tabEvent))
        {
          overlappingEditorTabEvents.Add(activeEditorTabEvent);
        }
      }
    }

    return overlappingEditorTabEvents;
  }

  /// <summary>
  /// Deselect and close popup of any EditorTabEvents that are active.
  /// </summary>
  public void DeselectActiveObjects()
  {
    // Skips children that have no EditorTabEvent component.
    foreach (Transform child in tabEventRoot)
    {
      var editorTabEvent = child.GetComponent<EditorTabEvent>();
      if (editorTabEvent != null)
      {
        editorTabEvent.DeselectIfActive();
        editorTabEvent.ClosePropertySelectionPopupIfOpen();
      }
    }
  }

  /// <summary>
  /// Returns false as soon as any child event has its property popup open; string lines receive
  /// this method as a delegate.
  /// </summary>
  public bool IsTabEditable()
  {
    foreach (Transform child in tabEventRoot)
    {
      var editorTabEvent = child.GetComponent<EditorTabEvent>();
      if (editorTabEvent != null && editorTabEvent.IsPropertySelectionPopupOpen())
      {
        return false;
      }
    }

    return true;
  }

  /// <summary>
  /// Collects active children only, in hierarchy order.
  /// </summary>
  public List<EditorTabEvent> GetActiveEditorTabEvents()
  {
    var activeEditorTabEvents = new List<EditorTabEvent>();
    var numChildren = tabEventRoot.childCount;
    for (int i = 0; i < numChildren; i++)
    {
      if (tabEventRoot.GetChild(i).gameObject.activeInHierarchy)
      {
        activeEditorTabEvents.Add(tabEventRoot.GetChild(i).GetComponent<EditorTabEvent>());
      }
    }
    return activeEditorTabEvents;
  }

  public List<TabBackgroundLine> GetActiveMeasureLines()
  {
    var activeMeasureLines = new List<TabBackgroundLine>();
    var numChildren = measureLineRoot.childCount;
    for (int i = 0; i < numChildren; i++)
    {
      if (measureLineRoot.GetChild(i).gameObject.activeInHierarchy)
      {
        activeMeasureLines.Add(measureLineRoot.GetChild(i).GetComponent<TabBackgroundLine>());
      }
    }
    return activeMeasureLines;
  }

  /// <summary>
  /// Reuses alreadyRenderedTabEvents, so the returned list is overwritten by the next call.
  /// </summary>
  public List<TabEvent> GetRenderedTabEvents()
  {
    alreadyRenderedTabEvents.Clear();
    var numChildren = tabEventRoot.childCount;
    for (int i = 0; i < numChildren; i++)
    {
      if (tabEventRoot.GetChild(i).gameObject.activeInHierarchy)
      {
        alreadyRenderedTabEvents.Add(tabEventRoot.GetChild(i).GetComponent<EditorTabEvent>().parentTabEvent);
      }
    }
    return alreadyRenderedTabEvents;
  }

  /// <summary>
  /// Leaves out lines with no parent measure, the end line and ghost lines, so they never count as
  /// a rendered measure.
  /// </summary>
  public List<TabMeasure> GetRenderedTabMeasures()
  {
    alreadyRenderedTabMeasures.Clear();
    var numChildren = measureLineRoot.childCount;
    for (int i = 0; i < numChildren; i++)
    {
      Transform child = measureLineRoot.GetChild(i);
      bool isChildActive = child.gameObject.activeInHierarchy;
      if (isChildActive && child.GetComponent<TabBackgroundLine>().ParentTabMeasure != null)
      {
        alreadyRenderedTabMeasures.Add(measureLineRoot.GetChild(i).GetComponent<TabBackgroundLine>().ParentTabMeasure);
      }
    }
    return alreadyRenderedTabMeasures;
  }

  /// <summary>
  /// Returns the screen's left-edge X plus normalizedCursorYPos times the resolution width; with a
  /// left edge of 100, a width of 1920 and 0.25, that is 100 + 480 = 580.
  /// </summary>
  public float GetScrollingPositionForCursorPlaybackStart(float normalizedCursorYPos)
  {
    float screenLeftEdgePositionX = tabCameraPositioner.GetScreenLeftEdgePositionXFromScrollPositionX();
    float screenMiddle = screenLeftEdgePositionX + tabCameraPositioner.GetActualResolutionWidth() / 2;
    bool cursorWouldBeOnTheRightSideOfTheScreen = screenMiddle > normalizedCursorYPos * tabCameraPositioner.GetActualResolutionWidth();
    if (cursorWouldBeOnTheRightSideOfTheScreen)
    {
      float screenWidth = normalizedCursorYPos * tabCameraPositioner.GetActualResolutionWidth();
      return screenLeftEdgePositionX + screenWidth;
    }

    return screenLeftEdgePositionX + normalizedCursorYPos * tabCameraPositioner.GetActualResolutionWidth();
  }

  /// <summary>
  /// Reads the start from the anchored X of the measure line root.
  /// </summary>
  public float GetEditorContentStartPointX()
  {
    return measureLineRoot.GetComponent<RectTransform>().anchoredPosition.x;
  }

  public bool IsScrollingEnabled { get; set; }

  /// <summary>
  /// Part-marker edit mode and fading as the tab editor sets them before a redraw. The measure
  /// lines this controller draws (TabBackgroundLine) carry no part markers, so nothing reads them.
  /// </summary>
  public bool IsInPartMarkersEditMode { get; set; }
  public bool IsPartMarkersFaded { get; set; }

  /// <summary>
  /// Hands the marquee to its own resize method along with the new position and size.
  /// </summary>
  public void ResizeMarquee(MarqueeSelection marquee, Vector2 localPos, Vector2 marqueeSize)
  {
    marquee.ResizeMarquee(marquee, localPos, marqueeSize);
  }

  /// <summary>
  /// Spawn a selection marquee for drag selection.
  /// </summary>
  /// <param name="localPos">Transform to spawn the marquee at</param>
  /// <returns>MarqueSelection used for the TabEditor to update the visual marquee</returns>
  public MarqueeSelection CreateMarquee(Vector2 localPos, MarqueeSelection marqueePrefab, TabEditorCanvas canvas)
  {
    // The marquee starts as a 10 × 10 rect under the root at the given local point, and callers
    // grow it with ResizeMarquee.
    MarqueeSelection marquee = Instantiate(marqueePrefab);
    marquee.name = "MarqueeSelection";
    marquee.transform.SetParent(notationObjectRoot.transform);
    marquee.transform.localScale = Vector3.one;
    marquee.transform.localPosition = new Vector3(localPos.x, localPos.y);
    marquee.GetComponent<RectTransform>().sizeDelta = new Vector2(10, 10);

    return marquee;
  }

  /// <summary>
  /// Each preview is a new object under clipboardRoot, drawn as a ghost, and stays until
  /// ClearGhostPasteClipboard runs.
  /// </summary>
  public void CreateGhostPasteTabEvents(List<TabEvent> renderingEvents)
  {
    foreach (var e in renderingEvents)
    {
      var editorTabEvent = CreateClipboardEditorTabEvent(e);
      editorTabEvent.ShowAsGhostEvent(true);
    }
  }

  public void ClearGhostPasteClipboard()
  {
    foreach (Transform child in clipboardRoot)
    {
      Destroy(child.gameObject);
    }
  }

  /// <summary>
  /// Get a list of editor tab events that intersect with a marquee
  /// </summary>
  /// <param name="marquee">Rect to get colliding rects from</param>
  /// <returns>List of rects that intersect marquee being checked</returns>
  public List<EditorTabEvent> GetTabEventsIntersectingWithMarquee(RectTransform marquee)
  {
    // Skips inactive children; bounds that merely touch the marquee count as hits, as in
    // AreRectsIntersecting.
    List<EditorTabEvent> intersectingEditorTabEvents = new List<EditorTabEvent>();
    foreach (Transform child in tabEventRoot)
    {
      bool isIntersecting = (child.gameObject.activeInHierarchy &&
        AreRectsIntersecting(marquee, child.GetComponent<RectTransform>()));
      if (isIntersecting)
      {
        intersectingEditorTabEvents.Add(child.GetComponent<EditorTabEvent>());
      }
    }

    return intersectingEditorTabEvents;
  }

  /// <summary>
  /// Deletes the event from the score and then pools its view; editor events receive this method as
  /// their remove callback.
  /// </summary>
  public void RemoveEditorTabEvent(EditorTabEvent editorTabEvent)
  {
    musicScoreTab.Remove(editorTabEvent.parentTabEvent);
    editorObjectPool.InsertEditorTabEventToPool(editorTabEvent);
  }

  /// <summary>
  /// Routes a line to the measure pool or the grid pool by its IsMeasure flag.
  /// </summary>
  private void RemoveBackgroundLine(TabBackgroundLine backgroundLine)
  {
    if (backgroundLine.IsMeasure)
    {
      editorObjectPool.InsertMeasureLineToPool(backgroundLine);
    }
    else
    {
      editorObjectPool.InsertGridLineToPool(backgroundLine);
    }
  }

  /// <summary>
  /// Takes an object from the pool and sets X from the onset tick, Y from the center of the strings
  /// the event covers, width from its duration and height from its note count. The event counts as
  /// a chord only with more than one note and a harmony, so a two-note event without a harmony is
  /// drawn as a single note.
  /// </summary>
  public EditorTabEvent RenderEditorTabEvent(TabEvent tabEvent)
  {
    EditorTabEvent instance = editorObjectPool.GetEditorTabEventFromPool();
    instance.InjectDependencies(coordsToStringIndexMapper, coordsToExerciseTimeConverter, RemoveEditorTabEvent);
    instance.parentTabEvent = tabEvent;
    var position = new Vector3();
    position.x = coordsToExerciseTimeConverter.GetEditorContentXPositionFromTick(tabEvent.OnsetTick);
    position.y = instance.GetCenterPositionBasedOnStrings();
    instance.gameObject.transform.localPosition = position;

    int durationInTicks = tabEvent.Duration;
    float width = coordsToExerciseTimeConverter.GetWidthFromTicks(durationInTicks);
    float height = coordsToStringIndexMapper.GetTotalHeight(tabEvent.Frets.Notes.Count);

    instance.NoteWidth = width;
    instance.NoteHeight = height;
    EditorTabEvent.EventType eventType = tabEvent.Frets.Notes.Count > 1 && tabEvent.Frets.Harmony != null ? EditorTabEvent.EventType.Chord : EditorTabEvent.EventType.SingleNote;
    instance.SetType(eventType);

    if (eventType == EditorTabEvent.EventType.Chord)
    {
      instance.ApplyChordColors(false);
    }
    else
    {
      instance.ApplySingleNoteColors();
    }

    return instance;
  }

  /// <summary>
  /// Uses the same layout as RenderEditorTabEvent, but the object is freshly instantiated, parented
  /// to clipboardRoot and given no remove callback, so it never returns to the pool.
  /// </summary>
  public EditorTabEvent CreateClipboardEditorTabEvent(TabEvent tabEvent)
  {
    var instance = editorObjectPool.InstantiateAndSetupEditorTabEvent();
    instance.gameObject.SetActive(true);
    instance.InjectDependencies(coordsToStringIndexMapper, coordsToExerciseTimeConverter, null);
    instance.transform.SetParent(clipboardRoot);
    instance.parentTabEvent = tabEvent;
    var position = new Vector3();
    position.x = coordsToExerciseTimeConverter.GetEditorContentXPositionFromTick(tabEvent.OnsetTick);
    position.y = instance.GetCenterPositionBasedOnStrings();
    instance.gameObject.transform.localPosition = position;

    int durationInTicks = tabEvent.Duration;
    float width = coordsToExerciseTimeConverter.GetWidthFromTicks(durationInTicks);
    float height = coordsToStringIndexMapper.GetTotalHeight(tabEvent.Frets.Notes.Count);

    instance.NoteWidth = width;
    instance.NoteHeight = height;
    EditorTabEvent.EventType eventType = tabEvent.Frets.Notes.Count > 1 && tabEvent.Frets.Harmony != null ? EditorTabEvent.EventType.Chord : EditorTabEvent.EventType.SingleNote;
    instance.SetType(eventType);

    if (eventType == EditorTabEvent.EventType.Chord)
    {
      instance.ApplyChordColors(false);
    }
    else
    {
      instance.ApplySingleNoteColors();
    }

    return instance;
  }

  /// <summary>
  /// Resets a pooled line to plain measure styling: odd-measure stripe at 100 × 900, normal line
  /// color, and range markers off. AddLastMeasureObjects overrides these afterwards for the end
  /// line.
  /// </summary>
  public TabBackgroundLine CreateMeasureLine(int tick, int durationInTicks,
    CoordsToExerciseTimeConverter coordsToExerciseTimeConverter, TabMeasure tabMeasure,
    string nameExtension = "", bool isAnimated = false)
  {
    var instance = editorObjectPool.GetMeasureLineFromPool();
    instance.InjectDependencies(coordsToExerciseTimeConverter, tabMeasure, RemoveBackgroundLine);
    instance.name = "TabMeasureLine";
    instance.name += nameExtension;
    instance.transform.SetParent(measureLineRoot.transform);
    if (isAnimated)
    {
      instance.transform.localScale = Vector3.zero;
      instance.transform.DOScale(1, openTweenTime);
    }
    else
    {
      instance.transform.localScale = Vector3.one;
    }
    var localPos = new Vector3();
    localPos.x = coordsToExerciseTimeConverter.GetEditorContentXPositionFromTick(tick);
    instance.transform.localPosition = localPos;

    instance.backgroundStripe.color = instance.unEvenMeasureColor;
    instance.backgroundStripe.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 900);
    instance.GetComponent<Image>().color = instance.normalMeasureLineColor;
    instance.onsetTick = tick;
    instance.durationTicks = durationInTicks;

    // Turn off range markers by default
    instance.exerciseRangeMarker1.gameObject.SetActive(false);
    instance.exerciseRangeMarker2.gameObject.SetActive(false);

    // Flags the line so that RemoveBackgroundLine pools it as a measure line.
    instance.IsMeasure = true;
    return instance;
  }

  /// <summary>
  /// Create a sequence of ghost measures at the end of the music, spaced out by the given number of divisions
  /// </summary>
  /// <param name="tick">tick to start spawning measures at</param>
  /// <param name="durationInTicks">number of ticks to start measure lines apart from each other</param>
  /// <param name="ticksPerGridDivision">number of ticks per grid division</param>
  public void CreateGhostMeasureAtEnd(int tick, int durationInTicks, int ticksPerGridDivision)
  {
    addMeasuresPopup.ShowReleaseToAddElements();
    MoveEndRangeMarkersOneMeasureLater();
    // Places the ghost measure line one measure after tick, and the grid lines fill that measure
    // from tick on. With tick 7680, 1920 ticks per measure and 480 per division, the measure line
    // lands at 9600 and the grid lines at 8160, 8640 and 9120.
    CreateMeasureLine(tick + durationInTicks, durationInTicks, coordsToExerciseTimeConverter, null, "_GHOST", true);
    int gridLinesPerMeasure = durationInTicks / ticksPerGridDivision;
    for (int i = 1; i < gridLinesPerMeasure; i++)
    {
      RenderGridLine(tick + i * ticksPerGridDivision, null, coordsToExerciseTimeConverter, "_GHOST", i, true);
    }
  }

  /* Remove ghost measures */
  public void RemoveGhostMeasure(int tick)
  {
    // Puts the markers back at the end line, then pools every child whose name contains "GHOST",
    // walking backwards as MoveMeasureLinesToPool does.
    addMeasuresPopup.ShowPullToAddElements();
    ResetActiveEndRangeMarkers();
    for (int i = measureLineRoot.childCount - 1; i >= 0; i--)
    {
      if (measureLineRoot.GetChild(i).name.Contains("GHOST"))
      {
        editorObjectPool.InsertMeasureLineToPool(measureLineRoot.GetChild(i).GetComponent<TabBackgroundLine>());
      }
    }

    for (int i = gridLineRoot.childCount - 1; i >= 0; i--)
    {
      if (gridLineRoot.GetChild(i).name.Contains("GHOST"))
      {
        editorObjectPool.InsertGridLineToPool(gridLineRoot.GetChild(i).GetComponent<TabBackgroundLine>());
      }
    }
  }

  /// <summary>
  /// Instantiates bar items fresh rather than taking them from the pool, with a fixed height of
  /// 360.
  /// </summary>
  private BarEditItem CreateBarEditItem(Vector3 localPosition, int onsetTick, int durationTicks, string nameExtension = "",
    bool isAnimated = false)
  {
    var instance = Instantiate(barEditItemPrefab);
    instance.name = barEditItemPrefab.name;
    instance.name += nameExtension;
    instance.transform.SetParent(barEditRoot.transform);
    if (isAnimated)
    {
      instance.transform.localScale = Vector3.zero;
      instance.transform.DOScale(1, openTweenTime);
    }
    else
    {
      instance.transform.localScale = Vector3.one;
    }

    instance.transform.localPosition = localPosition;

    instance.OnsetTick = onsetTick;
    instance.DurationTicks = durationTicks;
    float itemWidth = coordsToExerciseTimeConverter.GetWidthFromTicks(durationTicks);
    instance.SetItemSize(new Vector2(itemWidth, 360));
    return instance;
  }

  /// <summary>
  /// Move the end range markers of the closing measure line one measure further.
  /// </summary>
  private void MoveEndRangeMarkersOneMeasureLater()
  {
    // Finds the end line as the first active measure line with no parent measure and returns
    // quietly if none is shown. Its markers animate over openTweenTime to one measure width and to
    // one measure width plus SpacingBetweenRangeMarkers.
    var visibleMeasureLines = GetActiveMeasureLines()
      .Where(x => x.ParentTabMeasure == null).ToList();
    if (visibleMeasureLines == null || visibleMeasureLines.Count <= 0)
    {
      return;
    }

    var endMeasure = visibleMeasureLines.First();
    float widthOfOneMeasure = coordsToExerciseTimeConverter.GetWidthOfOneMeasure();
    var newMarkerPosition =
      endMeasure.exerciseRangeMarker1.GetComponent<RectTransform>().anchoredPosition;
    newMarkerPosition.x = widthOfOneMeasure;

    endMeasure.exerciseRangeMarker1.GetComponent<RectTransform>().DOAnchorPos(
      newMarkerPosition, openTweenTime);
    newMarkerPosition =
      endMeasure.exerciseRangeMarker2.GetComponent<RectTransform>().anchoredPosition;
    newMarkerPosition.x = widthOfOneMeasure + SpacingBetweenRangeMarkers;
    endMeasure.exerciseRangeMarker2.GetComponent<RectTransform>().DOAnchorPos(
      newMarkerPosition, openTweenTime);
  }

  /// <summary>
  /// Remove the end range markers.
  /// </summary>
  private void RemoveEndRangeMarkers()
  {
    // Pools the whole end line, not just its markers.
    var visibleMeasureLines = GetActiveMeasureLines()
      .Where(x => x.ParentTabMeasure == null).ToList();
    if (visibleMeasureLines == null || visibleMeasureLines.Count <= 0)
    {
      return;
    }

    var endMeasure = visibleMeasureLines.First();
    editorObjectPool.InsertMeasureLineToPool(endMeasure);
  }

  private void ResetActiveEndRangeMarkers()
  {
    // Affects every active line whose first marker is active and enabled. The first marker slides
    // back to X 0, and the second to the width of a quarter of ticks per quarter (120 ticks at 480
    // per quarter) rather than to SpacingBetweenRangeMarkers.
    var visibleMeasureLines = GetActiveMeasureLines()
      .Where(x => x.exerciseRangeMarker1.isActiveAndEnabled).ToList();
    foreach (var endMeasure in visibleMeasureLines)
    {
      var newMarkerPosition =
        endMeasure.exerciseRangeMarker1.GetComponent<RectTransform>().anchoredPosition;
      newMarkerPosition.x = 0;
      endMeasure.exerciseRangeMarker1.GetComponent<RectTransform>().DOAnchorPos(
        newMarkerPosition, openTweenTime);
      float tickWidth = coordsToExerciseTimeConverter.
        GetWidthFromTicks(TabEditorCanvas.Instance.GetTicksPerQuarter() / 4f);
      newMarkerPosition =
      endMeasure.exerciseRangeMarker2.GetComponent<RectTransform>().anchoredPosition;
      newMarkerPosition.x = 0 + tickWidth;
      endMeasure.exerciseRangeMarker2.GetComponent<RectTransform>().DOAnchorPos(
        newMarkerPosition, openTweenTime);
    }
  }

  /// <summary>
  /// Does not pool existing grid lines, so earlier lines stay unless they are pooled beforehand.
  /// </summary>
  public void ReRenderVisibleGridLines(int ticksPerGridDivision)
  {
    RenderGridLines(GetMeasuresWhichShouldBeRendered(musicScoreTab),
      musicScoreTab.TicksPerQuarter, ticksPerGridDivision);
  }

  /// <summary>
  /// Spawn All the TabEvents based on the Entire TabEvents List
  /// </summary>
  /// <param name="tabEvents">List containing TabEvents that should be spawned</param>
  public List<EditorTabEvent> RenderEditorTabEvents(List<TabEvent> tabEvents)
  {
    // Applies no window filtering: every event in the list gets a pooled object.
    var editorEvents = new List<EditorTabEvent>();
    foreach (var tabEvent in tabEvents)
    {
      EditorTabEvent eTabEvent = RenderEditorTabEvent(tabEvent);
      editorEvents.Add(eTabEvent);
    }

    return editorEvents;
  }

  /// <summary>
  /// Initializes the add measures popup that appears at the end of the tab event root
  /// </summary>
  public void CreateAddMeasuresPopup()
  {
    // Places the popup 50 units after the content end and directly after the grid lines in sibling
    // order, so later siblings draw over it.
    addMeasuresPopup = Instantiate(addMeasuresPopupPrefab);
    addMeasuresPopup.gameObject.name = addMeasuresPopupPrefab.name;
    addMeasuresPopup.gameObject.transform.SetParent(notationObjectRoot.transform);
    addMeasuresPopup.gameObject.transform.localScale = Vector3.one;
    float width = coordsToExerciseTimeConverter.GetEditorContentEndXPosition();
    addMeasuresPopup.gameObject.transform.localPosition = new Vector3(width + 50, 0, 0);
    addMeasuresPopup.transform.SetSiblingIndex(gridLineRoot.GetSiblingIndex() + 1);
  }

  /// <summary>
  /// Creates a fret selection popup at the location of a fret event to be edited.
  /// Parents the popup to the rect transform provided and finally links it to the
  /// editor event.
  /// </summary>
  /// <param name="editorTabEvent"></param>
  /// <param name="popupParent"></param>
  public void OpenFretSelectionPopup(EditorTabEvent editorTabEvent, RectTransform popupParent)
  {
    // Moves the event to last sibling so it draws above its neighbours. The popup grows from zero
    // scale with an InBounce ease and rises by three string widths, both over openTweenTime.
    var fretSelectionPopup = Instantiate(fretSelectionPopupPrefab);
    fretSelectionPopup.gameObject.name = fretSelectionPopupPrefab.name;
    fretSelectionPopup.gameObject.transform.SetParent(popupParent);
    editorTabEvent.transform.SetAsLastSibling();
    fretSelectionPopup.gameObject.transform.localScale = Vector3.zero;
    var fretSelectionPopupRect = fretSelectionPopup.GetComponent<RectTransform>();
    fretSelectionPopupRect.PositionWithAnchorsRelativeTo(editorTabEvent.GetComponent<RectTransform>(), GetComponentInParent<Canvas>());
    editorTabEvent.SetAttachedPropertySelectionPopup(fretSelectionPopup);
    fretSelectionPopup.SetParentEditorTabEvent(editorTabEvent);
    fretSelectionPopup.InitializeFretButtons(editorTabEvent);
    fretSelectionPopup.gameObject.transform.DOScale(1, openTweenTime).SetEase(Ease.InBounce);
    fretSelectionPopupRect.DOLocalMoveY(fretSelectionPopupRect.localPosition.y + 3 * coordsToStringIndexMapper.GetWidthOfOneString(),
      openTweenTime);
  }

  /// <summary>
  /// Creates a chord selection popup at the location of a chord event to be edited.
  /// Parents the popup to the rect transform provided and finally links it to the
  /// editor event.
  /// </summary>
  /// <param name="editorTabEvent"></param>
  /// <param name="popupParent"></param>
  public void OpenChordSelectionPopup(EditorTabEvent editorTabEvent, RectTransform popupParent)
  {
    // Opens at full scale without animation, and preselects a chord only when the event already
    // has a chord kind other than None.
    var chordSelectionPopup = Instantiate(chordSelectionPopupPrefab);
    chordSelectionPopup.gameObject.name = chordSelectionPopupPrefab.name;
    chordSelectionPopup.SetInstrument(ProfileManager.CurrentInstrument);
    chordSelectionPopup.gameObject.transform.SetParent(popupParent);
    editorTabEvent.transform.SetAsLastSibling();
    chordSelectionPopup.gameObject.transform.localScale = Vector3.one;
    var popupRect = chordSelectionPopup.GetComponent<RectTransform>();
    popupRect.PositionWithAnchorsRelativeTo(editorTabEvent.GetComponent<RectTransform>(), GetComponentInParent<Canvas>());
    editorTabEvent.SetAttachedPropertySelectionPopup(chordSelectionPopup);
    chordSelectionPopup.SetParentEditorTabEvent(editorTabEvent);
    if (editorTabEvent.ChordType != MusicXMLUtils.Structure.KindValue.None)
    {
      chordSelectionPopup.SetPreSelectedChord(editorTabEvent);
    }
  }

  public PasteSelectionPopup OpenPasteSelectionPopup(int tickStartPoint, RectTransform popupParent)
  {
    // Positions the popup at the tick's X and a fixed Y of 280, relative to this root's rect.
    var pasteSelectionPopup = Instantiate(pasteSelectionPopupPrefab);
    pasteSelectionPopup.GetComponent<PasteSelectionPopup>().InjectDependencies(coordsToExerciseTimeConverter);
    pasteSelectionPopup.name = pasteSelectionPopupPrefab.name;

    pasteSelectionPopup.transform.SetParent(popupParent);
    pasteSelectionPopup.transform.localScale = Vector3.one;
    var popupPos = new Vector2(coordsToExerciseTimeConverter.GetEditorContentXPositionFromTick(tickStartPoint), 280);
    var pasteSelectionRect = pasteSelectionPopup.GetComponent<RectTransform>();
    pasteSelectionRect.PositionWithAnchorsRelativeTo(GetComponent<RectTransform>(), GetComponentInParent<Canvas>(), popupPos);
    return pasteSelectionPopup.GetComponent<PasteSelectionPopup>();
  }

  public GroupSelectionPopup OpenGroupSelectionPopup(int tickStartPoint, RectTransform popupParent, Action deleteAction)
  {
    // Uses the same placement as the paste popup and hands deleteAction to the popup.
    var groupSelectionPopup = Instantiate(groupSelectionPopupPrefab);
    groupSelectionPopup.name = groupSelectionPopupPrefab.name;
    groupSelectionPopup.transform.SetParent(popupParent);
    groupSelectionPopup.transform.localScale = Vector3.one;
    var popupPos = new Vector2(coordsToExerciseTimeConverter.GetEditorContentXPositionFromTick(tickStartPoint), 280);
    var groupSelectionRect = groupSelectionPopup.GetComponent<RectTransform>();
    groupSelectionRect.PositionWithAnchorsRelativeTo(GetComponent<RectTransform>(), GetComponentInParent<Canvas>(), popupPos);
    groupSelectionPopup.InjectDependencies(deleteAction);
    return groupSelectionPopup.GetComponent<GroupSelectionPopup>();
  }

  /// <summary>
  /// Asks only active editor events to close their popups; pooled ones are not asked.
  /// </summary>
  public void ClosePopups()
  {
    foreach (var activeEditorTabEvent in GetActiveEditorTabEvents())
    {
      activeEditorTabEvent.ClosePropertySelectionPopupIfOpen();
    }
  }

  /// <summary>
  /// The rendering can take a long time, we need to wait until all lines are rendered before we can layout the visual
  /// waveform lines.
  /// </summary>
  /// <param name="sender"></param>
  /// <param name="args"></param>
  public void OnRenderProcessFinished(object sender, EventArgs args)
  {
    // Ignores surplus calls, so the counter never drops below zero.
    if (renderProcessCounter < 1)
    {
      return;
    }
    renderProcessCounter -= 1;
    // Check if render process is finished
    if (renderProcessCounter == 0 && RenderingFinished != null && gameObject != null)
    {
      // Starts the delayed check once the last open pass has closed; RenderingFinished fires from
      // there only if the counter is still zero after the delay.
      StopCoroutine(CompleteRenderProcessCoroutine());
      StartCoroutine(CompleteRenderProcessCoroutine());
    }
  }

  #endregion
}
