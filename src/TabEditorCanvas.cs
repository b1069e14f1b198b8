/*
 * Hosts the tab editing canvas: it owns the current MusicScoreTab and connects it to the notation,
 * background, camera and waveform controllers. It turns user actions (taps, marquee selection,
 * ghost paste, bar edits, zooming, playback scrolling) into score edits followed by redraws. Awake
 * builds the coordinate and time converters and the string-index mapper and hands them to the
 * other controllers. Assigning the private musicScoreTab property pushes the score to the mapper,
 * the converter and the notation controller, so they all work on one score. The score must
 * therefore be set after Awake, normally through InitializeMusicScoreTab, and most edit methods
 * dereference it without a null check. Waveform redraws are counted in renderProcessCounter and
 * cleared after a short delay, which together drive IsRendering.
 */
using UnityEngine;
using Zenject;
using System.Collections.Generic;
using Privaren.Analysis;
using Drasaren.WelEvaluator;
using System;
using System.Collections;
using MusicScore;
using MusicXMLUtils.Structure;
using Drasaren.VectorToolsAPI;
using UnityEngine.EventSystems;
using MusicXMLUtils;
using UnityEngine.UI;
using Privaren;
using System.Linq;

/// <summary>
/// Single scene instance, reachable through the static Instance. It supplies tick, grid and zoom
/// information to the controllers it creates and receives their callbacks for content changes and
/// edits.
/// </summary>
public class TabEditorCanvas : MonoBehaviour, ITabEditorContentController, IEditMeasureSource
{
    /// <summary>
    /// Seconds to wait after the last pending waveform render finishes before isRendering is
    /// cleared. A render that starts during this wait keeps the flag set.
    /// </summary>
    private const float RenderProcessEventDelay = 0.5f;
    /// <summary>
    /// Viewport x fraction (one third of the width) where the playback marker is held while the
    /// view scrolls during playback.
    /// </summary>
    private const float PlaybackMarkerPositionRatioOfScreenWidth = 0.33333334f;
    /// <summary>
    /// Lower and upper bounds for WidthPerQuarter in canvas units. Zoom requests that would leave
    /// this range are ignored rather than clamped.
    /// </summary>
    private const float minZoomSize = 20f;
    private const float maxZoomSize = 600f;
    /// <summary>
    /// Set in Awake and cleared in OnDestroy. If more than one canvas wakes, the last one to wake
    /// is the one Instance returns.
    /// </summary>
    private static TabEditorCanvas instance;

    [SerializeField]
    private Camera tabEditorCanvasCamera;
    /// <summary>
    /// Camera x taken as a fraction of the tab end x and capped at 1. It is captured before a zoom
    /// redraw so the view can be put back at the same fraction of the rescaled tab.
    /// </summary>
    private float relativeCameraPosition;

    public delegate void EventHandlerBars(EventArgs e);
    /// <summary>
    /// Static multicast raised by TriggerBarEvent whenever measures are added, removed or re-timed.
    /// Listeners are never cleared here, so subscribers must detach themselves.
    /// </summary>
    public static EventHandlerBars BarsModified;

    public TabEventClipboard Clipboard { get { return clipboardBackingField; } }
    private TabEventClipboard clipboardBackingField;

    public GridDivision GridDivision { get { return gridDivision; } set { gridDivision = value; } }
    private GridDivision gridDivision;
    /// <summary>
    /// Grid step in ticks, worked out from the grid fraction and the score's ticks per quarter. For
    /// example, if GetAsFloat returns 0.5 and the score has 480 ticks per quarter, one division is
    /// 240 ticks. Every rounding and snapping helper divides by this value.
    /// </summary>
    public int TicksPerGridDivision
    {
        get { return Mathf.RoundToInt(GridDivision.GetAsFloat() * musicScoreTab.TicksPerQuarter); }
    }

    public float TempoInBPM { get; set; }

    public TimeSignature TimeSignature { get { return globalTimeSignature; } private set { globalTimeSignature = value; } }
    private TimeSignature globalTimeSignature;

    GroupSelectionPopup groupSelectionPopup;
    PlaybackMarker playbackMarker;

    [SerializeField]
    GameObject waveformVisualizerPrefab;
    [SerializeField]
    PlaybackMarker playbackMarkerPrefab;
    [SerializeField]
    BackgroundObjectController backgroundObjectController;
    [SerializeField]
    NotationObjectController notationObjectController;
    [SerializeField]
    TabCameraPositioner tabCameraPositioner;
    [SerializeField]
    HeadstockControls headstockControls;
    public CoordsToAudioAndExerciseTimeConverter CoordsToAudioAndExerciseTimeConverter;
    public CoordsToExerciseTimeConverter CoordsToExerciseTimeConverter;
    CoordsToStringIndexMapper coordsToStringIndexMapper;

    public StringTuning Tuning { get { return stringTuning; } set { stringTuning = value; OnTuningChange(); } }
    private StringTuning stringTuning;

    public Camera TabCamera { get { return tabEditorCanvasCamera; } }

    WaveformVisualizer waveformVisualizer;

    /// <summary>
    /// Reads the string count from the score's own tuning, not from the Tuning property, so it
    /// needs a score to be set.
    /// </summary>
    public int StringCount
    {
        get { var tuning = musicScoreTab.Tuning.OpenStringMidiNotes; return tuning.Length; }
    }

    MusicScore.MusicScoreTab musicScoreTabBackingField;
    /// <summary>
    /// The setter's propagation order matters: the mapper, the exercise-time converter and the
    /// notation controller all get the new score, so coordinate mapping and rendering stay
    /// consistent. Those objects are created in Awake, so assigning a score before Awake would
    /// dereference null.
    /// </summary>
    private MusicScore.MusicScoreTab musicScoreTab
    {
        get { return musicScoreTabBackingField; } 
        set
        { 
            musicScoreTabBackingField = value;
            coordsToStringIndexMapper.SetMusicScoreTab(value); 
            CoordsToExerciseTimeConverter.SetMusicScoreTab(value); 
            notationObjectController.UpdateMusicScoreTab(value);
        } 
    }

    public int GetTicksPerQuarter()
    {
        return musicScoreTab.TicksPerQuarter;
    }

    public float GetWidthPerQuarter()
    {
        return WidthPerQuarter;
    }

    /// <summary>
    /// Canvas width of one quarter note, 100 by default. The converters read it through the
    /// GetWidthPerQuarter callbacks, so changing it rescales every later tick and x-coordinate
    /// conversion. Only the zoom methods change it.
    /// </summary>
    public float WidthPerQuarter
    {
        get{ return widthPerQuarterBackingField; }
        set
        {
            if (value != widthPerQuarterBackingField)
            {
                widthPerQuarterBackingField = value;
            }
        }
    }
    private float widthPerQuarterBackingField = 100;

    /// <summary>
    /// Added to each pinch zoom amount to form the width multiplier. HandleZoomingEnded puts it
    /// back to 1.
    /// </summary>
    float accumulatedZoomRatioChange = 1.0f;

    public WaveformVisualizer WaveformVisualizer { get { return waveformVisualizer; } }

    public RectTransform PopupParentRectTransform { get; set; }

    /// <summary>
    /// isRendering is set by waveform and score redraws. renderProcessCounter counts waveform draws
    /// whose finish event has not yet arrived.
    /// </summary>
    bool isRendering = false;
    int renderProcessCounter = 0;
    /// <summary>
    /// Reports true while this canvas or the notation controller is rendering. If the controller is
    /// missing, only the local flag counts.
    /// </summary>
    public bool IsRendering
    {
        get
        {
            if (notationObjectController == null)
            {
                return isRendering;
            }

            return isRendering || notationObjectController.IsRendering;
        }
    }

    Instrument instrument = Instrument.Guitar;

    ISynth editorSynth;

    public static TabEditorCanvas Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// The order of steps matters. The converters are built first because the camera positioner,
    /// mapper, clipboard and notation controller all take them. The waveform visualizer is created
    /// only after the notation controller has its dependencies, because it is parented under
    /// NotationObjectRoot and placed at the content start x. The finish-event subscription follows
    /// InitWaveformVisualizer, because the visualizer does not exist before then. musicScoreTab is
    /// still null at this point; the score reaches these objects later through the property setter.
    /// </summary>
    public void Awake()
    {
        TempoInBPM = 120;
        globalTimeSignature = new TimeSignature (aNumerator: 4, aDenominator: 4);
        instance = this;
        // Lambdas are passed so that the exercise data and the current zoom width are read on
        // every conversion, not fixed at construction.
        CoordsToAudioAndExerciseTimeConverter = new CoordsToAudioAndExerciseTimeConverter(() => EditorUICanvas.Instance.ExerciseData, () => GetWidthPerQuarter());
        CoordsToExerciseTimeConverter = new CoordsToExerciseTimeConverter(musicScoreTab, () => GetWidthPerQuarter(), TimeSignature);
        tabCameraPositioner.InjectDependencies(
            camera: TabCamera,
            editorCanvasRect: GetComponent<RectTransform>(),
            converter: CoordsToExerciseTimeConverter,
            getXScale: GetXScale
        );
        coordsToStringIndexMapper = new CoordsToStringIndexMapper(musicScoreTab, notationObjectController);
        clipboardBackingField = new TabEventClipboard(this, coordsToStringIndexMapper, CoordsToExerciseTimeConverter);

        notationObjectController.InjectDependencies(
            coordsToExerciseTimeConverter: CoordsToExerciseTimeConverter,
            coordsToStringIndexMapper: coordsToStringIndexMapper,
            tabCameraPositioner: tabCameraPositioner,
            musicScoreTab: musicScoreTab,
            waveformRepositionCallback: RepositionWaveformAfterTabUpdate
            );

        InitWaveformVisualizer();
        CreatePlaybackMarker();

        EditorTabEvent.EditorTabEventSelected += HandleEditorTabEventSelected;
        waveformVisualizer.WaveformRenderingFinished += OnRenderProcessFinished;
    }

    /// <summary>
    /// Ignores finish events when nothing is pending or rendering has already ended, so the counter
    /// cannot go below zero. When the last pending render finishes, the delayed completion
    /// coroutine is started to clear isRendering.
    /// </summary>
    void OnRenderProcessFinished(object sender, EventArgs e)
    {
        if (renderProcessCounter < 1 || !isRendering)
        {
            return;
        }

        --renderProcessCounter;

        // Check after each rendering process if there are no longer new rendering processes.
        // All rendering processes needs to be finished before starting timers to prevent multiple coroutines being started.
        if (renderProcessCounter == 0)
        {
            StopCoroutine(CompleteRenderProcessCoroutine());
            // The coroutine checks the counter again after the delay, so a render that starts in
            // the meantime keeps isRendering true.
            StartCoroutine(CompleteRenderProcessCoroutine());
        }
    }

    /// <summary>
    /// Detaches from the static EditorTabEventSelected event so a destroyed canvas no longer
    /// receives selections. It also releases the synth created by PlayStringAndFret.
    /// </summary>
    public void OnDestroy()
    {
        waveformVisualizer.WaveformRenderingFinished -= OnRenderProcessFinished;
        Disposable.SafeDispose(ref editorSynth);
        EditorTabEvent.EditorTabEventSelected -= HandleEditorTabEventSelected;
        instance = null;
    }

    /// <summary>
    /// Every frame, the background is moved to the camera's anchored x so that it scrolls together
    /// with the notation.
    /// </summary>
    public void Update()
    {
        backgroundObjectController.MoveToXPos(tabCameraPositioner.CameraAnchoredPositionX);
    }

    public float GetXScale()
    {
        return XScale;
    }

    public float GetYScale()
    {
        return YScale;
    }

    /// <summary>
    /// A CanvasScaler with matchWidthOrHeight above 0.5 matches height, and then both scales use
    /// the reference height divided by the screen height. Otherwise both use the reference width
    /// divided by the screen width; for example, a 1920 reference on a 960 pixel wide screen gives
    /// 2. Each property defers to the other only in the opposite branch, so the mutual call ends
    /// after one step.
    /// </summary>
    public float XScale {
        get {
            var canvasScaler = GetComponent<CanvasScaler>();
            return DoesCanvasScalerMatchHeight(canvasScaler) ? YScale : canvasScaler.referenceResolution.x / Screen.width; 
        }
    }

    public float YScale
    {
        get {
            var canvasScaler = GetComponent<CanvasScaler>();
            return !DoesCanvasScalerMatchHeight(canvasScaler) ? XScale : canvasScaler.referenceResolution.y / Screen.height;
        }
    }

    static bool DoesCanvasScalerMatchHeight(CanvasScaler canvasScaler)
    {
        return canvasScaler.matchWidthOrHeight > 0.5f;
    }

    /// <summary>
    /// Ends a pinch or slider zoom. It resets the pinch multiplier and asks the UI canvas to redraw
    /// the waveform at the new scale.
    /// </summary>
    public void HandleZoomingEnded()
    {
        accumulatedZoomRatioChange = 1.0f;
        EditorUICanvas.Instance.RedrawWaveform(false);
    }

    public void TriggerBarEvent()
    {
        if (BarsModified != null)
        {
            BarsModified(EventArgs.Empty);
        }
    }

    /// <summary>
    /// Clears isRendering only if no new waveform render was counted during the wait.
    /// </summary>
    IEnumerator CompleteRenderProcessCoroutine()
    {
        yield return new WaitForSeconds(RenderProcessEventDelay);
        if (renderProcessCounter == 0)
        {
            isRendering = false;
        }
    }

    public void SetStringTuningTexts(List<string> headstockStringNames)
    {
        headstockControls.SetStringTuningTexts(headstockStringNames);
    }

    /// <summary>
    /// Instantiates the waveform under the notation root at unit scale and marks it non-editable.
    /// It is placed at the content start x and a fixed anchored y of 300. Its callbacks come from
    /// Instance, which Awake has already set to this object, and from the UI canvas. The start-up
    /// redraw handler is attached to the first measure-line render.
    /// </summary>
    void InitWaveformVisualizer()
    {
        var visualizerPrefabInstance = Instantiate(waveformVisualizerPrefab);
        visualizerPrefabInstance.name = waveformVisualizerPrefab.name;
        visualizerPrefabInstance.transform.SetParent(notationObjectController.NotationObjectRoot);
        visualizerPrefabInstance.transform.localScale = Vector3.one;
        notationObjectController.SetNotationObjectEditable(visualizerPrefabInstance.transform, isEditable: false);

        var anchoredPos = visualizerPrefabInstance.GetComponent<RectTransform>().anchoredPosition;
        anchoredPos.x = notationObjectController.GetEditorContentStartPointX();
        anchoredPos.y = 300;
        visualizerPrefabInstance.GetComponent<RectTransform>().anchoredPosition = anchoredPos;

        waveformVisualizer = visualizerPrefabInstance.GetComponent<WaveformVisualizer> ();
        waveformVisualizer.InjectDependencies(
            coordsToAudioAndExerciseTimeConverter: Instance.CoordsToAudioAndExerciseTimeConverter,
            scrollEventDetecter: Instance,
            viewingCamera: Instance.TabCamera,
            xScaleCallback: Instance.GetXScale,
            waveformMovedCallback: EditorUICanvas.Instance.ManualMoveAudioAlign,
            syncPointMovedCallback: EditorUICanvas.Instance.MoveSyncPointInTime,
            exitManualAlignModeCallback: EditorUICanvas.Instance.ExitManualAlignMode,
            updateAudioMoveAmountTextCallback: EditorUICanvas.Instance.SetAudioInfoTextMoveAmount);
        waveformVisualizer.GlobalTimeSignature = TimeSignature;

        notationObjectController.MeasureLineRenderingFinished += DrawWaveformOnEditorStartUp;
    }
		
    /// <summary>
    /// Returns false without counting anything when there is no visualizer. Otherwise it marks
    /// rendering and counts the draw before starting it, and OnRenderProcessFinished later removes
    /// the count. A null rough waveform falls back to the visualizer's mock-up pixel scale and
    /// amplitude function.
    /// </summary>
    public bool ReDrawWaveform(RoughWaveform roughWaveform, TimeSpan audioMoveDuration, bool isRealWaveformDrawn = false)
    {
        if (waveformVisualizer == null)
        {
            return false;
        }
        isRendering = true;
        renderProcessCounter++;
        if (roughWaveform != null)
        {
            return waveformVisualizer.DrawAudioFileWaveform(audioMoveDuration, WaveformVisualizer.PixelsPerQuarterNote, roughWaveform.GetApproximateWaveformAmplitudeAtTime, isRealWaveformDrawn);
        }
        else
        {
            return waveformVisualizer.DrawAudioFileWaveform(audioMoveDuration, WaveformVisualizer.MockupPixelsPerQuarterNote, WaveformVisualizer.MockupAmplitudeAtAudioTime, isRealWaveformDrawn);
        }
    }

    /// <summary>
    /// Detaches itself after running, so only the first measure-line render of the editor triggers
    /// this full waveform redraw.
    /// </summary>
    private void DrawWaveformOnEditorStartUp(object sender, EventArgs e)
    {
        EditorUICanvas.Instance.RedrawWaveform(true);
        notationObjectController.MeasureLineRenderingFinished -= DrawWaveformOnEditorStartUp;
    }

    public void ShowPlaybackMarker(bool visible)
    {
        if (visible)
        {
            playbackMarker.Show ();
        }
        else
        {
            playbackMarker.Hide ();
        }
    }

    /// <summary>
    /// The marker is parented under the notation root, so its local x shares the coordinate space
    /// of the converters used in ScrollAndMovePlaybackMarker.
    /// </summary>
    void CreatePlaybackMarker()
    {
        playbackMarker = Instantiate (playbackMarkerPrefab);
        playbackMarker.name = playbackMarkerPrefab.name;
        playbackMarker.transform.SetParent (notationObjectController.NotationObjectRoot);
        playbackMarker.transform.localScale = Vector3.one;
    }

    public void HandleBackgroundEventDetectorPointerDown(BaseEventData data)
    {
        backgroundObjectController.HandleBackgroundEventDetectorPointerDownForScrolling(data);
    }
    public void HandleBackgroundEventDetectorBeginDrag(BaseEventData data)
    {
        backgroundObjectController.HandleBackgroundEventDetectorOnBeginDrag(data);
    }

    public void HandleBackgroundEventDetectorOnDrag(BaseEventData data)
    {
        backgroundObjectController.HandleBackgroundEventDetectorOnDrag(data);
    }

    public void HandleBackgroundEventDetectorEndDrag(BaseEventData data)
    {
        backgroundObjectController.HandleBackgroundEventDetectorOnEndDrag(data);
    }

    /// <summary>
    /// Converts the tab's end x coordinate into audio time, which gives how long the tab lasts
    /// against the aligned audio.
    /// </summary>
    public TimeSpan GetTabLengthInAudioTime()
    {
        return CoordsToAudioAndExerciseTimeConverter.XCoordToAudioTime(CoordsToExerciseTimeConverter.GetTabEndXCoord());
    }

    public float GetScrollingPositionForCursorPlaybackStart()
    {
        return notationObjectController.GetScrollingPositionForCursorPlaybackStart(PlaybackMarkerPositionRatioOfScreenWidth);
    }

    /// <summary>
    /// Inserts the score events behind the given editor objects, replacing any they overlap, then
    /// redraws.
    /// </summary>
    public void InsertAndOverrideExistingNotes(List<EditorTabEvent> copiedEvents)
    {
        var tabEventsToInsert = copiedEvents.Select(editorTabEvent => editorTabEvent.parentTabEvent).ToList();
        musicScoreTab.InsertAndOverride(tabEventsToInsert);
        ReDraw();
    }

    /* Finalizes the process of copying the events to ghost clipboard */
    public void HandleGhostPasteStarted(int insertionPosition)
    {
        IsInPasteMode = true;

        var insertPositionTick = RoundToEditorGridDivision(insertionPosition);
        var popup = notationObjectController.OpenPasteSelectionPopup(insertPositionTick, PopupParentRectTransform);
        popup.ShowPasteButton(true);

        clipboardBackingField.SetPasteInsertionTick(insertPositionTick);
        notationObjectController.CreateGhostPasteTabEvents(Clipboard.GetEventsToPaste());
    }

    /// <summary>
    /// Leaves ghost paste but keeps the copied selection. If events are still selected, the group
    /// popup is reopened around their bounds.
    /// </summary>
    public void HandleBackFromGhostPaste()
    {
        IsInPasteMode = false;
        notationObjectController.ClearGhostPasteClipboard();

        // Check if there are copied events.
        if (clipboardBackingField.HasSelectedEvents)
        {
            groupSelectionPopup = notationObjectController.OpenGroupSelectionPopup(clipboardBackingField.GetSelectionBounds(), PopupParentRectTransform, this.HandleCopyButtonClicked);
        }
    }

    /// <summary>
    /// A long press on an event outside the current selection ends the paste flow and switches that
    /// event into edit mode. A long press on an event inside the selection does nothing here.
    /// </summary>
    public void HandleLongClickWhenClipboardNotEmpty(EditorTabEvent editorTabEvent)
    {
        // If long pressed event was not in the clipboard.
        if (!clipboardBackingField.GetSelectedEvents().Contains(editorTabEvent))
        {
            HandlePasteFlowEnded();
            editorTabEvent.ToggleEditMode();
        }
    }

    /// <summary>
    /// The group popup opens only when the marquee actually caught at least one event.
    /// </summary>
    public void HandleMarqueeSelection(RectTransform marqueeRectTransform)
    {
        clipboardBackingField.SelectEventsInMarquee(marqueeRectTransform);

        if (clipboardBackingField.HasSelectedEvents)
        {
            groupSelectionPopup = notationObjectController.OpenGroupSelectionPopup(clipboardBackingField.GetSelectionBounds(), PopupParentRectTransform, this.HandleCopyButtonClicked);
        }
    }

    /// <summary>
    /// Copies the selection into the clipboard, then plays the copied animation on each selected
    /// event.
    /// </summary>
    public void HandleCopyButtonClicked()
    {
        clipboardBackingField.CopySelectedEvents ();
        foreach (EditorTabEvent editorTabEvent in clipboardBackingField.GetSelectedEvents())
        {
            editorTabEvent.AnimateCopied();
        }
    }

    /// <summary>
    /// Does nothing when the clipboard is empty. Otherwise it inserts the clipboard's paste events,
    /// replacing overlapping ones, and redraws through the controller directly. It then ends the
    /// paste flow, which clears the copied events and the selection.
    /// </summary>
    public void PasteClipboardContents(int insertionPosition)
    {
        if (Clipboard.IsEmpty)
        {
            return;
        }

        musicScoreTab.InsertEventsAndOverride(clipboardBackingField.GetEventsToPaste());
        notationObjectController.ReDraw();

        backgroundObjectController.ClearMarquee();
        HandlePasteFlowEnded();
    }

    public void ClearMarquee()
    {
        backgroundObjectController.ClearMarquee ();
    }

    /// <summary>
    /// While in paste mode a background tap is ignored, so the ghost paste and its popup stay open.
    /// </summary>
    public void HandleBackgroundShortClick()
    {
        // If not in paste mode and trying to exit from paste mode.
        if (!isInPasteMode)
        {
            HandlePasteFlowEnded();
            CloseGroupSelectionPopup();
        }
    }

    public void CancelEventSelection()
    {
        clipboardBackingField.ClearSelection();
        CloseGroupSelectionPopup();
    }

    public void HandleOnDragStart()
    {
        CloseGroupSelectionPopup();
    }

    /// <summary>
    /// Matches bars to measures by start tick. The result follows score order, not selection order.
    /// A bar whose onset matches no measure start adds nothing, and duplicate bars do not duplicate
    /// measures.
    /// </summary>
    List<TabMeasure> GetRemovedMeasuresByEditItems(List<BarEditItem> bars)
    {
        List<int> removedStartIndexes = new List<int>();
        for (int i = 0; i < bars.Count; ++i)
        {
            removedStartIndexes.Add(bars[i].OnsetTick);
        }

        List<TabMeasure> removedMeasures = new List<TabMeasure>();
        foreach (TabMeasure measure in musicScoreTab.TabMeasures)
        {
            // Add measure to the end of the list if it has started on a tick contained in the removed start indexes.
            if (removedStartIndexes.Contains(measure.MeasureStartTick))
            {
                removedMeasures.Add(measure);
            }
        }

        return removedMeasures;
    }

    /// <summary>
    /// When fewer than four measures would be left, the measures are kept and only the events
    /// inside the selected measures are deleted. For example, with 5 measures and 2 selected, 3
    /// would remain, so only events are removed. Otherwise every selected measure except the one
    /// starting at tick 0 is removed. Both paths re-time the measures, redraw and raise
    /// BarsModified.
    /// </summary>
    public void RemoveSelectedMeasures()
    {
        bool removeAll = false;

        List<BarEditItem> selectedBars = notationObjectController.GetSelectedBars();
        List<TabMeasure> removedMeasures = GetRemovedMeasuresByEditItems(selectedBars);

        // Counts only matched measures, so selected bars that match no measure do not push the
        // score toward the events-only path.
        if (musicScoreTab.TabMeasures.Count - removedMeasures.Count < 4)
        {
            removeAll = true;
        }

        notationObjectController.ClearSelectedBars();

        if (removeAll)
        {
            List<TabEvent> bigChordsToBeDeleted = musicScoreTab.GetTabEventsInMeasureRange(removedMeasures);

            foreach (TabEvent tabEvent in bigChordsToBeDeleted)
            {
                musicScoreTab.Remove(tabEvent);
            }

            FinalizeMeasureUpdate(musicScoreTab, true);

            return;
        }
		
        foreach (TabMeasure measure in removedMeasures)
        {
            if (measure.MeasureStartTick == 0)
            {
                continue;
            }

            musicScoreTab.Remove(measure);
        }
		
        FinalizeMeasureUpdate(musicScoreTab, true);
    }


    /* Resets some states of the editor */
    public void HandlePasteFlowEnded()
    {
        notationObjectController.ClearGhostPasteClipboard();
        clipboardBackingField.ClearCopiedEvents();
        CancelEventSelection();
        IsInPasteMode = false;
    }

    /// <summary>
    /// togglerOrigin is passed through to the notation controller together with the popup parent.
    /// </summary>
    public void SetBarsEditMode(bool active, ActionWithGameObjectCallback togglerOrigin)
    {
        notationObjectController.SetBarsEditMode(active, togglerOrigin, PopupParentRectTransform);
    }

    /// <summary>
    /// The flag is read by the notation controller during redraw, so a redraw follows immediately.
    /// </summary>
    public void SetPartMarkersEditMode(bool active, ActionWithGameObjectCallback togglerOrigin)
    {
        notationObjectController.IsInPartMarkersEditMode = active;
        notationObjectController.ReDraw();
    }

    public void SetPartMarkersFaded(bool faded)
    {
        notationObjectController.IsPartMarkersFaded = faded;
        notationObjectController.ReDraw();
    }

    /// <summary>
    /// Closes open popups first, then switches the waveform's manual alignment and its editability
    /// on the notation root together.
    /// </summary>
    public void SetManualAlignEnabled(bool enabled)
    {
        notationObjectController.ClosePopups();
        waveformVisualizer.IsManualAlignEnabled = enabled;

        if (enabled)
        {
            // Move up and show.
            notationObjectController.SetNotationObjectEditable(waveformVisualizer.transform, isEditable: true);
        }
        else
        {
            // Move down and hide.
            notationObjectController.SetNotationObjectEditable(waveformVisualizer.transform, isEditable: false);
        }
    }

    /// <summary>
    /// Given to the notation controller in Awake, so the waveform's x follows the content start
    /// point after each tab update.
    /// </summary>
    private void RepositionWaveformAfterTabUpdate()
    {
        waveformVisualizer.SetPositionX(notationObjectController.GetEditorContentStartPointX());
    }

    private void UpdateTimeline()
    {
        TriggerBarEvent();
    }

    /// <summary>
    /// Scrolls the camera back to x = 0, the start of the content.
    /// </summary>
    public void SkipToBeginning()
    {
        tabCameraPositioner.SetScrollPositionX(0);
    }

    /// <summary>
    /// Playback disables manual scrolling and closes popups, because ScrollAndMovePlaybackMarker
    /// drives the camera while playing.
    /// </summary>
    public void TransitionUIToPlayingState()
    {
        notationObjectController.IsScrollingEnabled = false;
        notationObjectController.ClosePopups();
        ShowPlaybackMarker(true);
    }

    public void TransitionUIToStoppedState()
    {
        notationObjectController.IsScrollingEnabled = true;
        ShowPlaybackMarker(false);
    }

    /// <summary>
    /// Builds one note name per open string and sends them to the headstock controls. If the first
    /// and last names match, the first is lower-cased, so E A D G B E becomes e A D G B E. This
    /// needs at least one string, because index 0 is read.
    /// </summary>
    void OnTuningChange()
    {
        List<string> tuningList = new List<string>();
        foreach (var noteNumber in Tuning.OpenStringMidiNotes)
        {
            var openNotePitch = MusicScore.Utilities.GetPitchForMidiNote(noteNumber, true);
            string openNoteName = openNotePitch.GetNoteName(false);
            tuningList.Add(openNoteName);
        }
        // First string is lowercase when it has the same name as the last string.
        if (tuningList [0] == tuningList [tuningList.Count - 1]) {
            tuningList [0] = tuningList [0].ToLower ();
        }
        SetStringTuningTexts (tuningList);
    }

    /// <summary>
    /// Clearing the field after closing makes a second call a no-op.
    /// </summary>
    void CloseGroupSelectionPopup()
    {
        if (groupSelectionPopup != null)
        {
            groupSelectionPopup.ClosePopup();
            groupSelectionPopup = null;
        }
    }

    public bool ShouldShowLeftGradient()
    {
        return true;
    }

    /// <summary>
    /// The target x is half a measure before the start of the last measure. The right gradient
    /// shows until the screen's right edge passes it. For example, with 480 ticks per quarter and a
    /// last 4/4 measure starting at tick 7680, the target is the x of tick 6720.
    /// </summary>
    public bool ShouldShowRightGradient()
    {
        var lastMeasure = musicScoreTab.TabMeasures[musicScoreTab.TabMeasures.Count - 1];
        var startTick = lastMeasure.MeasureStartTick - (lastMeasure.GetMeasureDurationInTicks(musicScoreTab.TicksPerQuarter) / 2);
        var paddingAddedToLastMeasure = CoordsToExerciseTimeConverter.TickToXCoord(startTick);
        var screenRightEdgePositionX = tabCameraPositioner.GetScreenRightEdgePositionXFromScrollPositionX();
        var targetWidthReached = screenRightEdgePositionX > paddingAddedToLastMeasure;
        var shouldShowRightGradient = (!targetWidthReached);
        return shouldShowRightGradient;
    }

    public void SetMarqueeAllowed(bool marqueeAllowed)
    {
        backgroundObjectController.SetMarqueeAllowed(marqueeAllowed);
    }

    /// <summary>
    /// Scrolling cancels a selection only while the group popup is open.
    /// </summary>
    public void ExitCopyModeOnScroll()
    {
        if (groupSelectionPopup == null)
        {
            return;
        }

        CancelEventSelection();
    }

    public void ClosePopups()
    {
        notationObjectController.ClosePopups();
    }

    /// <summary>
    /// Places the marker at the x of the playback time, then measures its viewport x against one
    /// third of the width. If it is right of that point, the left edge moves right by the
    /// difference times the resolution width. For example, a marker at 0.5 on a 1920 wide view
    /// moves the view by about 320 units. If the marker has gone off the left side (viewport x
    /// below 0), the view resets to x = 0.
    /// </summary>
    public void ScrollAndMovePlaybackMarker(TimeSpan playbackTime)
    {
        var audioPlaybackSeconds = playbackTime.ToSeconds();

        var audioMoveDistance = CoordsToAudioAndExerciseTimeConverter.AudioTimeToXCoord(playbackTime);
        UIRectTransformUtility.SetLocalPositionX(playbackMarker.transform, audioMoveDistance);
        float leftEdgePositionX = tabCameraPositioner.GetScreenLeftEdgePositionXFromScrollPositionX();

        var screenWorldPosition = tabEditorCanvasCamera.WorldToViewportPoint(playbackMarker.gameObject.transform.position);

        // Distance between playback marker and required playback marker position in screen percent.
        var distancePlaybackMarkerAndReq = screenWorldPosition.x - PlaybackMarkerPositionRatioOfScreenWidth;

        if (distancePlaybackMarkerAndReq > 0)
        {
            // Playback marker on right side of required position.
            var newLeftEdgeX = leftEdgePositionX;
            float newWorldX_From_PlaybackMarkerToReq = distancePlaybackMarkerAndReq * tabCameraPositioner.GetActualResolutionWidth();
            newLeftEdgeX += newWorldX_From_PlaybackMarkerToReq;

            tabCameraPositioner.SetScrollPositionByScreenLeftEdgeX(newLeftEdgeX);
        }
        else if (distancePlaybackMarkerAndReq < -PlaybackMarkerPositionRatioOfScreenWidth)
        {
            // Reset position when when marker going out of the screen.
            // -1/3 is the same as PlaybackMarkerPositionRatioOfScreenWidth.
            tabCameraPositioner.SetScrollPositionX(0);
        }

        playbackMarker.SetPlaybackTime(audioPlaybackSeconds);
    }

    /// <summary>
    /// Scrolls so that the camera's x equals the x of the given audio time, without moving the
    /// playback marker.
    /// </summary>
    public void SetScrollPosition(TimeSpan audioPlayStatus)
    {
        var audioMoveDistance = CoordsToAudioAndExerciseTimeConverter.AudioTimeToXCoord(audioPlayStatus);
        tabCameraPositioner.SetScrollPositionX(audioMoveDistance);
    }

    public BackgroundObjectController GetBackGroundObjectController()
    {
        return backgroundObjectController;
    }

    /// <summary>
    /// Does nothing before a score is loaded. It sets isRendering without adding to
    /// renderProcessCounter.
    /// </summary>
    public void ReDraw()
    {
        if (musicScoreTab == null)
        {
            return;
        }

        isRendering = true;
        notationObjectController.ReDraw();
    }

    /// <summary>
    /// Swaps the score without the set-up steps of InitializeMusicScoreTab; it only triggers the
    /// setter's propagation.
    /// </summary>
    public void UpdateMusicScoreTab(MusicScore.MusicScoreTab TabScore)
    {
        this.musicScoreTab = TabScore;
    }

    /// <summary>
    /// The order of steps matters. The score is assigned first so the converters and controllers
    /// see it, and the grid is set to 1/8. Tempo comes from the first tempo change if there is one.
    /// The score is then normalised (part marker, split events) before the strings, add-measures
    /// popup and notation are rendered. The global time signature, converter and waveform are
    /// updated after rendering. The background controller is given its dependencies last.
    /// </summary>
    public void InitializeMusicScoreTab(MusicScore.MusicScoreTab musicScoreTab)
    {
        this.musicScoreTab = musicScoreTab;
        GridDivision = new GridDivision(nominator: 1, denominator: 8);

        if (musicScoreTab.TempoChanges != null && musicScoreTab.TempoChanges.Count > 0)
        {
            var tabScoreTempoInBPM = (float)musicScoreTab.TempoChanges[0].Item.BeatsPerMinute;
            TempoInBPM = tabScoreTempoInBPM;
            EditorUICanvas.Instance.SetUITempoInBpm(tabScoreTempoInBPM);
        }

        AddPartMarkerIfNotInFirstFourBars(musicScoreTab);

        instrument = TabEditorUtility.GetDominantMusicInstrumentType(musicScoreTab.MidiInstrument);
        SplitNonChordTabEventsWithMultipleFrets();
        notationObjectController.StringCount = musicScoreTab.Tuning.OpenStringMidiNotes.Length;
        notationObjectController.DrawTabStringLines();
        notationObjectController.CreateAddMeasuresPopup();
        notationObjectController.RenderMeasureAndGridLinesAndTabEvents(musicScoreTab, musicScoreTab.TicksPerQuarter);

        // Assume all time signatures are the same in global time signature to grid.
        if (musicScoreTab.TabMeasures.Count > 1 && musicScoreTab.TabMeasures[1] != null)
        {
            TimeSignature = musicScoreTab.TabMeasures[1].Time;
        }
        else if (musicScoreTab.TabMeasures.Count == 1 && musicScoreTab.TabMeasures[0] != null)
        {
            TimeSignature = musicScoreTab.TabMeasures[0].Time;
        }

        CoordsToExerciseTimeConverter.SetTimeSignature(globalTimeSignature);
        waveformVisualizer.GlobalTimeSignature = TimeSignature;
        // Going through the Tuning setter refreshes the headstock string names.
        Tuning = musicScoreTab.Tuning;
        backgroundObjectController.InjectDependencies(this,
            notationObjectController,
            tabCameraPositioner,
            CoordsToExerciseTimeConverter
            );
    }

    /// <summary>
    /// Looks at up to the first four measures for any non-empty rehearsal mark. If none has one,
    /// the first measure is labelled "Part 1". A score with no measures is left unchanged.
    /// </summary>
    private void AddPartMarkerIfNotInFirstFourBars(MusicScoreTab musicScoreTab)
    {
        var hasPartMarkerInFirstFourBars = false;

        for (var i = 0; i < 4; i++)
        {
            if (i >= musicScoreTab.TabMeasures.Count)
            {
                break;
            }

            var measure = musicScoreTab.TabMeasures[i];
            if (!string.IsNullOrEmpty(measure.RehearsalMark))
            {
                hasPartMarkerInFirstFourBars = true;
            }
        }

        // Score doesn't have parts marked in the first four bars, so mark the first bar.
        if (!hasPartMarkerInFirstFourBars && musicScoreTab.TabMeasures.Count > 0)
        {
            musicScoreTab.TabMeasures[0].RehearsalMark = "Part 1";
        }
    }

    /// <summary>
    /// Updates the global signature and the waveform, and optionally every measure. It then
    /// re-times the measures and adds measures until all events fit, before the lines are rebuilt.
    /// The converter gets the new signature only after the lines have been recreated.
    /// </summary>
    public void ChangeTimeSignature(TimeSignature newTimeSignature, bool updateAllMeasures)
    {
        TimeSignature = newTimeSignature;

        // Update waveform.
        waveformVisualizer.GlobalTimeSignature = TimeSignature;

        if (updateAllMeasures)
        {
            foreach (var measure in musicScoreTab.TabMeasures)
            {
                measure.Time = TimeSignature;
            }
        }

        musicScoreTab.UpdateMeasureStartTicks();
        musicScoreTab.AddMeasuresUntilTabEventsFit();
        notationObjectController.ReCreateMeasureAndGridLines(musicScoreTab, TicksPerGridDivision);

        CoordsToExerciseTimeConverter.SetTimeSignature(TimeSignature);
    }

    /// <summary>
    /// Rebuilds the grid lines only when a score is loaded. Existing lines go back to the pool and
    /// only the visible ones are drawn again at the current grid step.
    /// </summary>
    public void UpdateGrid()
    {
        if (musicScoreTab != null)
        {
            ReCreateGridLines();
        }
    }

    public bool HasScoreEvents ()
    {
        return musicScoreTab.TabEvents.Count > 0;
    }

    /* Removes all the TabEvents in the score. */
    public void RemoveScoreEvents(bool reDraw = true)
    {
        musicScoreTab.TabEvents.Clear();
        if (reDraw)
        {
            notationObjectController.ReDraw();
        }
    }

    public void SplitNonChordTabEventsWithMultipleFrets()
    {
        if (musicScoreTab != null)
        {
            musicScoreTab.SplitNonChordTabEventsWithMultipleFrets();
        }
    }

    /// <summary>
    /// Inserts a new measure with the global time signature at the active bar's onset. Nothing
    /// happens when no bar is active.
    /// </summary>
    public void InsertBar()
    {
        var bar = notationObjectController.GetActiveSelectedBar();

        if (bar == null)
        {
            return;
        }

        notationObjectController.ClearSelectedBars();

        // Update & render the measure lines.
        musicScoreTab.InsertNewMeasureOnTick(bar.OnsetTick, TimeSignature);

        FinalizeMeasureUpdate(musicScoreTab, true);
    }

    /// <summary>
    /// The ghost measure is removed first, while the current last measure still gives the end tick
    /// it was placed at. After the new measure is added, the start ticks are recomputed before the
    /// redraw.
    /// </summary>
    public void AddMeasureToEnd()
    {
        RemoveGhostMeasure();

        musicScoreTab.TabMeasures.Add(new TabMeasure(TimeSignature));
        musicScoreTab.UpdateMeasureStartTicks();
        notationObjectController.ReDraw();

        TriggerBarEvent();
    }

    /// <summary>
    /// Draws a preview measure right after the last one, sized like it and gridded at the current
    /// step.
    /// </summary>
    public void AddGhostMeasureAtEnd()
    {
        var ticksPerQuarter = GetTicksPerQuarter();
        var headMeasureEndTick = musicScoreTab.TabMeasures.Last().GetMeasureEndTick(ticksPerQuarter);
        var headMeasureDuration = musicScoreTab.TabMeasures.Last().GetMeasureDurationInTicks(ticksPerQuarter);
        notationObjectController.CreateGhostMeasureAtEnd(headMeasureEndTick, headMeasureDuration, TicksPerGridDivision);
    }

    public void RemoveGhostMeasure()
    {
        var headMeasureEndTick = musicScoreTab.TabMeasures.Last().GetMeasureEndTick(GetTicksPerQuarter());
        notationObjectController.RemoveGhostMeasure(headMeasureEndTick);
    }

    /// <summary>
    /// Sums each measure's length in quarter-note beats as numerator times 4 over denominator. For
    /// example, a 4/4 measure gives 4 and a 6/8 measure gives 3, so together they give 7. Returns 0
    /// when there is no score or no measure list.
    /// </summary>
    public float GetScoreLengthInBeats()
    {
        if (musicScoreTab == null || musicScoreTab.TabMeasures == null)
        {
            return 0f;
        }

        float scoreDurationBeats = 0f;

        for(int i=0; i< musicScoreTab.TabMeasures.Count; ++i)
        {
            TabMeasure measure = musicScoreTab.TabMeasures[i];
            scoreDurationBeats += measure.Time.Numerator * (4f / measure.Time.Denominator);
        }
        return scoreDurationBeats;
    }

    public void ReCreateMeasureAndGridLines()
    {
        notationObjectController.ReCreateMeasureAndGridLines(musicScoreTab, TicksPerGridDivision);
    }


    void ReCreateGridLines()
    {
        notationObjectController.MoveGridLinesToPool();
        notationObjectController.ReRenderVisibleGridLines(TicksPerGridDivision);
    }

    public MusicScore.MusicScoreTab GetCurrentMusicScoreTab()
    {
        return musicScoreTab;
    }

    /* Zooming action. */
    public float GetZoomRatio()
    {
        return (WidthPerQuarter - minZoomSize) / (maxZoomSize - minZoomSize);
    }

    /// <summary>
    /// The new width is (accumulated multiplier + zoom amount) times the current width. For
    /// example, with a multiplier of 1, an amount of 0.1 and a width of 100, the result is 110. If
    /// the result leaves the 20 to 600 range, nothing changes. After the redraw, the camera is put
    /// back at the same fraction of the new tab end x, so the part of the score in view stays
    /// roughly the same.
    /// </summary>
    public void ZoomAndRedrawNotationObjects(float zoomAmount, Vector2 zoomLocationInNotationObjectRootCoords)
    {
        /*
         * @zoomLocationInNotationObjectRootCoords is the coordinates the screen needs to zoom into in editor game object root coordinates - 
         * The UX Design assumes it as the coordinates of the playback marker and/or the finger location in between the index and thumb fingers.
         */
        var newWidth = (accumulatedZoomRatioChange + zoomAmount) * WidthPerQuarter;
        relativeCameraPosition = tabCameraPositioner.CameraAnchoredPositionX / CoordsToExerciseTimeConverter.GetTabEndXCoord();
        if (relativeCameraPosition > 1.0f)
            relativeCameraPosition = 1.0f;

        if (newWidth >= minZoomSize && newWidth <= maxZoomSize)
        {
            WidthPerQuarter = newWidth;
            notationObjectController.ReDraw();
            tabCameraPositioner.SetScrollPositionX(relativeCameraPosition * CoordsToExerciseTimeConverter.GetTabEndXCoord ());
        }
    }

    /// <summary>
    /// The slider value maps linearly from 20 to 600, so 0.5 gives 310. Values that would leave
    /// that range are ignored.
    /// </summary>
    public void ZoomWithSliderAndRedrawNotationObject(float zoomValue)
    {
        var newZoomFactor = minZoomSize + (zoomValue * (maxZoomSize - minZoomSize));
        relativeCameraPosition = tabCameraPositioner.CameraAnchoredPositionX / CoordsToExerciseTimeConverter.GetTabEndXCoord();
        if (relativeCameraPosition > 1.0f) {
            relativeCameraPosition = 1.0f;
        }
        if (newZoomFactor >= minZoomSize && newZoomFactor <= maxZoomSize)
        {
            WidthPerQuarter = newZoomFactor;
            notationObjectController.ReDraw();
            tabCameraPositioner.SetScrollPositionX(relativeCameraPosition * CoordsToExerciseTimeConverter.GetTabEndXCoord());
        }
    }

    public void ZoomWithSliderAndRedrawNotationObjectEnded()
    {
        HandleZoomingEnded();
    }

    /* Expects the parentTabEvent of the GhostTabEvents to be set correctly. */
    public bool IsGraphicallyOverlappingExistingTabEvents(EditorTabEvent editorTabEvent)
    {
        return IsGraphicallyOverlappingExistingTabEvents(new List<EditorTabEvent> { editorTabEvent });
    }

    /* Expects the parentTabEvent of the GhostTabEvents to be set correctly. */
    public bool IsGraphicallyOverlappingExistingTabEvents(List<EditorTabEvent> editorTabEvents)
    {
        List<TabEvent> copiedEventsParent = new List<TabEvent>();
        foreach (var editorTabEvent in editorTabEvents)
        {
            var onsetTick = RoundToEditorGridDivision(CoordsToExerciseTimeConverter.XCoordToTick(editorTabEvent.transform.localPosition.x));
            var durationTick = CoordsToExerciseTimeConverter.WidthToTicks(editorTabEvent.NoteWidth);
            var tabEvent = new TabEvent(onsetTick, durationTick, frets: new TabFrets((MusicScore.Harmony)null));

            if (editorTabEvent.IsSingleNote)
            {
                var note = new TabNote(new StringAndFret(GetClosestStringIndex(editorTabEvent.transform.localPosition), 0, false));
                tabEvent.Frets.Notes.Add(note);
            }
            else if (editorTabEvent.IsChordBlock)
            {
                int[] indexMinMax = GetGraphicalMinAndMaxStringIndex(editorTabEvent);
                for (var stringIndex = indexMinMax[0]; stringIndex <= indexMinMax[1]; stringIndex++)
                {
                    tabEvent.Frets.Notes.Add(new TabNote(new StringAndFret(stringIndex, 0, false)));
                }
            }

            copiedEventsParent.Add(tabEvent);
        }
        return notationObjectController.IsOverlappingExistingTabEvents(editorTabEvents, copiedEventsParent);
    }

    /// <summary>
    /// Insets the block's top and bottom by half a string spacing so that each edge samples a
    /// string's centre, and takes the string count as the block height over the spacing, rounded.
    /// If the top maps to index 0 or below, the range is rebuilt from 0. If instead the bottom
    /// reaches the last string, the range is anchored to the last string. For example, a 120 unit
    /// block with 40 unit spacing covers 3 strings, so a top at index 0 gives 0 to 2.
    /// </summary>
    int[] GetGraphicalMinAndMaxStringIndex(EditorTabEvent editorTabEvent)
    {
        var topPadding = coordsToStringIndexMapper.GetStringSpacing() / 2;
        var yPosTop = editorTabEvent.GetComponent<RectTransform>().anchoredPosition.y + editorTabEvent.NoteHeight / 2 - topPadding;
        var yPosBot = editorTabEvent.GetComponent<RectTransform>().anchoredPosition.y - editorTabEvent.NoteHeight / 2 + topPadding;
        int numStrings = Mathf.RoundToInt(editorTabEvent.NoteHeight / coordsToStringIndexMapper.GetStringSpacing());

        int stringIndexMin = GetClosestStringIndex(new Vector3(0, yPosTop));
        int stringIndexMax = GetClosestStringIndex(new Vector3(0, yPosBot));
        if (stringIndexMin <= 0)
        {
            stringIndexMin = 0;
            stringIndexMax = numStrings - 1;
        }
        else if (stringIndexMax >= StringCount - 1)
        {
            stringIndexMax = StringCount - 1;
            stringIndexMin = stringIndexMax - numStrings + 1;
        }
        var indexMinMax = new[] { stringIndexMin, stringIndexMax};
        return indexMinMax;
    }

    /*
     * Updates the onset of the given TabEvent (and its contained notes) based on the current
     * position of the EditorTabEvent  
     */
    public TabEvent UpdateTabEventOnset(TabEvent tabEvent, Transform EditorTabEventTransform)
    {
        var onset = CoordsToExerciseTimeConverter.XCoordToTick(EditorTabEventTransform.localPosition.x);
        // Round to selected grid division
        onset = RoundToEditorGridDivision(onset);
        tabEvent.OnsetTick = onset;
        return tabEvent;
    }

    /* Updates the duration of the given TabEvent (and its contained notes) based on the current EditorTabEvent width. */
    public TabEvent UpdateTabEventDuration(TabEvent tabEvent, float editorTabEventWidth)
    {
        var duration = (int)(editorTabEventWidth / WidthPerQuarter * musicScoreTab.TicksPerQuarter);
        // Round to selected grid division
        duration = RoundToEditorGridDivision(duration);

        if (duration > 0)
        {
            tabEvent.Duration = duration;
        }
        else
        {
            tabEvent.Duration = TicksPerGridDivision;
        }

        return tabEvent;
    }


    /* Updates the string index of the given TabstringAndFret based on the localPosition of the transform. */
    public StringAndFret UpdateNoteString(StringAndFret stringAndFret, Transform tabEventTransform)
    {
        stringAndFret.StringIndex = GetClosestStringIndex(tabEventTransform.localPosition);
        return stringAndFret;
    }

    /// <summary>
    /// Replaces the parent event's notes with a new list of open (fret 0) notes, one for each
    /// string in the block's covered range, and returns that list.
    /// </summary>
    public List<TabNote> UpdateNoteStringsUsingZeroFrets(List<TabNote> notes, EditorTabEvent editorTabEvent)
    {
        int[] indexMinMax = GetGraphicalMinAndMaxStringIndex(editorTabEvent);
        List<TabNote> updatedNotes = new List<TabNote>();
        for (var i = indexMinMax[0]; i <= indexMinMax[1]; i++)
        {
            TabNote note = new TabNote(new StringAndFret(i, 0, false));
            updatedNotes.Add(note);
        }
        editorTabEvent.parentTabEvent.Frets.Notes = updatedNotes;

        return updatedNotes;
    }

    /// <summary>
    /// Deselects active objects first, so the popup is the only thing being edited.
    /// </summary>
    public void OpenFretSelectionPopup(EditorTabEvent tabEvent)
    {
        DeselectActiveObjects();
        notationObjectController.OpenFretSelectionPopup(tabEvent, PopupParentRectTransform);
    }

    public void OpenChordSelectionPopup(EditorTabEvent tabEvent)
    {
        DeselectActiveObjects();
        notationObjectController.OpenChordSelectionPopup(tabEvent, PopupParentRectTransform);
    }

    /*
     * Creates a new ghost note on the zero fret on the position (onset,note)
     * Refreshes the TabEvents and returns the newly created tabevent and the 
     * notation object. 
     */
    public EditorTabEvent CreateNoteOnString(Vector2 anchoredPosition)
    {
        // Calculate the note onset based on the position and sync it with editor grid.
        var onset = CoordsToExerciseTimeConverter.XCoordToTick(anchoredPosition.x);
        var noteTabEvent = new TabEvent(onset, 0, frets: new TabFrets((MusicScore.Harmony)null));
        noteTabEvent.OnsetTick = FloorToEditorGridDivision(noteTabEvent.OnsetTick);

        var noteStringAndFret = new StringAndFret(stringIndex: 0, fret: 0, isMuted: false);
        noteStringAndFret.StringIndex = GetClosestStringIndex(new Vector3(0, anchoredPosition.y));
        noteTabEvent.Frets.Notes.Add(new TabNote(noteStringAndFret));

        musicScoreTab.InsertAndOverride(noteTabEvent);
        var editorTabEvent = notationObjectController.RenderEditorTabEvent(noteTabEvent);

        return editorTabEvent;
    }

    /// <summary>
    /// Places a chord detected in the backing track (on bass its root as the lowest possible
    /// single note): the audio start and end are mapped to score ticks and snapped to eighth
    /// notes. Estimates that start outside the score or have no length after snapping are
    /// skipped. Unless spilling is off, an event longer than its measure is split at the measure
    /// lines. FinalizeTranscriptionCreation redraws once all are placed.
    /// </summary>
    public void CreateChordOrNoteFromEstimation(TimeSpan estimationStartInAudio, TimeSpan estimationEndInAudio, MusicXMLUtils.Structure.Pitch rootPitch, KindValue chordType, bool allowMeasureSpilling = true)
    {
        int ticksPerQuarter = GetTicksPerQuarter();
        // Estimates are snapped to eighth notes whatever the editor grid is. With 480 ticks per
        // quarter this is 240, so a start at 528 ticks rounds to 480.
        int eighthNoteInTicks = musicScoreTab.TicksPerQuarter / 2;
        int startTick = RoundToTickDivision(AudioTimeToTick(estimationStartInAudio), eighthNoteInTicks);
        int endTick = RoundToTickDivision(AudioTimeToTick(estimationEndInAudio), eighthNoteInTicks);
        // Starts that are negative or at or beyond the end of the last measure are dropped.
        if (startTick < 0 || startTick >= musicScoreTab.TabMeasures.Last().GetMeasureEndTick(ticksPerQuarter))
        {
            return;
        }
        int duration = endTick - startTick;
        if (duration <= 0)
        {
            return;
        }

        // The measure is looked up from the start tick before the event is added. Its length is
        // the only measure length compared when deciding whether to split.
        var measure = musicScoreTab.TabMeasures[musicScoreTab.FindMeasureIndexForTick(startTick)];
        TabEvent tabEvent;
        if (instrument == Instrument.Bass)
        {
            tabEvent = musicScoreTab.AddLowestPossibleNote(startTick, duration, rootPitch);
        }
        else
        {
            var harmony = new MusicScore.Harmony(chordType, null, null) { RootPitch = rootPitch, BassPitch = rootPitch };
            tabEvent = musicScoreTab.AddCowboyChordEvent(startTick, duration, harmony);
        }

        // A null result from the add call is not split.
        if (tabEvent != null && allowMeasureSpilling && tabEvent.Duration > measure.GetMeasureDurationInTicks(ticksPerQuarter))
        {
            musicScoreTab.SplitTabEventByMeasures(tabEvent, eighthNoteInTicks);
        }
    }

    /// <summary>
    /// Audio time is converted to beats by the alignment converter, then to ticks, and rounded to
    /// the nearest tick.
    /// </summary>
    int AudioTimeToTick(TimeSpan audioTime)
    {
        return (int)Math.Round(CoordsToAudioAndExerciseTimeConverter.AudioTimeToBeats(audioTime) * musicScoreTab.TicksPerQuarter);
    }

    /// <summary>The x position of every measure's start, first measure first.</summary>
    public List<float> GetMeasureXPositions()
    {
        return (from measure in musicScoreTab.TabMeasures
                select CoordsToExerciseTimeConverter.TickToXCoord(measure.MeasureStartTick)).ToList();
    }

    /// <summary>
    /// Converts the last measure's start and end ticks through beats into audio time and returns
    /// the difference. This means it uses the audio alignment, not a fixed tempo.
    /// </summary>
    float GetLastMeasureLengthInSeconds()
    {
        var lastMeasure = musicScoreTab.TabMeasures.Last();
        var start = CoordsToAudioAndExerciseTimeConverter.BeatsToAudioTime(musicScoreTab.GetBeatsFromTick(lastMeasure.MeasureStartTick));
        var end = CoordsToAudioAndExerciseTimeConverter.BeatsToAudioTime(musicScoreTab.GetBeatsFromTick(lastMeasure.GetMeasureEndTick(GetTicksPerQuarter())));
        return (float)(end - start).TotalSeconds;
    }

    /// <summary>
    /// Adds empty measures at the end of the tab until it fits the audio wave form.
    /// </summary>
    public int AddScoreLength(float scoreLengthInSeconds, bool redraw = true)
    {
        // The last measure's length is used for every added measure.
        float measureLengthInSeconds = GetLastMeasureLengthInSeconds();
        // The seconds are rounded up to whole seconds, and that value is divided by the measure
        // length in seconds, rounded half away from zero. For example, 9.2 seconds becomes 10, and
        // with 2 second measures 5 measures are added. The bar event is raised even when redraw is
        // false, and the number added is returned.
        int desiredMeasuresCount = (int)Math.Ceiling(scoreLengthInSeconds);
        int lengthInMeasures = (int)Math.Round(desiredMeasuresCount / measureLengthInSeconds, MidpointRounding.AwayFromZero);
        for (int i = 0; i < lengthInMeasures; i++)
        {
            musicScoreTab.TabMeasures.Add(new TabMeasure(TimeSignature));
        }

        musicScoreTab.UpdateMeasureStartTicks();
        if (redraw)
        {
            notationObjectController.ReCreateMeasureAndGridLines(musicScoreTab, TicksPerGridDivision);
        }
        TriggerBarEvent();
        return lengthInMeasures;
    }

    /// <summary>
    /// Removes empty measures from the end of the tab, at most as many as fit in the given
    /// seconds; returns how many were removed.
    /// </summary>
    public int TrimScoreLength(float scoreLengthInSeconds, bool redraw = true)
    {
        // Returns 0 at once when a single measure is longer than the span to trim.
        float lastMeasureLengthInSeconds = GetLastMeasureLengthInSeconds();
        if (lastMeasureLengthInSeconds > scoreLengthInSeconds)
        {
            return 0;
        }
        // The score conversion is used only to inspect the notes and tempo changes of each
        // measure. Its measure indices are assumed to line up with TabMeasures.
        MusicScore.Score newScore = musicScoreTab.ConvertToScore();
        int cropCount = 0;
        // Walks back from the last measure for at most floor(seconds / last measure length)
        // measures. It stops at the first measure that has a tempo change or a pitched note. For
        // example, 7 seconds with 2 second measures allows up to 3 measures.
        int cropCountInMeasures = (int)Math.Floor(scoreLengthInSeconds / lastMeasureLengthInSeconds);
        int measureStartCountIndex = newScore.Parts[0].Measures.Count - 1;
        for (int i = measureStartCountIndex; i >= measureStartCountIndex - (cropCountInMeasures - 1) && i >= 0; i--)
        {
            MusicScore.Measure measure = newScore.Parts[0].Measures[i];
            bool hasNotes = measure.Notes.Any(note => note.NotePitch != null);
            if (measure.TempoChanges.Count() > 0 || hasNotes)
            {
                break;
            }
            cropCount++;
        }
        if (cropCount == 0)
        {
            return 0;
        }

        // Removes the counted empty measures from the end of the list, then re-times and adjusts
        // the score through FinalizeMeasureUpdate.
        musicScoreTab.TabMeasures.RemoveRange(musicScoreTab.TabMeasures.Count - cropCount, cropCount);
        FinalizeMeasureUpdate(musicScoreTab, redraw);
        return cropCount;
    }

    /// <summary>
    /// Estimated chords are added without redrawing, so one redraw is needed after the last one is
    /// placed.
    /// </summary>
    public void FinalizeTranscriptionCreation()
    {
        notationObjectController.ReDraw();
    }

    public void DeselectActiveObjects()
    {
        notationObjectController.DeselectActiveObjects();
    }


    /// <summary>
    /// Converts the pointer's screen position into the notation root's local space using the press
    /// camera.
    /// </summary>
    public Vector2 MapPointerToNotationObjectRootPos(PointerEventData eventData)
    {
        // Map onClick coordinates to editorContent root coordinates
        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(notationObjectController.gameObject.GetComponent<RectTransform>(), eventData.position, eventData.pressEventCamera, out localPoint);
        return localPoint;
    }

    public Vector2 MapFromBackgroundScrollRectToNotationObjectRootPos(PointerEventData eventData)
    {
        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(notationObjectController.gameObject.GetComponent<RectTransform>(), eventData.position, eventData.pressEventCamera, out localPoint);
        return localPoint;
    }

    public void EndScrollDrag()
    {
        tabCameraPositioner.EndScrollDrag();
    }

    /// <summary>
    /// Same conversion, but into the background root's local space.
    /// </summary>
    public Vector2 MapPointerToBackgroundObjectRootPos(PointerEventData eventData)
    {
        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(backgroundObjectController.gameObject.GetComponent<RectTransform>(), eventData.position, eventData.pressEventCamera, out localPoint);
        return localPoint;
    }

    /* Returns the given xCoord value floored to the nearest editor grid coordinates. */
    public int FloorToEditorGridDivision(int xCoord)
    {
        if (xCoord <= 0)
        {
            return 0;
        }
        return (int)Mathf.Floor((float)xCoord / TicksPerGridDivision) * TicksPerGridDivision;
    }

    /* Returns the given xCoord value rounded to the nearest editor grid coordinates. */
    public int RoundToEditorGridDivision(int xCoord)
    {
        return RoundToTickDivision(xCoord, TicksPerGridDivision);
    }

    /* Returns the given value rounded to the nearest tick division. */
    public int RoundToTickDivision(int value, int tickDivision)
    {
        if (value <= 0)
        {
            return 0;
        }
        return (int)Mathf.Round((float)value / tickDivision) * tickDivision;
    }

    /* Sets all the tempochanges in the score to one global tempo value. */
    public void OverrideTempoChangesWithSingleGlobalValue()
    {
        musicScoreTab.TempoChanges.Clear();
        var element = new Tempo(TempoInBPM);
        musicScoreTab.TempoChanges.Add(new MusicChangeEvent<Tempo>(element, 0, 0));
    }

    /// <summary>
    /// Needs chroma analysis data. The event's start and end ticks are mapped through beats to
    /// audio time, and empty ranges, ranges before zero and ranges reaching past the chroma data
    /// are ignored. A single-note event takes the pitch class with the highest average chroma and
    /// sets the lowest fret on its string that plays it. An event with more notes is given a
    /// guessed root and chord type, and its colours are refreshed.
    /// </summary>
    public void GuessFretOrChord(EditorTabEvent editorTabEvent)
    {
        var bigChord = editorTabEvent.parentTabEvent;
        var numChordNotes = bigChord.Frets.Notes.Count;

        var chromaData = ChromaData;
        if (chromaData == null)
        {
            return;
        }

        // Get the portion of Chroma data that this chord spans..
        var onsetTimeInBeats = musicScoreTab.GetBeatsFromTick(bigChord.OnsetTick);
        var endTimeInBeats = musicScoreTab.GetBeatsFromTick(bigChord.EndTick);

        var timeRange = TimeRange.FromStartAndEnd(CoordsToAudioAndExerciseTimeConverter.BeatsToAudioTime(onsetTimeInBeats), CoordsToAudioAndExerciseTimeConverter.BeatsToAudioTime(endTimeInBeats));

        if (timeRange.Duration <= TimeSpan.Zero || timeRange.Start < TimeSpan.Zero || timeRange.End >= chromaData.Duration)
            return;

        if (numChordNotes == 1)
        {
            // Single note/Fret
            Chroma avgChromaOfNote = Chroma.AverageChromaForPeriod(chromaData.ChromaFrames, chromaData.Parameters, timeRange.Start, timeRange.Duration);
            // The index of the largest chroma bin is read directly as the pitch class.
            var recognizedPitchClass = (PitchClass)VectorAPI.FindMaxValueIndex(avgChromaOfNote.Data.Range(0, avgChromaOfNote.Length));

            var note = bigChord.Frets.Notes.First();
            var openStringPitch = Tuning.OpenStringMidiNotes[note.StringAndFret.StringIndex];

            var lowestFretForPitch = recognizedPitchClass.LowestFret(openStringPitch);
            Debug.Log("Guessed single note on " + timeRange + " as " + recognizedPitchClass);
            editorTabEvent.SetSingleNoteFretNumber(lowestFretForPitch, false);
        }
        else
        {
            // Get a more accurate chord-type value with bass resolution off.
            var parameters = chromaData.Parameters;
            // Frame rate is the sample rate divided by the frame hop. For example, at 22050 Hz
            // with a hop of 512 this is about 43 frames per second, so a start at 2 seconds maps
            // to frame 86.
            var framesPerSecond = (double)parameters.sampleRate / parameters.frameHop;
            var startFrame = (int)(framesPerSecond * timeRange.Start.TotalSeconds);
            var frameCount = (int)Math.Floor(framesPerSecond * timeRange.Duration.TotalSeconds);

            // Chords in editor notation can span multiple octaves, but the guessed result will always
            // be restricted within one octave. 
            var originalChromaFrames = chromaData.ChromaFrames.GetRange(startFrame, frameCount);
            var hackyChordRecognizer = new ChromaHarmonyConverter();
            var guessedChord = hackyChordRecognizer.GetHarmony(originalChromaFrames);

            if (guessedChord == null)
            {
                // This might happen if there is absolutely no activation in the chroma data. Rather than 
                // replace the chord with an error type, just refuse the edit.
                return;
            }
            editorTabEvent.RootPitch = guessedChord.RootPitch;
            editorTabEvent.ChordType = guessedChord.ChordType;
            editorTabEvent.ApplyChordColors(true);
            Debug.Log("Guessed " + guessedChord.GetDisplayString());
        }
    }

    /// <summary>
    /// The synth is created on first use for the instrument's default MIDI sound and the current
    /// string count, and then reused. If creation returns null, the note is not played. The
    /// fractional MIDI value from the tuning is rounded before playing.
    /// </summary>
    public void PlayStringAndFret(StringAndFret stringAndFret)
    {
        if (editorSynth == null)
            editorSynth = SynthFactory.SynthForInstrument(instrument.DefaultMidiInstrument(), Tuning.OpenStringMidiNotes.Length);

        if (editorSynth != null)
        {
            var midiNoteNumber = stringAndFret.ToMidi(Tuning);
            editorSynth.PlayMidiNote(Mathf.RoundToInt(midiNoteNumber), TimeSpan.Zero, TimeSpan.FromSeconds(1), 1.0f);
        }
    }

    /// <summary>
    /// Drops unfinished new notes, closes the group popup and ends any paste flow in one step.
    /// </summary>
    public void CancelUnfinishedNewNotesAndEdits()
    {
        notationObjectController.CancelUnfinishedNewNotes();
        CloseGroupSelectionPopup();
        HandlePasteFlowEnded();
    }

    public List<EditorTabEvent> GetTabEventsIntersectingWithMarquee(RectTransform marqueeRectTransform)
    {
        return notationObjectController.GetTabEventsIntersectingWithMarquee(marqueeRectTransform);
    }

    public void ResizeMarquee(MarqueeSelection marquee, Vector2 originInRootCoordinates, Vector2 dragOffsetInNotationObjectRootCoords)
    {
        notationObjectController.ResizeMarquee(marquee, originInRootCoordinates, dragOffsetInNotationObjectRootCoords);
    }

    public MarqueeSelection CreateMarquee(Vector2 originInRootCoordinates, MarqueeSelection copyMarqueeOrigin)
    {
        return notationObjectController.CreateMarquee(originInRootCoordinates, copyMarqueeOrigin, this);
    }

    int GetClosestStringIndex (Vector3 position)
    {
        return notationObjectController.GetClosestStringIndex (position);
    }

    /// <summary>
    /// Start ticks are recomputed first so that the measure adjustment works on current positions.
    /// The adjusted alignment data is stored on the exercise data before the optional redraw.
    /// BarsModified is raised in both cases.
    /// </summary>
    public void FinalizeMeasureUpdate(MusicScore.MusicScoreTab musicScoreTab, bool reDraw = true)
    {
        musicScoreTab.UpdateMeasureStartTicks();

        var alignmentMetaData = ScoreDataAdjuster.AdjustMeasures(musicScoreTab, AlignmentMetaDataInfo);
        EditorUICanvas.Instance.ExerciseData.SetAlignmentMetaData(alignmentMetaData);

        if (reDraw)
        {
            notationObjectController.ReDraw();
        }
        TriggerBarEvent();
    }

    /// <summary>
    /// Selecting an event outside the current group selection cancels the group. Selecting one
    /// inside it, or selecting when nothing is grouped, leaves the selection as it is.
    /// </summary>
    void HandleEditorTabEventSelected(EditorTabEvent sender, EventArgs e)
    {
        if (clipboardBackingField.HasSelectedEvents)
        {
            if (!clipboardBackingField.GetSelectedEvents().Contains(sender))
            {
                CancelEventSelection();
            }
        }
    }

    /// <summary>
    /// Null when the UI canvas has no audio analysis yet. GuessFretOrChord then does nothing.
    /// </summary>
    Privaren.Analysis.ChromaData ChromaData
    {
        get
        {
            var audioAnalysisData = EditorUICanvas.Instance.AudioAnalysisData;
            if (audioAnalysisData == null)
                return null;

            return audioAnalysisData.ChromaData;
        }
    }

    /// <summary>
    /// Null when there is no exercise data. The null is passed on to the measure adjustment in
    /// FinalizeMeasureUpdate.
    /// </summary>
    AlignmentMetaData AlignmentMetaDataInfo
    {
        get
        {
            var scoreData = EditorUICanvas.Instance.ExerciseData;
            return scoreData != null ? scoreData.AlignmentMetaDataInfo : null;
        }
    }

    #region Dependent on TabEditorCanvas
	
    public bool HasGroupSelection
    {
        get { return clipboardBackingField.HasSelectedEvents; }
    }

    public bool IsClipboardEmpty
    {
        get { return clipboardBackingField.IsEmpty; }
    }

    /// <summary>
    /// Only the paste-flow methods set this, and HandleBackgroundShortClick reads it to ignore taps
    /// during a ghost paste.
    /// </summary>
    public bool IsInPasteMode
    {
        get { return isInPasteMode; }
        private set { isInPasteMode = value; }
    }

    bool isInPasteMode;

    #endregion
}
