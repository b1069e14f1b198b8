/*
 * Hosts the tab editor canvas as a Unity singleton: it owns the loaded MusicScoreTab and the
 * current zoom width, and it turns UI coordinates into ticks and string indices by way of the
 * coordinate converters it creates in Awake. Most edits follow one path: change the tab model,
 * recompute measure start ticks, then have NotationObjectController re-render and raise
 * BarsModified. Awake must run before RenderMusicScoreTab, because the musicScoreTab setter pushes
 * the tab into the mapper and converter that Awake builds. Shared state covers the rendering flag
 * and counter, the paste-mode flag, the clipboard and the group selection popup, which the paste
 * and selection handlers keep in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Drasaren;
using Drasaren.WelEvaluator;
using static MidiUtilities;
using MusicScore;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Privaren.Analysis;
using Pitch = MusicXMLUtils.Structure.Pitch;
using KindValue = MusicXMLUtils.Structure.KindValue;
using TimeSymbol = MusicXMLUtils.Structure.TimeSymbol;

// ReSharper disable RedundantDefaultMemberInitializer
public class TabEditorCanvas : MonoBehaviour, IGhostToPlacedFretIndexConverter
{
    /// <summary>
    /// ReDrawWaveform increments the render process counter and OnRenderProcessFinished decrements it.
    /// When the counter has reached 0 a coroutine is started to let Unity finish rendering first.
    /// </summary>
    private const float RenderProcessEventDelay = 0.5f;
    
    /// <summary>
    /// Listeners receive only the EventArgs and no sender; this type is used for the static
    /// BarsModified event below.
    /// </summary>
    public new delegate void EventHandler(EventArgs e);
    /// <summary>
    /// Static, so subscribers need no canvas reference; raised through TriggerBarEvent after
    /// measures are added, inserted, trimmed or removed.
    /// </summary>
    public static event EventHandler BarsModified;

    /// <summary>
    /// The position of playback marker line in percents ratio of screen width where zero is at the left edge of the screen
    /// </summary>
    private const float PlaybackMarkerPositionRatioOfScreenWidth = 0.33333334f;

    /// <summary>
    /// Together with MaxWidthDifferenceFromMin this bounds WidthPerQuarter to 20..600, the only
    /// range both zoom methods accept.
    /// </summary>
    private const float MinWidthPerQuarter = 20f;
    /// <summary>
    /// Also the divisor in GetZoomRatio, which maps that range onto 0..1.
    /// </summary>
    private const float MaxWidthDifferenceFromMin = 580f;

    #region private fields

    /// <summary>
    /// Set in Awake and cleared in OnDestroy; other objects reach the canvas through Instance.
    /// </summary>
    private static TabEditorCanvas instance;
    [SerializeField]
    private Camera tabEditorCanvasCamera;
    /// <summary>
    /// Camera X as a fraction of the full content length, computed before a zoom and clamped to at
    /// most 1, so the view can be restored at the same relative place after the width changes.
    /// </summary>
    private float relativeCameraPosition = 0.0f;
    /// <summary>
    /// Starts at 1 and is put back to 1 by HandleZoomingEnded; ZoomAndRedrawNotationObjects adds
    /// each gesture step to it before multiplying the current width.
    /// </summary>
    private float accumulatedZoomRatioChange = 1;
    /// <summary>
    /// Default zoom of 100 units per quarter, roughly 14% along the 20..600 zoom range.
    /// </summary>
    private float widthPerQuarterBackingField = 100;
    /// <summary>
    /// Written only through the private musicScoreTab property, so that the mapper, the converter
    /// and the controller stay in step with it.
    /// </summary>
    private MusicScoreTab musicScoreTabBackingField;
    private GridDivision gridDivision;
    /// <summary>
    /// Created once in Awake and exposed read-only through Clipboard.
    /// </summary>
    private Clipboard clipboardBackingField;
    /// <summary>
    /// Holds the open popup so that CloseGroupSelectionPopup can close it and set it back to null.
    /// </summary>
    private GroupSelectionPopup groupSelectionPopup;
    /// <summary>
    /// Used as the time signature for every new measure; Awake starts it at 4/4, and
    /// RenderMusicScoreTab or ChangeTimeSignature replace it.
    /// </summary>
    private TimeSignature globalTimeSignature;
    private StringTuning stringTuning;
    /// <summary>
    /// Created lazily on the first PlayStringAndFret call and disposed in OnDestroy.
    /// </summary>
    private ISynth editorSynth;
    /// <summary>
    /// Replaced in RenderMusicScoreTab from the tab's MIDI instrument; it chooses the synth and
    /// whether estimations create a single note or a chord.
    /// </summary>
    private Instrument instrument = Instrument.GUITAR;
    private PlaybackMarker playbackMarker;
    [SerializeField]
    private GameObject waveformVisualizerPrefab;
    private WaveformVisualizer waveformVisualizer;
    [SerializeField]
    private PlaybackMarker playbackMarkerPrefab;
    [SerializeField]
    private BackgroundObjectController backgroundObjectController;
    [SerializeField]
    private NotationObjectController notationObjectController;
    [SerializeField]
    private TabCameraPositioner tabCameraPositioner;
    [SerializeField]
    private HeadstockControls headstockControls;
    /// <summary>
    /// Public so that the waveform visualizer can share it; ZoomLevelChanged keeps its
    /// WidthPerQuarter equal to the editor's.
    /// </summary>
    public CoordsToTimeConverter CoordsToAudioAndExerciseTimeConverter;
    private CoordsToStringIndexMapper coordsToStringIndexMapper;
    private CoordsToExerciseTimeConverter coordsToExerciseTimeConverter;
    /// <summary>
    /// Counts waveform draws that have started but not yet finished: ReDrawWaveform adds one and
    /// OnRenderProcessFinished takes one off.
    /// </summary>
    private int renderProcessCounter;
    /// <summary>
    /// If true, the editor is busy rendering all the notation object prefabs or WaveformVisualizer waveform,
    /// -> don't start playback or change editor settings that cause rendering
    /// </summary>
    private bool isRendering;
    /// <summary>
    /// True during the paste flow.
    /// </summary>
    private bool isInPasteMode = false;

    #endregion

    #region private properties

    /// <summary>
    /// Assigning the tab also pushes it into the string mapper, the time converter and the notation
    /// controller, so all three work on the same model; all three must already exist, which is why
    /// only RenderMusicScoreTab assigns it after Awake.
    /// </summary>
    private MusicScoreTab musicScoreTab
    {
        get
        {
            return musicScoreTabBackingField;
        }
        set
        {
            musicScoreTabBackingField = value;
            coordsToStringIndexMapper.MusicScoreTabUpdate(value);
            coordsToExerciseTimeConverter.MusicScoreTabUpdated(value);
            notationObjectController.UpdateMusicScoreTab(value);
        }
    }
    /// <summary>
    /// Width of one quarter note in editor coordinates. Changed when zooming.
    /// </summary>
    private float WidthPerQuarter
    {
        get { return widthPerQuarterBackingField; }
        set
        {
            // The equality guard means that setting the same width leaves the converters
            // untouched.
            if(value != widthPerQuarterBackingField)
            {
                widthPerQuarterBackingField = value;
                // Keeps both coordinate converters on the new width so that coordinates and ticks
                // map the same way in the notation and in the waveform.
                ZoomLevelChanged();
            }
        }
    }


    #endregion

    #region public properties

    public static TabEditorCanvas Instance
    {
        get
        {
            return instance;
        }
    }

    public bool IsRendering
    {
        get
        {
            // Before a controller is assigned only the canvas's own flag counts; otherwise the
            // editor is busy if either the canvas or the controller is still rendering.
            if (notationObjectController == null)
            {
                return this.isRendering;
            }
            return this.isRendering || this.notationObjectController.IsRendering;
        }
    }
    /// <summary>
    /// The events that contain the user copied events and metadata.
    /// </summary>
    /// <example>
    /// <code>
    ///    if(tabEditorCanvas.Clipboard.HasSelectedEvents)
    /// </code>
    /// </example>
    public Clipboard Clipboard
    {
        get
        {
            return this.clipboardBackingField;
        }
    }
    public GridDivision GridDivision
    {
        get { return gridDivision; }
        set { gridDivision = value; }
    }
    public int TicksPerGridDivision
    {
        // Ticks in one grid cell; for example, if GetAsFloat gives 0.125 for a 1/8 division and
        // there are 480 ticks per quarter, the result is 60. Needs a loaded tab.
        get { return Mathf.RoundToInt(GridDivision.GetAsFloat() * musicScoreTab.TicksPerQuarter); }
    }
    public float TempoInBPM { get; set; }
    public TimeSignature TimeSignature
    {
        get { return globalTimeSignature; }
        private set { globalTimeSignature = value; }
    }

    public StringTuning Tuning
    {
        get
        {
            return stringTuning;
        }
        set
        {
            stringTuning = value;
            OnTuningChange();
        }
    }
    public Camera TabCamera
    {
        get { return tabEditorCanvasCamera; }
    }

    public float XScale
    {
        get
        {
            // XScale and YScale call each other for the axis that is not matched, so both return
            // the same ratio: the height ratio when the scaler favors height, otherwise the width
            // ratio.
            CanvasScaler canvasScaler = GetComponent<CanvasScaler>();
            if (DoesCanvasScalerMatchHeight(canvasScaler))
            {
                return YScale;
            }
            else
            {
                // Reference width divided by the actual screen width; for example, a 1920
                // reference on a 3840 pixel screen gives 0.5.
                return canvasScaler.referenceResolution.x / Screen.width;
            }
        }
    }

    /// <summary>
    /// Method form of XScale, so that it can be handed out as a delegate to the camera positioner
    /// and the waveform visualizer.
    /// </summary>
    public float GetXScale()
    {
        return XScale;
    }

    public float YScale
    {
        get {
            CanvasScaler canvasScaler = GetComponent<CanvasScaler>();
            if (DoesCanvasScalerMatchHeight(canvasScaler))
            {
                // For example, a 1080 reference height on a 2160 pixel screen gives 0.5.
                return canvasScaler.referenceResolution.y / Screen.height;
            }
            else
            {
                return XScale;
            }
        }
    }
    public int StringCount
    {
        get
        {
            // Counts the strings from the open string notes of the loaded tab's tuning, not from
            // the Tuning property.
            return musicScoreTab.Tuning.OpenStringMidiNotes.Count;
        }
    }
    public int GetTicksPerQuarter()
    {
        return musicScoreTab.TicksPerQuarter;
    }
    public WaveformVisualizer WaveformVisualizer
    {
        get
        {
            return waveformVisualizer;
        }
    }
    public RectTransform PopupParentRectTransform { get; set; }

    #endregion

    private static bool DoesCanvasScalerMatchHeight(CanvasScaler scaler)
    {
        // A matchWidthOrHeight above 0.5 is treated as matching height; exactly 0.5 counts as
        // matching width.
        return scaler.matchWidthOrHeight > 0.5f;
    }

    #region public methods

    /// <summary>
    /// Builds the converters, the mapper and the clipboard before injecting them, because the
    /// controllers receive these instances; the tab passed here is still unset until
    /// RenderMusicScoreTab assigns it through the property.
    /// </summary>
    public void Awake()
    {
        this.TempoInBPM = 120;
        this.globalTimeSignature = new TimeSignature(4, 4, TimeSymbol.Normal);
        instance = this;
        // The converters are created with the default width of 100; ZoomLevelChanged updates them
        // afterwards.
        CoordsToAudioAndExerciseTimeConverter = new CoordsToTimeConverter(WidthPerQuarter);
        coordsToExerciseTimeConverter = new CoordsToExerciseTimeConverter(musicScoreTab, WidthPerQuarter, TimeSignature);
        tabCameraPositioner.InjectDependencies(TabCamera,
            GetComponent<RectTransform>(),
            coordsToExerciseTimeConverter,
            GetXScale);
        coordsToStringIndexMapper = new CoordsToStringIndexMapper(musicScoreTab, notationObjectController);
        this.clipboardBackingField = new Clipboard(this, coordsToStringIndexMapper);
        notationObjectController.InjectDependencies(
            coordsToExerciseTimeConverter, coordsToStringIndexMapper, tabCameraPositioner, musicScoreTab,
            RepositionWaveformAfterTabUpdate);
        // Needs EditorUICanvas.Instance to exist already, because the visualizer is wired to its
        // callbacks.
        InitWaveformVisualizer();
        CreatePlaybackMarker();
        EditorTabEvent.EditorTabEventSelected += HandleEditorTabEventSelected;
        // Subscribed after InitWaveformVisualizer, which assigns waveformVisualizer.
        waveformVisualizer.WaveformRenderingFinished += OnRenderProcessFinished;
    }

    private void OnRenderProcessFinished(object sender, EventArgs e)
    {
        // Extra or late finish events are ignored, so the counter never drops below zero and
        // cannot end a render pass that is not marked as running.
        if (renderProcessCounter < 1 || !isRendering)
        {
            return;
        }
        renderProcessCounter--;
        if (renderProcessCounter <= 0)
        {
            // The completion coroutine rechecks the counter after the delay, so a new
            // ReDrawWaveform during that wait keeps isRendering true.
            StopCoroutine(CompleteRenderProcessCoroutine());
            StartCoroutine(CompleteRenderProcessCoroutine());
        }
    }

	public void OnDestroy()
    {
        // Unsubscribes from both events it subscribed to in Awake, and clears the singleton.
        waveformVisualizer.WaveformRenderingFinished -= OnRenderProcessFinished;
        Disposable.SafeDispose(ref editorSynth);
        EditorTabEvent.EditorTabEventSelected -= HandleEditorTabEventSelected;
        instance = null;
    }

    public void Update()
    {
        // Each frame the background follows the camera's current X position, so it scrolls with
        // the tab.
        backgroundObjectController.MoveToXPos(tabCameraPositioner.CameraAnchoredPositionX);
    }

    public void HandleZoomingEnded()
    {
        // Ends a zoom gesture: the accumulated factor goes back to 1 and the waveform is redrawn
        // once for the final width.
        accumulatedZoomRatioChange = 1;
        EditorUICanvas.Instance.RedrawWaveform();
    }

	private void TriggerBarEvent()
    {
		if (BarsModified != null) {
			BarsModified(EventArgs.Empty);
		}
	}

    /// <summary>
    /// .5 sec delay before actually stopping editor render control.
    /// Coroutine is needed to let Unity engine to render marker objects first.
    /// </summary>
    private IEnumerator CompleteRenderProcessCoroutine()
    {
        yield return new WaitForSeconds(RenderProcessEventDelay);
        // Clears the flag only if no other draw was counted during the wait.
        if (renderProcessCounter == 0)
        {
            isRendering = false;
        }
    }

    public void SetStringTuningTexts(List<string> stringTunigTextStrings)
    {
        headstockControls.SetStringTuningTexts(stringTunigTextStrings);
    }

    private void InitWaveformVisualizer()
    {
        GameObject waveformVisualizerObject = Instantiate(waveformVisualizerPrefab) as GameObject;
		waveformVisualizerObject.name = waveformVisualizerPrefab.name;
        // Parented under the notation root, so the waveform scrolls and scales with the notation
        // objects; it starts out not editable.
        waveformVisualizerObject.transform.SetParent(notationObjectController.NotationObjectRoot);
        waveformVisualizerObject.transform.localScale = Vector3.one;
        notationObjectController.SetNotationObjectEditable(waveformVisualizerObject.transform, false);

        Vector2 waveformStartPosition = waveformVisualizerObject.GetComponent<RectTransform>().anchoredPosition;
        // Left edge aligned with where the editor content starts; RepositionWaveformAfterTabUpdate
        // repeats this after tab changes.
        waveformStartPosition.x = notationObjectController.GetEditorContentStartPointX();
        waveformStartPosition.y = 300;
        waveformVisualizerObject.GetComponent<RectTransform>().anchoredPosition = waveformStartPosition;

        waveformVisualizer = waveformVisualizerObject.GetComponent<WaveformVisualizer>();
        waveformVisualizer.InjectDependencies(
            Instance.CoordsToAudioAndExerciseTimeConverter,
            Instance,
            Instance.TabCamera,
            Instance.GetXScale,
            EditorUICanvas.Instance.ManualMoveAudioAlign,
            EditorUICanvas.Instance.MoveSyncPointInTime,
            EditorUICanvas.Instance.ExitManualAlignMode,
            EditorUICanvas.Instance.SetAudioInfoTextMoveAmount
            );

        // The visualizer gets the global time signature here and again in ChangeTimeSignature.
        waveformVisualizer.GlobalTimeSignature = TimeSignature;

        // Waits for the first measure-line render before drawing the waveform; the handler
        // unsubscribes itself.
        notationObjectController.MeasureLineRenderingFinished += DrawWaveformOnEditorStartUp;
    }

    /// <summary>
    /// Returns false without counting a render when there is no visualizer; otherwise the busy flag
    /// and counter are set before drawing, and the result is whatever DrawAudioFileWaveform
    /// returns.
    /// </summary>
    public bool ReDrawWaveform(RoughWaveform roughWaveform, TimeSpan audioDuration, bool forceRedraw = false)
    {
        if (waveformVisualizer == null)
        {
            return false;
        }
        isRendering = true;
        renderProcessCounter++;

        // With no analysed waveform a mockup amplitude and mockup scale are drawn, so the editor
        // still shows a waveform over the same duration.
        if (roughWaveform != null)
        {
            return waveformVisualizer.DrawAudioFileWaveform(audioDuration, WaveformVisualizer.PixelsPerQuarterNote,
                roughWaveform.GetApproximateWaveformAmplitudeAtTime, forceRedraw);
        }
        return waveformVisualizer.DrawAudioFileWaveform(audioDuration,
            WaveformVisualizer.MockupPixelsPerQuarterNote, WaveformVisualizer.MockupAmplitudeAtAudioTime, forceRedraw);
    }

    /// <summary>
    /// Triggered by the NotationObjectController event when rendering of all measure lines has finished.
    /// </summary>
    private void DrawWaveformOnEditorStartUp(object sender, EventArgs e)
    {
        // The argument true is passed on to RedrawWaveform.
        EditorUICanvas.Instance.RedrawWaveform(true);
        // Unsubscribing here makes the start-up redraw happen once, however often measure lines
        // are rendered later.
        notationObjectController.MeasureLineRenderingFinished -= DrawWaveformOnEditorStartUp;
    }
    
    public void ShowPlaybackMarker(bool show)
    {
        if(show)
        {
            playbackMarker.Show();
        }
        else
        {
            playbackMarker.Hide();
        }
    }

    private void CreatePlaybackMarker()
    {
        // Parented under the notation root like the waveform, so its local X position is in
        // content coordinates.
        playbackMarker = Instantiate(playbackMarkerPrefab) as PlaybackMarker;
		playbackMarker.name = playbackMarkerPrefab.name;
        playbackMarker.transform.SetParent(notationObjectController.NotationObjectRoot);
        playbackMarker.transform.localScale = Vector3.one;
    }

    public void HandleBackgroundEventDetectorPointerDown(BaseEventData eventData)
    {
        backgroundObjectController.HandleBackgroundEventDetectorPointerDownForScrolling(eventData);
    }

    public void HandleBackgroundEventDetectorBeginDrag(BaseEventData eventData)
    {
        backgroundObjectController.HandleBackgroundEventDetectorOnBeginDrag(eventData);
    }

    public void HandleBackgroundEventDetectorOnDrag(BaseEventData eventData)
    {
        backgroundObjectController.HandleBackgroundEventDetectorOnDrag(eventData);
    }

    public void HandleBackgroundEventDetectorEndDrag(BaseEventData eventData)
    {
        backgroundObjectController.HandleBackgroundEventDetectorOnEndDrag(eventData);
    }
    /// <summary>
    /// Walks measures 0..index so that the tempo in force carries forward from earlier measures,
    /// but it returns only the duration of the measure at index; a tempo change anywhere inside a
    /// measure sets the tempo for that whole measure.
    /// </summary>
    private float GetMeasureLengthInSeconds(int index)
    {
        float measureDuration = 0;
        // Sorting first makes element 0 of each per-measure list the earliest change in that
        // measure, and the start ticks must be current for DoesIncludeTick.
        musicScoreTab.TempoChanges.SortByOnsetTick();
        musicScoreTab.UpdateMeasureStartTicks();
        float bpm = TempoInBPM;
        for (int i = 0; i <= index; i++)
        {
            TabMeasure measure = musicScoreTab.TabMeasures[i];
            var tempoChangesForMeasure = musicScoreTab.TempoChanges.Where(t => measure.DoesIncludeTick(t.OnsetTick, musicScoreTab.TicksPerQuarter)).ToList();
            if (tempoChangesForMeasure.Count() > 0)
            {
                bpm = tempoChangesForMeasure[0].ChangedProperty.BeatsPerMinute;
            }
            // Quarters divided by beats per second; for example, 4 quarters at 120 BPM gives 4 / 2
            // = 2 seconds.
            measureDuration = measure.DurationInQuarterNotes() / (bpm / 60);
        }
        return measureDuration;
    }

    private float GetLastMeasureLengthInSeconds()
    {
        return GetMeasureLengthInSeconds(musicScoreTab.TabMeasures.Count - 1);
    }

    /// <summary>
    /// Same tempo rules as GetMeasureLengthInSeconds, but the durations of all measures are added
    /// up; for example, four 4/4 measures at 120 BPM give 8 seconds.
    /// </summary>
    public float GetTabLengthInSeconds()
    {
        float measuresDurationSumInSeconds = 0;
        musicScoreTab.TempoChanges.SortByOnsetTick();
        musicScoreTab.UpdateMeasureStartTicks();
        float bpm = TempoInBPM;
        for (int i = 0; i < musicScoreTab.TabMeasures.Count; i++)
        {
			TabMeasure measure = musicScoreTab.TabMeasures[i];
            var tempoChangesForMeasure = musicScoreTab.TempoChanges.Where(t => measure.DoesIncludeTick(t.OnsetTick, musicScoreTab.TicksPerQuarter)).ToList();
            if (tempoChangesForMeasure.Count() > 0)
            {
                bpm = tempoChangesForMeasure[0].ChangedProperty.BeatsPerMinute;
            }
			measuresDurationSumInSeconds += measure.DurationInQuarterNotes() / (bpm / 60);
        }
        return measuresDurationSumInSeconds;
    }

    public List<float> GetMeasureXPositions()
    {
        // One X coordinate per measure start tick, in measure order, at the current zoom.
        return (from measure in musicScoreTab.TabMeasures
                select coordsToExerciseTimeConverter.GetXCoordinate(measure.MeasureStartTick)).ToList();
    }

    public float GetScrollingPositionForCursorPlaybackStart()
    {
        return notationObjectController.GetScrollingPositionForCursorPlaybackStart(PlaybackMarkerPositionRatioOfScreenWidth);
    }

    /// <summary>
    /// used to update music score when notes are pasted
    /// </summary>
    /// <param name="pastedEditorTabEvents"></param>
    public void OverrideExistingNotes(List<EditorTabEvent> pastedEditorTabEvents)
    {
        // The tab model stores the parent TabEvents, so the editor objects are unwrapped before
        // the events are inserted and overwrite what is there.
        List<TabEvent> pasteTabEvents = pastedEditorTabEvents.Select(g => g.parentTabEvent).ToList();
        musicScoreTab.InsertEventsAndOverride(pasteTabEvents);
        notationObjectController.ReDraw();
    }

    public void SetBarsEditMode(bool barsInEditMode, TabEditorUtils.BarEditState currentBarEditState)
    {
        notationObjectController.SetBarsEditMode(barsInEditMode, currentBarEditState, PopupParentRectTransform);
    }

    public void SetManualAlignEnabled(bool isManualAlignEnabled)
    {
        // Popups are closed first so that none stays open over the waveform while its editable
        // state changes.
        notationObjectController.ClosePopups();
        waveformVisualizer.IsManualAlignEnabled = isManualAlignEnabled;
        if (isManualAlignEnabled)
        {
            // The waveform is editable only while manual align is on.
            notationObjectController.SetNotationObjectEditable(waveformVisualizer.transform, true);
        }
        else
        {
            notationObjectController.SetNotationObjectEditable(waveformVisualizer.transform, false);
        }
    }

    private void RepositionWaveformAfterTabUpdate()
    {
        // Puts the waveform back at the content start after the controller re-renders the tab.
        waveformVisualizer.SetPositionX(notationObjectController.GetEditorContentStartPointX());
    }

    public void SkipToBeginning()
    {
        tabCameraPositioner.SetScrollPositionX(0f);
    }

    public void TransitionUIToPlayingState()
    {
        // Scrolling is driven by ScrollAndMovePlaybackMarker while playing, so user scrolling is
        // turned off until TransitionUIToStoppedState.
        notationObjectController.IsScrollingEnabled = false;
        notationObjectController.ClosePopups();
		ShowPlaybackMarker(true);
    }

    public void TransitionUIToStoppedState()
    {
        notationObjectController.IsScrollingEnabled = true;
		ShowPlaybackMarker (false);
    }

    /// <summary>
    /// Determines whether to show the gradient at the left side of the TabEditorCanvas tab or not.
    /// </summary>
    /// <returns>Always <c>true</c>.</returns>
    public bool ShouldShowLeftGradient()
    {
        return true;
    }

    /// <summary>
    /// Determines whether to show the gradient at the right side of the TabEditorCanvas tab or not. The gradient means that 
    /// end of the music is not visible.
    /// </summary>
    /// <returns><c>true</c>, if we should show right gradient <c>false</c> otherwise.</returns>
    public bool ShouldShowRightGradient()
    {
        // Uses the last measure, so the tab must have at least one; returns true while the
        // screen's right edge has not passed the X position of the computed tick.
        TabMeasure lastMeasure = musicScoreTab.TabMeasures[musicScoreTab.TabMeasures.Count - 1];
        // The tick is the last measure's start tick minus half of its duration in ticks.
        int lastMeasureCenterTick = lastMeasure.MeasureStartTick - (lastMeasure.GetMeasureDurationInTicks(musicScoreTab.TicksPerQuarter) / 2);
        float lastMeasurePositionX = coordsToExerciseTimeConverter.GetXCoordinate(lastMeasureCenterTick);
        float screenRightEdgeScrollPositionX = tabCameraPositioner.GetScreenRightEdgePositionXFromScrollPositionX();
        bool endOfMusicVisible = screenRightEdgeScrollPositionX > lastMeasurePositionX;
        return !endOfMusicVisible;
    }

    public void SetMarqueeAllowed(bool isAllowed)
    {
        backgroundObjectController.SetMarqueeAllowed(isAllowed);
    }

    public void ClosePopups()
    {
        notationObjectController.ClosePopups();
    }

    /// <summary>
    /// Keeps the playback marker at one third of the screen width once it reaches that point,
    /// scrolling the camera under it.
    /// </summary>
    public void ScrollAndMovePlaybackMarker(float pixelsPerSecond, float playbackTimeInSeconds)
    {
        playbackMarker.transform.MoveLocalPosition(pixelsPerSecond);
        float screenLeftEdgePositionX = tabCameraPositioner.GetScreenLeftEdgePositionXFromScrollPositionX();
        // Viewport X runs from 0 at the left edge to 1 at the right edge of the camera.
        float playbackMarkerPositionRatioOfScreenWidth = tabEditorCanvasCamera.WorldToViewportPoint(playbackMarker.gameObject.transform.position).x;
        float positionDifferenceFromOneThirdOfScreenWidth = playbackMarkerPositionRatioOfScreenWidth - PlaybackMarkerPositionRatioOfScreenWidth;
        // For example, a marker at 0.40 on a 1920 wide resolution is about 0.0667 past one third,
        // so the left edge moves right by about 128 units.
        if (positionDifferenceFromOneThirdOfScreenWidth > 0)
        {
            float newScreenLeftEdgePositionX = screenLeftEdgePositionX;
            newScreenLeftEdgePositionX += positionDifferenceFromOneThirdOfScreenWidth *
                                          tabCameraPositioner.GetActualResolutionWidth();
            tabCameraPositioner.SetScrollPositionByScreenLeftEdgeX(newScreenLeftEdgePositionX);
        }
        else if (positionDifferenceFromOneThirdOfScreenWidth < -1 * PlaybackMarkerPositionRatioOfScreenWidth)
        {
            tabCameraPositioner.SetScrollPositionX(0);
        }
        playbackMarker.SetPlaybackTime(playbackTimeInSeconds);
    }

    public BackgroundObjectController GetBackGroundObjectController()
    {
        return backgroundObjectController;
    }

    /// <summary>
    /// Does the same as ReCreateMeasureAndGridLines but doesn't move edit the measure length.
    /// </summary>
    public void ReDraw()
    {
        // Does nothing until a tab is loaded; the pool move comes first so that the render starts
        // from an empty set of visible objects.
        if (musicScoreTab == null)
        {
            return;
        }
        isRendering = true;
        notationObjectController.MoveVisibleObjectsToPools();
        notationObjectController.RenderMeasureAndGridLinesAndTabEvents(musicScoreTab, TicksPerGridDivision);
    }

    /// <summary>
    /// Order matters: the property assignment feeds the converters and controller, the grid must
    /// exist before TicksPerGridDivision is used in rendering, and the time signature is read only
    /// after the measure lines are rendered.
    /// </summary>
    public void RenderMusicScoreTab(MusicScoreTab musicScoreTab)
    {
        this.musicScoreTab = musicScoreTab;
        GridDivision = new GridDivision(1, 8);
		// Only the first tempo change sets the editor tempo and the UI; with no tempo changes the
		// current tempo stays.
		if (musicScoreTab.TempoChanges != null && musicScoreTab.TempoChanges.Count > 0)
		{
			float musicScoreTabBpm = musicScoreTab.TempoChanges[0].ChangedProperty.BeatsPerMinute;
			this.TempoInBPM = musicScoreTabBpm;
            EditorUICanvas.Instance.SetUITempoInBpm(musicScoreTabBpm);
        }
        instrument = TabEditorUtils.ToInstrumentIndex(musicScoreTab.MidiInstrument);
        SplitNonChordTabEventsWithMultipleFrets();
        notationObjectController.StringCount = musicScoreTab.Tuning.OpenStringMidiNotes.Count;
		notationObjectController.DrawTabStringLines();
		notationObjectController.CreateAddMeasuresPopup();
        notationObjectController.RenderMeasureAndGridLinesAndTabEvents(musicScoreTab, TicksPerGridDivision);
        // The global signature comes from the second measure when there are at least two,
        // otherwise from the only measure; with no measures it stays as it was.
        if (musicScoreTab.TabMeasures.Count > 1 && musicScoreTab.TabMeasures[1] != null)
        {
            TimeSignature = musicScoreTab.TabMeasures[1].Time;
        }
        else if (musicScoreTab.TabMeasures.Count == 1 && musicScoreTab.TabMeasures[0] != null) {
            TimeSignature = musicScoreTab.TabMeasures[0].Time;
        }
        coordsToExerciseTimeConverter.TimeSignatureUpdated(globalTimeSignature);
        // Assigning through the property also runs OnTuningChange, which sends the string names to
        // the UI.
        Tuning = musicScoreTab.Tuning;
        // Injected last, once the tab, converter and controller are all set up.
        backgroundObjectController.InjectDependencies(this, notationObjectController, tabCameraPositioner, coordsToExerciseTimeConverter);
    }

    /// <summary>
    /// With updateMeasures false only the global signature changes, so existing measures keep their
    /// own and only measures added later use the new one; start ticks and lines are rebuilt in both
    /// cases.
    /// </summary>
    public void ChangeTimeSignature(TimeSignature newTimeSignature, bool updateMeasures)
    {
        TimeSignature = newTimeSignature;
        waveformVisualizer.GlobalTimeSignature = TimeSignature;
        if (updateMeasures)
        {
            foreach(TabMeasure m in musicScoreTab.TabMeasures)
            {
                m.Time = TimeSignature;
            }
        }
        musicScoreTab.UpdateMeasureStartTicks();
        notationObjectController.ReCreateMeasureAndGridLines(musicScoreTab, TicksPerGridDivision);
        coordsToExerciseTimeConverter.TimeSignatureUpdated(TimeSignature);
    }

    public void UpdateGrid()
    {
        // Grid lines depend on the tab's ticks per quarter, so nothing is drawn until a tab is
        // loaded.
        if (this.musicScoreTab != null)
        {
            ReCreateGridLines();
        }
    }

    public bool HasScoreEvents()
    {
        return musicScoreTab.TabEvents.Count > 0;
    }

    /// <summary>
    /// Pass redraw false to clear the events without rebuilding the notation objects, for example
    /// before further changes.
    /// </summary>
    public void RemoveScoreEvents(bool redraw = true)
    {
        musicScoreTab.TabEvents.Clear();
			if (redraw) {
				notationObjectController.ReDraw ();
			}
    }

    public void SplitNonChordTabEventsWithMultipleFrets()
    {
        // Safe to call before a tab is loaded; it does nothing then.
        if (musicScoreTab != null)
        {
            musicScoreTab.SplitNonChordTabEventsWithMultipleFrets();
        }
    }

    public void InsertBar()
    {
        // Needs an actively selected bar; without one the tab is left unchanged.
        BarEditItem activeSelectedBar = notationObjectController.GetActiveSelectedBar();
        if (activeSelectedBar == null)
        {
            return;
        }
        notationObjectController.ClearSelectedBars();
        // The new measure uses the global time signature and is placed at the selected bar's onset
        // tick.
        musicScoreTab.InsertNewMeasureOnTick(activeSelectedBar.OnsetTick, TimeSignature);
        FinalizeMeasureUpdate(musicScoreTab);
    }

    public void AddMeasureToEnd()
    {
        // The ghost measure is removed first, while the last measure end tick still matches the
        // ghost's position.
        RemoveGhostMeasure();
        musicScoreTab.TabMeasures.Add(new TabMeasure(TimeSignature));
        musicScoreTab.UpdateMeasureStartTicks();
        notationObjectController.ReCreateMeasureAndGridLines(musicScoreTab, TicksPerGridDivision);

        // Measure lines are rebuilt here, but alignment metadata is not refreshed as
        // FinalizeMeasureUpdate would do.
        TriggerBarEvent();
    }

    public void AddGhostMeasureAtEnd()
    {
        int ticksPerQuarter = GetTicksPerQuarter();
        // The ghost is placed at the end tick of the last measure and given the same length in
        // ticks.
        notationObjectController.CreateGhostMeasureAtEnd(musicScoreTab.TabMeasures.Last().GetMeasureEndTick(ticksPerQuarter),
            musicScoreTab.TabMeasures.Last().GetMeasureDurationInTicks(ticksPerQuarter), TicksPerGridDivision);
    }

    public void RemoveGhostMeasure()
    {
        int ticksPerQuarter = GetTicksPerQuarter();
        int lastMeasureEndTick = musicScoreTab.TabMeasures.Last().GetMeasureEndTick(ticksPerQuarter);
        notationObjectController.RemoveGhostMeasure(lastMeasureEndTick);
    }

    /// <summary>
    /// Returns 0 when no tab or measure list is loaded; each measure adds its length in quarter
    /// notes, so a 6/8 measure adds 6 * 4 / 8 = 3.
    /// </summary>
    public float GetScoreLengthInBeats()
    {
        if (musicScoreTab == null || musicScoreTab.TabMeasures == null)
        {
            return 0.0f;
        }

        float scoreLengthInBeats = 0;

        for (int i = 0; i < musicScoreTab.TabMeasures.Count; i++)
        {
            var measure = musicScoreTab.TabMeasures[i];
            scoreLengthInBeats += (measure.Time.Beats * (4f / measure.Time.BeatType));
        }
        return scoreLengthInBeats;
    }
    /// <summary>
    /// Adds empty measures at the end of the tab until it fits the audio wave form.
    /// </summary>
    public int AddScoreLength(float scoreLengthInSeconds, bool redraw = true)
    {
        float measureLengthInSeconds = GetLastMeasureLengthInSeconds();
        int desiredMeasuresCount = (int)Math.Ceiling(scoreLengthInSeconds);
        int lengthInMeasures = (int) Math.Round(desiredMeasuresCount/measureLengthInSeconds, MidpointRounding.AwayFromZero);
        for (int i = 0; i < lengthInMeasures; i++)
        {
            musicScoreTab.TabMeasures.Add(new TabMeasure(TimeSignature));
        }

        // Start ticks are updated even when redraw is false, so later tick lookups see the new
        // measures.
        musicScoreTab.UpdateMeasureStartTicks();
        if (redraw)
        {
            notationObjectController.ReCreateMeasureAndGridLines(musicScoreTab, TicksPerGridDivision);
        }
        TriggerBarEvent();
        return lengthInMeasures;
    }

    /// <summary>
    /// Removes empty trailing measures only; returns how many were removed, and 0 if the last
    /// measure alone is longer than the given seconds.
    /// </summary>
    public int TrimScoreLength(float scoreLengthInSeconds, bool redraw = true)
    {
        float lastMeasureLengthInSeconds = GetLastMeasureLengthInSeconds();
        if (lastMeasureLengthInSeconds > scoreLengthInSeconds)
        {
            return 0;
        }
        Score newScore = musicScoreTab.ConvertToScore();
        int cropCount = 0;
        // The number of trailing measures that may be checked; for example, 5 s with 2 s measures
        // gives floor(2.5) = 2.
        int cropCountInMeasures = (int)Math.Floor(scoreLengthInSeconds/lastMeasureLengthInSeconds);
        int measureStartCountIndex = newScore.Parts[0].Measures.Count - 1;
        List<Note> notes = new List<Note>(32);
        // Walks back from the last measure and stops at the first measure that has a tempo change
        // or a pitched note, so only the empty run at the end is counted.
        for (int i = measureStartCountIndex; i >= measureStartCountIndex - (cropCountInMeasures-1); i--)
        {
            Measure measure = newScore.Parts[0].Measures[i];
            measure.GetNotes(notes);
            bool hasNotes = notes.Any(note => note.NotePitch != null);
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
        
        int measureCount = musicScoreTab.TabMeasures.Count;
        // Removes the same number of measures from the end of the tab model that were counted as
        // empty in the converted score.
        var measuresToRemove = musicScoreTab.TabMeasures.GetRange(measureCount - cropCount, cropCount);
        foreach (var measure in measuresToRemove)
        {
            musicScoreTab.TabMeasures.Remove(measure);
        }
        // Recomputes the start ticks and alignment metadata and raises BarsModified; the redraw
        // argument only controls re-rendering.
        FinalizeMeasureUpdate(musicScoreTab, redraw);
        return cropCount;
    }

    private void ReCreateGridLines()
    {
        // Only grid lines are pooled and rendered again; measure lines and tab events stay as they
        // are.
        notationObjectController.MoveGridLinesToPool();
        notationObjectController.ReRenderVisibleGridLines(TicksPerGridDivision);
    }

    public MusicScoreTab GetCurrentMusicScoreTab()
    {
        return musicScoreTab;
    }
    
    /// <summary>
    /// Maps the width to 0..1; for example, a width of 100 gives (100 - 20) / 580, about 0.138.
    /// </summary>
    public float GetZoomRatio()
    {
        return (WidthPerQuarter - MinWidthPerQuarter) / MaxWidthDifferenceFromMin;
    }
    
    public void ZoomAndRedrawNotationObjects(float zoomRatioChange, Vector2 zoomReferencePosition)
    {
        // The gesture factor is added to the accumulated factor and applied to the current width;
        // for example, 1 + 0.1 with width 100 gives 110.
        var newWidthPerQuarter = (accumulatedZoomRatioChange + zoomRatioChange)*WidthPerQuarter;
        // The relative position is taken before the width changes, because the content length in
        // pixels changes with the width.
        relativeCameraPosition = tabCameraPositioner.CameraAnchoredPositionX / coordsToExerciseTimeConverter.GetLengthInPixels();
        if (relativeCameraPosition > 1)
        {
            relativeCameraPosition = 1;
        }
        // A step that would leave 20..600 is dropped entirely, not clamped.
        if (newWidthPerQuarter >= MinWidthPerQuarter &&
            newWidthPerQuarter <= MinWidthPerQuarter + MaxWidthDifferenceFromMin) {
            WidthPerQuarter = newWidthPerQuarter;
            notationObjectController.ReDraw();
            // The camera is restored to the same fraction of the new content length so that the
            // view stays over the same music.
            tabCameraPositioner.SetScrollPositionX(relativeCameraPosition * coordsToExerciseTimeConverter.GetLengthInPixels());
        }
    }

    public void ZoomWithSliderAndRedrawNotationObject(float sliderValue)
    {
        // The slider maps straight onto the width; for example, 0.5 gives 20 + 0.5 * 580 = 310.
        var newWidthPerQuarter = MinWidthPerQuarter + sliderValue * MaxWidthDifferenceFromMin;
        relativeCameraPosition = tabCameraPositioner.CameraAnchoredPositionX / coordsToExerciseTimeConverter.GetLengthInPixels();
        if (relativeCameraPosition > 1)
        {
            relativeCameraPosition = 1;
        }
        if (newWidthPerQuarter >= MinWidthPerQuarter &&
            newWidthPerQuarter <= MinWidthPerQuarter + MaxWidthDifferenceFromMin)
        {
            WidthPerQuarter = newWidthPerQuarter;
            notationObjectController.ReDraw();
            tabCameraPositioner.SetScrollPositionX(relativeCameraPosition * coordsToExerciseTimeConverter.GetLengthInPixels());
        }
    }

    public void ZoomWithSliderAndRedrawNotationObjectEnded()
    {
        HandleZoomingEnded();
    }

    public bool IsGraphicallyOverlappingExistingTabEvents(EditorTabEvent tabEvent)
    {
        return IsGraphicallyOverlappingExistingTabEvents(
            new List<EditorTabEvent>() { tabEvent });
    }

    /// <summary>
    /// Builds temporary TabEvents from the UI objects' positions and sizes, so the overlap test
    /// sees where the objects are now drawn, not their stored model values.
    /// </summary>
    public bool IsGraphicallyOverlappingExistingTabEvents(List<EditorTabEvent> tabEvents)
    {
        List<TabEvent> convertedTabEvents = new List<TabEvent>();
        foreach (EditorTabEvent tabEvent in tabEvents)
        {
            // The onset is rounded to the nearest grid cell as on placement, while the duration
            // comes straight from the drawn width.
            int onsetTick = RoundToEditorGridDivision(coordsToExerciseTimeConverter.GetTimeFromCoordinate(tabEvent.transform.localPosition.x));
            int newDuration = coordsToExerciseTimeConverter.GetTickForWidth(tabEvent.NoteWidth);
            TabEvent convertedTabEvent = new TabEvent(onsetTick, newDuration, new TabFrets());
            if (tabEvent.IsSingleNote)
            {
                // A single note takes the string closest to its local position.
                StringAndFret stringStringAndFret = new StringAndFret(GetClosestStringIndex(tabEvent.transform.localPosition));
                convertedTabEvent.Frets.Notes.Add(new Note(stringStringAndFret));
            }
            else if (tabEvent.IsChordBlock)
            {
                // A chord block covers every string between its graphical min and max string
                // index.
                int[] stringIndices = GetGraphicalMinAndMaxStringIndex(tabEvent);
                for (int stringIndex = stringIndices[0]; stringIndex <= stringIndices[1]; stringIndex++)
                {
                    convertedTabEvent.Frets.Notes.Add(new Note(new StringAndFret(stringIndex)));
                }
            }
            convertedTabEvents.Add(convertedTabEvent);
        }
        // Both the editor objects and their converted events are passed on, so the controller can
        // match each object to its converted event.
        bool isOverlapping = notationObjectController.IsOverlappingExistingTabEvents(tabEvents, convertedTabEvents);
        return isOverlapping;
    }

    /// <summary>
    /// This method only returns a value not having any side effects so no need to save the parent to backup.
    /// </summary>
    private int[] GetGraphicalMinAndMaxStringIndex(EditorTabEvent tabEvent)
    {
        // Moves half a string spacing in from each edge of the block so that each edge maps to the
        // string line inside it.
        float yOffset = coordsToStringIndexMapper.GetStringDistanceInPixels() / 2f; //offset is half the height of a string
        float graphicalLowestNotePosition =
            tabEvent.GetComponent<RectTransform>().anchoredPosition.y + (tabEvent.NoteHeight / 2f) - yOffset;
        float graphicalHighestNotePosition =
            tabEvent.GetComponent<RectTransform>().anchoredPosition.y - (tabEvent.NoteHeight / 2f) + yOffset;
        // Number of strings the block spans; for example, a height of 120 with a spacing of 40
        // gives 3.
        int numberOfStrings = Mathf.RoundToInt(tabEvent.NoteHeight / coordsToStringIndexMapper.GetStringDistanceInPixels());
        int stringIndexMin = GetClosestStringIndex(new Vector3(0, graphicalLowestNotePosition));
        int stringIndexMax = GetClosestStringIndex(new Vector3(0, graphicalHighestNotePosition));

        // When one edge reaches the first or last string, the block is pinned there and the other
        // edge is set from the span; for example, with 3 strings spanned and a minimum at or below
        // 0 the result is [0, 2].
        if (stringIndexMin <= 0)
        {
            stringIndexMin = 0;
            stringIndexMax = numberOfStrings - 1;
        }
        else if (stringIndexMax >= StringCount - 1)
        {
            stringIndexMax = StringCount - 1;
            stringIndexMin = stringIndexMax - numberOfStrings + 1;
        }
        int[] stringIndices = { stringIndexMin, stringIndexMax };
        return stringIndices;
    }

    /// <summary>
    /// In order to be a valid tab event onset must be greater that zero, or zero.
    /// </summary>
    public TabEvent UpdateTabEventOnset(TabEvent tabEvent, Transform transform)
    {
        // The X position is converted to a tick and then rounded to the nearest grid cell.
        int notationObjectOnset = coordsToExerciseTimeConverter.GetTimeFromCoordinate(transform.localPosition.x);
        notationObjectOnset = RoundToEditorGridDivision(notationObjectOnset);
        tabEvent.OnsetTick = notationObjectOnset;
        return tabEvent;
    }
    /// <summary>
    /// In order to be a valid tab event duration must be greater than zero.
    /// </summary>
    public TabEvent UpdateTabEventDuration(TabEvent tabEvent, float sizeDeltaX)
    {
        // Width to ticks; for example, 150 wide at 100 per quarter with 480 ticks per quarter
        // gives 720, which stays 720 when rounded to a 60-tick grid.
        int newDurationInTicks = (int)(sizeDeltaX / WidthPerQuarter * musicScoreTab.TicksPerQuarter);
        newDurationInTicks = RoundToEditorGridDivision(newDurationInTicks);
        if (newDurationInTicks > 0)
        {
            tabEvent.Duration = newDurationInTicks;
        } else
        {
            //Setting duration to zero will cause errors later on
            tabEvent.Duration = TicksPerGridDivision;
        }
        return tabEvent;
    }

    // Change the y position to a StringIndex
    public StringAndFret UpdateNoteString(StringAndFret StringAndFret, Transform editorTabEventTansform)
    {
        // Changes the passed StringAndFret in place and returns it.
        StringAndFret.StringIndex = GetClosestStringIndex(editorTabEventTansform.localPosition);
        return StringAndFret;
    }

    public List<Note> UpdateNoteStringsUsingZeroFrets(List<Note> noteStrings, EditorTabEvent editorTabEvent)
    {
        // Every string in the block's graphical range gets a new note that starts from the
        // StringAndFret(int) constructor.
        int[] stringIndices = GetGraphicalMinAndMaxStringIndex(editorTabEvent);
        List<Note> convertedNoteStrings = new List<Note>();
        for (int i = stringIndices[0]; i <= stringIndices[1]; i++)
        {
            Note note = new Note();
            note.StringAndFret = new StringAndFret(i);
            convertedNoteStrings.Add(note);
        }
        // The parent event's notes are replaced as well, so the model matches what is returned.
        editorTabEvent.parentTabEvent.Frets.Notes = convertedNoteStrings;
        return convertedNoteStrings;
    }

    public void OpenFretSelectionPopup(EditorTabEvent editorTabEvent)
    {
        // Active objects are deselected first so that only the popup's target stays active.
        DeselectActiveObjects();
        notationObjectController.OpenFretSelectionPopup(editorTabEvent, PopupParentRectTransform);
    }

    public void OpenChordSelectionPopup(EditorTabEvent editorTabEvent)
    {
        DeselectActiveObjects();
        notationObjectController.OpenChordSelectionPopup(editorTabEvent, PopupParentRectTransform);
    }

    public EditorTabEvent CreateNoteOnString(Vector2 eventHandlerLocalPosition)
    {
        // Created with zero duration; the onset is floored, not rounded, so the note starts in the
        // grid cell that was clicked.
        TabEvent tabEvent = new TabEvent(coordsToExerciseTimeConverter.GetTimeFromCoordinate(eventHandlerLocalPosition.x), 0, new TabFrets());
        tabEvent.OnsetTick = FloorToEditorGridDivision(tabEvent.OnsetTick);
        StringAndFret stringAndFret = new StringAndFret(0);
        stringAndFret.StringIndex = GetClosestStringIndex(new Vector3(0,eventHandlerLocalPosition.y));
        tabEvent.Frets.Notes.Add(new Note(stringAndFret));
        // The editor object is rendered before the event is inserted into the tab.
        EditorTabEvent editorTabEvent = notationObjectController.RenderEditorTabEvent(tabEvent);
        musicScoreTab.Insert(tabEvent);
        return editorTabEvent;
    }

    public void FinalizeChordCreation()
    {
        notationObjectController.ReDraw();
    }

    /// <summary>
    /// dropping an estimated chord in any location on a non-conflicting empty space on track will now first snap the
    /// chord/note to grid (1/8 division) and then create a notation object with the newly snapped coordinates (as created
    /// by snapping). This is done because otherwise there is a chance the object is saved at illegal coordinates (such as
    /// starting and ending between two measure start ticks).
    /// </summary>
    public void CreateChordOrNoteFromEstimation(TimeSpan estimationStartInAudio, TimeSpan estimationDurationInAudio, Pitch rootPitch, KindValue chordType, bool allowMeasureSpilling = true)
    {
        int ticksInAQuarterNote = GetTicksPerQuarter();
        // An eighth-note grid, half a quarter; for example, 480 ticks per quarter gives 240.
        int timeGridDivisionInTicks = (musicScoreTab.TicksPerQuarter / 2); //  giving 8th note sized grid which equals 2 divisions per quarter
        int chordStartTick = estimationStartInAudio.GetTickForTimeSpan(GetTicksPerQuarter());

        // Holds the measure count; the last measure's end tick is the upper limit for the chord
        // start.
        int lastMeasureStartTick = musicScoreTab.TabMeasures.Count;
        // Start ticks at or below zero become 0, and others round to the nearest eighth; for
        // example, 250 becomes 240.
        chordStartTick = RoundToTickDivision(chordStartTick, timeGridDivisionInTicks);

        // A start outside 0 up to the end tick of the last measure creates nothing.
        if (chordStartTick < 0 || chordStartTick >= musicScoreTab.TabMeasures[lastMeasureStartTick - 1].GetMeasureEndTick(ticksInAQuarterNote))
        {
            return;
        }

        var bassNotePitchClass = rootPitch;
        int chordEndTick =
            RoundToTickDivision((estimationStartInAudio + estimationDurationInAudio).GetTickForTimeSpan(ticksInAQuarterNote), timeGridDivisionInTicks);
        int initialChordDurationInTicks = (chordEndTick - chordStartTick);

        // A start and end that round to the same eighth give a duration of zero, and the estimate
        // is dropped.
        if (initialChordDurationInTicks <= 0)
        {
            Debug.Log("Not creating a chord with no duration");
            return;
        }

        // Holds the index of the measure that contains the start tick, not a tick.
        int measureStartTick = musicScoreTab.FindMeasureIndexForTick(chordStartTick);
        TabMeasure measure = musicScoreTab.TabMeasures[measureStartTick];

        int measureDurationInTicks = measure.GetMeasureDurationInTicks(ticksInAQuarterNote);
        // Bass guitar gets a single lowest possible note for the root pitch class; other
        // instruments get a chord shape.
        TabEvent tabEvent = instrument == Instrument.BASSGUITAR
            ? CreateSingleNoteEventOnTick(chordStartTick, initialChordDurationInTicks, bassNotePitchClass, chordType)
            : CreateChordEventOnTick(chordStartTick, initialChordDurationInTicks, bassNotePitchClass, chordType);

        // this will cause the tab event to stay on the measure on which it was drawn to. If user drags the
        // tab event to another measure that will cause a rerender but that's ok.
        if (allowMeasureSpilling && tabEvent.Duration > measureDurationInTicks)
        {
            musicScoreTab.SplitTabEventByMeasures(tabEvent, ticksInAQuarterNote, timeGridDivisionInTicks);
        }
    }

    public void DeselectActiveObjects()
    {
        notationObjectController.DeselectActiveObjects();
    }

    public Vector2 MapPointerToNotationObjectRootPos(PointerEventData eventData)
    {
        Vector2 localPoint;
        // Screen point to local point in the notation controller's rect, using the camera that
        // received the press.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(this.notationObjectController.gameObject.GetComponent<RectTransform>(), eventData.position, eventData.pressEventCamera, out localPoint);

        return localPoint;
    }

    public Vector2 MapFromBackgroundScrollRectToNotationObjectRootPos(PointerEventData eventData)
    {
        Vector2 anchoredPosition;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(this.notationObjectController.gameObject.GetComponent<RectTransform>(),
             eventData.position, eventData.pressEventCamera, out anchoredPosition);
        return anchoredPosition;
    }

    public void EndScrollDrag()
    {
        tabCameraPositioner.EndScrollDrag();
    }

    public Vector2 MapPointerToBackgroundObjectRootPos(PointerEventData eventData)
    {
        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(this.backgroundObjectController.gameObject.GetComponent<RectTransform>(), eventData.position, eventData.pressEventCamera, out localPoint);
        return localPoint;
    }

    public int FloorToEditorGridDivision(int ticks)
    {
        // Negative and zero ticks give 0.
        if (ticks <= 0)
        {
            return 0;
        }
        // Integer division already truncates, so the Floor keeps the value as is; for example, 170
        // ticks on a 60-tick grid gives 2 * 60 = 120.
        return ((int)Mathf.Floor(ticks / TicksPerGridDivision) * TicksPerGridDivision);
    }
    
    public int RoundToEditorGridDivision(int ticks)
    {
        return RoundToTickDivision(ticks, TicksPerGridDivision);
    }

    public int RoundToTickDivision(int ticks, int division)
    {
        // Ticks at or below zero give 0, so a result is never negative.
        if (ticks <= 0)
        {
            return 0;
        }
        // Rounds to the nearest multiple; for example, 350 ticks on a 240-tick division gives 350
        // / 240 = 1.46, so 1 * 240 = 240.
        return ((int)Mathf.Round((float)ticks / division) * division);
    }

    public void OverrideTempoChangesWithSingleGlobalValue()
    {
        // Every tempo change in the tab is replaced with one change holding the editor's
        // TempoInBPM.
        musicScoreTab.TempoChanges.Clear();
        MusicChangeEvent<Tempo> userSetChangeEvent = new MusicChangeEvent<Tempo>();
        userSetChangeEvent.ChangedProperty.BeatsPerMinute = TempoInBPM;
        musicScoreTab.TempoChanges.Add(userSetChangeEvent);
    }
    
    public TimeSpan GetTabTickPositionInAudio(int tick)
    {
        // Converts a tick into a time in the audio using the tab together with
        // MusicScoreTabEx.TimeGrid.
        return TabEditorUtils.GetSoundPositionForTab(musicScoreTab, tick, MusicScoreTabEx.TimeGrid);
    }

    public void GuessFretOrChord(EditorTabEvent editorTabEvent)
    {
        var tabEvent = editorTabEvent.parentTabEvent;
        int numberOfNotesInTabEvent = tabEvent.Frets.Notes.Count;

        // Nothing is guessed until audio analysis has produced chroma data.
        ChromaData chroma = ChromaData;
        if (chroma == null)
        {
            return;
        }

        TimeRange timeRange = TimeRange.FromStartAndEnd(
            GetTabTickPositionInAudio(tabEvent.OnsetTick),
            GetTabTickPositionInAudio(tabEvent.EndTick));

        // The event's audio range must have positive length, start at or after zero and end before
        // the chroma data ends.
        if (timeRange.Duration <= TimeSpan.Zero || timeRange.Start < TimeSpan.Zero || timeRange.End >= chroma.Duration)
        {
            return;
        }

        // One note means only its fret is guessed on its current string; more notes mean a chord
        // is guessed.
        if (numberOfNotesInTabEvent == 1) //guess note
        {
            var averageChromaOverQuarterNote = Chroma.AverageChromaForPeriod(chroma.ChromaFrames, chroma.Parameters, timeRange.Start, timeRange.Duration);
            // The index of the strongest chroma bin is taken as the pitch class.
            var pitchClassWithMaxValue = (PitchClass)Drasaren.VectorToolsAPI.VectorAPI.FindMaxValueIndex(averageChromaOverQuarterNote.Data, 0, averageChromaOverQuarterNote.Length);
            var note = tabEvent.Frets.Notes.First();

            
            var openNoteValue = Tuning.OpenStringMidiNotes[note.StringAndFret.StringIndex];
            // The lowest fret on this string's open note that gives the guessed pitch class.
            var fretNumber = pitchClassWithMaxValue.LowestFret(openNoteValue);
            Debug.Log("Guessed single note on " + timeRange + " as " + pitchClassWithMaxValue);

            editorTabEvent.SetSingleNoteFretNumber(fretNumber);
        }
        else //guess chord
        {
            var config = chroma.Parameters;
            // Chroma frames per second; for example, a rate of 44100 with a hop of 2205 gives 20.
            double chromaFramesPerSecond = (double)config.sampleRate / (double)config.frameHop;
            int startFrame = (int)(chromaFramesPerSecond * timeRange.Start.TotalSeconds);
            // Used as the frame count for GetRange; for example, at 20 frames per second a 1.5 s
            // start gives frame 30, and a 2 s duration gives 40 frames.
            int endFrame = (int)Math.Floor (chromaFramesPerSecond * timeRange.Duration.TotalSeconds);

            var cowboyChordGuessService = new PrivarenCowboyChordGuessService();
            Harmony harmony = cowboyChordGuessService.CowboyChordGuess(chroma.ChromaFrames.GetRange(startFrame, endFrame));

            // When the guesser returns null the chord is left unchanged.
            if(harmony != null)
            {
                editorTabEvent.RootPitch = harmony.RootPitch;
                editorTabEvent.ChordType = harmony.ChordType;
                editorTabEvent.ApplyChordColors(true);
                Debug.Log("Guessed " + harmony.GetDisplayString());
            }
        }
    }

    public void PlayStringAndFret(StringAndFret stringAndFret)
    {
        // The synth is chosen from the instrument at the first call and kept until OnDestroy
        // disposes it.
        if (editorSynth == null)
        {
            switch (instrument)
            {
                case Instrument.GUITAR:
                    editorSynth = SynthFactory.SynthForInstrument(MidiInstrument.GUITAR, Tuning.OpenStringMidiNotes.Count);
                    break;
                case Instrument.UKULELE:
                    editorSynth = SynthFactory.SynthForInstrument(MidiInstrument.UKULELE, Tuning.OpenStringMidiNotes.Count);
                    break;
                case Instrument.PIANO:
                    editorSynth = SynthFactory.SynthForInstrument(MidiInstrument.PIANO, Tuning.OpenStringMidiNotes.Count);
                    break;
                case Instrument.BASSGUITAR:
                    editorSynth = SynthFactory.SynthForInstrument(MidiInstrument.BASS, Tuning.OpenStringMidiNotes.Count);
                    break;
                default:
                    // Default to guitar
                    editorSynth = SynthFactory.SynthForInstrument(MidiInstrument.GUITAR, Tuning.OpenStringMidiNotes.Count);
                    break;
            }
        }
        if (editorSynth != null)
        {
            // Open string note plus fret for the current tuning, played at once for one second.
            int midiNoteNumber = MusicScore.Utilities.GetMidiNoteForStringAndFret(Tuning, stringAndFret);
            editorSynth.PlayMidiNote(Mathf.RoundToInt(midiNoteNumber), TimeSpan.Zero, TimeSpan.FromSeconds(1f));
        }
    }

    public void CancelUnfinishedNewNotesAndEdits()
    {
        // Unfinished new notes are cancelled, the group popup is closed, and the paste flow is
        // ended.
        notationObjectController.CancelUnfinishedNewNotes();
        CloseGroupSelectionPopup();
        HandlePasteFlowEnded();
    }

    public List<EditorTabEvent> GetTabEventsIntersectingWithMarquee(RectTransform marqueeTransform)
    {
        return notationObjectController.GetTabEventsIntersectingWithMarquee(marqueeTransform);
    }

    public void ResizeMarquee(MarqueeSelection marquee, Vector2 marqueeStart, Vector2 marqueeCurrent)
    {
        notationObjectController.ResizeMarquee(marquee, marqueeStart, marqueeCurrent);
    }

    public MarqueeSelection CreateMarquee(Vector2 marqueeStart, MarqueeSelection existingMarquee)
    {
        return notationObjectController.CreateMarquee(marqueeStart, existingMarquee, this);
    }

    /// <summary>
    /// The argument is rounded to the grid and used as the tick the paste popup, the clipboard
    /// cache and the ghost events start from.
    /// </summary>
    public void HandleGhostPasteStarted(int pastedSingleNoteDurationTick)
    {
        // Set first, so that background short clicks during the ghost paste do not end the flow.
        IsInPasteMode = true;
        int tickOnCursor = RoundToEditorGridDivision(pastedSingleNoteDurationTick); 
        var pasteSelectionPopup = notationObjectController.OpenPasteSelectionPopup(tickOnCursor, PopupParentRectTransform);
        pasteSelectionPopup.ShowPasteButton(true);
        clipboardBackingField.Cache(tickOnCursor);
        notationObjectController.CreateGhostPasteTabEvents(Clipboard.Selection());
    }

    public void HandleBackFromGhostPaste()
    {
        // Leaves ghost paste but keeps the selection; if events are still selected, the group
        // popup opens again.
        IsInPasteMode = false;
        notationObjectController.ClearGhostPasteClipboard();
        if (clipboardBackingField.HasSelectedEvents)
        {
            groupSelectionPopup = notationObjectController.OpenGroupSelectionPopup(clipboardBackingField.HandlePastePopupBackNavigation(), PopupParentRectTransform, HandleCopyButtonClicked);
        }
    }

    /// <summary>
    /// An empty clipboard changes nothing; otherwise the clipboard selection is inserted over what
    /// is there, and the marquee and paste flow are cleared.
    /// </summary>
    public void PasteClipboardContents(int pasteTick)
    {
        if (Clipboard.IsEmpty)
        {
            return;
        }
        musicScoreTab.InsertEventsAndOverride(Clipboard.Selection());
        notationObjectController.ReDraw();
        backgroundObjectController.ClearMarquee();
        HandlePasteFlowEnded();
    }

    public void ClearMarquee()
    {
        backgroundObjectController.ClearMarquee();
    }

    public void HandleBackgroundShortClick()
    {
        // During paste mode short clicks on the background are ignored, so the ghost paste and its
        // popup stay.
        if (!isInPasteMode)
        {
            HandlePasteFlowEnded();
            CloseGroupSelectionPopup();
        }
    }

    public void CancelEventSelection()
    {
        Clipboard.ClearSelectedEvents();
        CloseGroupSelectionPopup();
    }

    public void HandleOnDragStart()
    {
        CloseGroupSelectionPopup();
    }

    /// <summary>
    /// Both bounds are inclusive: a measure that starts exactly at endTick is included.
    /// </summary>
    private List<TabMeasure> GetRemovedMeasuresInRange(int startTick, int endTick)
    {
        List<TabMeasure> removed = new List<TabMeasure>();
        foreach (TabMeasure m in musicScoreTab.TabMeasures)
        {
            if (m.MeasureStartTick >= startTick && m.MeasureStartTick <= endTick)
            {
                removed.Add(m);
            }
        }
        return removed;
    }

    /// <summary>
    /// A measure is matched when its start tick equals the onset tick of any bar edit item.
    /// </summary>
    private List<TabMeasure> GetRemovedMeasuresByEditItems(List<BarEditItem> barEditItems)
    {
        List<int> startTicks = new List<int>();
        for (int i = 0; i < barEditItems.Count; i++)
        {
            startTicks.Add(barEditItems[i].OnsetTick);
        }
        List<TabMeasure> removed = new List<TabMeasure>();
        foreach (TabMeasure measure in musicScoreTab.TabMeasures)
        {
            if (startTicks.Contains(measure.MeasureStartTick))
            {
                removed.Add(measure);
            }
        }
        return removed;
    }

    public void RemoveSelectedMeasures()
    {
        bool allMeasuresRemoved = false;
        List<BarEditItem> selectedBars = notationObjectController.GetSelectedBars();
        List<TabMeasure> removedMeasures = GetRemovedMeasuresByEditItems(selectedBars);
        // When fewer than 4 measures would remain, no measures are removed and only the events
        // inside the selected measures are deleted; for example, 5 measures with 2 selected leaves
        // 3, so only events are deleted.
        if (musicScoreTab.TabMeasures.Count - removedMeasures.Count < 4)
        {
            allMeasuresRemoved = true;
        }
        notationObjectController.ClearSelectedBars();

        if (allMeasuresRemoved)
        {
            List<TabEvent> tabEventsWithinMeasureRange = musicScoreTab.GetTabEventsInMeasureRange(removedMeasures);
            foreach (var tabEvent in tabEventsWithinMeasureRange)
            {
                musicScoreTab.Remove(tabEvent);
            }
            FinalizeMeasureUpdate(musicScoreTab);
        } 
        else
        {
            foreach (TabMeasure m in removedMeasures)
            {
                // The measure starting at tick 0 is kept even when selected.
                if (m.MeasureStartTick == 0)
                {
                    // The first measure is never removed
                } else
                {
                    musicScoreTab.Remove(m);
                }
            }
            FinalizeMeasureUpdate(musicScoreTab);
        }
    }

    public void HandlePasteFlowEnded()
    {
        // Ghost events are cleared and the clipboard restored before the selection is cancelled,
        // and the paste flag is reset last.
        notationObjectController.ClearGhostPasteClipboard();
        Clipboard.Restore();
        CancelEventSelection();
        IsInPasteMode = false;
    }

    public void HandleLongClickWhenClipboardNotEmpty(EditorTabEvent editorTabEvent)
    {
        // A long click on an event outside the current selection ends the paste flow and puts that
        // event into edit mode; long clicks inside the selection do nothing here.
        if (!Clipboard.SelectedEditorTabEvents().Contains(editorTabEvent))
        {
            HandlePasteFlowEnded();
            editorTabEvent.ToggleEditMode();
        }
    }

    public void HandleMarqueeSelection(RectTransform marqueeTransform)
    {
        Clipboard.HandleMarqueeSelection(marqueeTransform);
        // The group popup opens only if the marquee selected at least one event.
        if (clipboardBackingField.HasSelectedEvents)
        {
            groupSelectionPopup = notationObjectController.OpenGroupSelectionPopup(clipboardBackingField.HandlePastePopupBackNavigation(), PopupParentRectTransform,
                HandleCopyButtonClicked);
        }
    }

    public void HandleCopyButtonClicked()
    {
        // The selection is copied, then each selected object plays its copied animation.
        Clipboard.CopyCurrentSelection();
        foreach (EditorTabEvent editorTabEvent in Clipboard.SelectedEditorTabEvents())
        {
            editorTabEvent.AnimateCopied();
        }
    }

    public bool HasGroupSelection
    {
        get
        {
            return Clipboard.HasSelectedEvents;
        }
    }

    public bool IsClipboardEmpty
    {
        get { return Clipboard.IsEmpty; }
    }

    public bool IsInPasteMode
    {
        get
        {
            return isInPasteMode;
        }

        private set
        {
            isInPasteMode = value;
        }
    }
    #endregion

    #region private methods

    private TabEvent CreateSingleNoteEventOnTick(int chordOnsetTick, int chordDurationTick, Pitch bassNotePitchClass, KindValue chordType)
    {
        // The same pitch serves as both root and bass of the harmony.
        Harmony chord = new Harmony(chordType, bassNotePitchClass, bassNotePitchClass);
        return musicScoreTab.AddLowestPossibleNoteFromBassNotePitchClass(chordOnsetTick, chordDurationTick, chord);
    }

    private TabEvent CreateChordEventOnTick(int chordOnsetTick, int chordDurationTick, Pitch bassNotePitchClass,KindValue chordType)
    {
        Harmony chord = new Harmony(chordType, bassNotePitchClass, bassNotePitchClass);
        return musicScoreTab.AddCowboyChordEvent(chordOnsetTick, chordDurationTick, chord);
    }
    
    private int GetClosestStringIndex(Vector3 position)
    {
        return notationObjectController.GetClosestStringIndex(position);
    }

    private float GetAnchoredYPositionFromStringIndex(int stringIndex)
    {
        // Out-of-range indices are logged, but the controller is still asked for a position.
        if (stringIndex < 0 || stringIndex > StringCount)
        {
            Debug.LogError("GetYPositionFromStringIndex index out of range: " + stringIndex);
        }
        return notationObjectController.GetStringLineAnchoredPosY(stringIndex);
    }

    /// <summary>
    /// Scans from the last measure backward and returns the first tempo change of the latest
    /// measure that has any; with none it returns the bpm passed in.
    /// </summary>
    private float GetScoreEndTempo(Score score, float bpm)
    {
        int measureStartCountIndex = score.Parts[0].Measures.Count - 1;
        float endTempoBpm = bpm;
        for (int i = measureStartCountIndex; i >= 0; i--)
        {
            if (score.Parts[0].Measures[i].TempoChanges.Count() > 0)
            {
                endTempoBpm = score.Parts[0].Measures[i].TempoChanges[0].ChangedProperty.BeatsPerMinute;
                break;
            }
        }
        return endTempoBpm;
    }

    /// <summary>
    /// Used when a change in measure changes affects how audio and tab scroll as alignment meta data.
    /// </summary>
    private void FinalizeMeasureUpdate(MusicScoreTab musicScoreTab, bool redraw = true)
    {
        // Start ticks are recomputed first because the alignment metadata and the re-render both
        // depend on them.
        musicScoreTab.UpdateMeasureStartTicks();

        // Get new alignment meta data from music score tab
        var metaData = MusicScoreTabEx.GetMetaData(musicScoreTab, AlignmentMetaDataInfo);

        // update the game meta data to the new alignment meta data
        EditorUICanvas.Instance.ExerciseData.SetAlignmentMetaData(metaData);

        // update music score tab visibility calculations
        if (redraw)
        {
            notationObjectController.MoveVisibleObjectsToPools();

            // update music score tab visibility calculations
            notationObjectController.RenderMeasureAndGridLinesAndTabEvents(musicScoreTab,
                TicksPerGridDivision);
            // After the pooled objects are rendered again, the controller's own ReDraw also runs.
            notationObjectController.ReDraw();
        }
        // Raised even when redraw is false, so listeners know the measures changed.
        TriggerBarEvent();
    }

    private void HandleEditorTabEventSelected(EditorTabEvent editorTabEvent, EventArgs e)
    {
        // Choosing an event outside the current group selection cancels that selection.
        if (clipboardBackingField.HasSelectedEvents && !Clipboard.SelectedEditorTabEvents().Contains(editorTabEvent))
        {
            CancelEventSelection();
        }
    }

    private void OnTuningChange()
    {
        List<string> noteNames = new List<string>();
        foreach (int openStringMidiNote in Tuning.OpenStringMidiNotes)
        {
            Pitch midiPitchClass = MusicScore.Utilities.GetPitchForMidiNote(openStringMidiNote);
            string stringName = midiPitchClass.GetNoteName();
            noteNames.Add(stringName);
        }

        // If the first and last open strings have the same note name, the first is lowercased so
        // the two labels can be told apart; for example, "E" and "E" become "e" and "E".
        if (noteNames[0] == noteNames[noteNames.Count - 1])
        {
            noteNames[0] = noteNames[0].ToLower();
        }
        EditorUICanvas.Instance.SetTunings(noteNames);
    }

    private void CloseGroupSelectionPopup()
    {
        if (groupSelectionPopup != null)
        {
            groupSelectionPopup.ClosePopup();
            this.groupSelectionPopup = null;
        }
    }

    private ChromaData ChromaData
    {
        get
        {
            var analysisData = EditorUICanvas.Instance.AudioAnalysisData;
            // Null while no audio analysis data exists, which makes GuessFretOrChord return early.
            if (analysisData == null)
                return null;
            return analysisData.ChromaData;
        }
    }
    private AlignmentMetaData AlignmentMetaDataInfo
    {
        get
        {
            var metaData = EditorUICanvas.Instance.ExerciseData;
            // Null when no exercise data is loaded; it is passed to MusicScoreTabEx.GetMetaData as
            // is.
            return metaData != null ? metaData.AlignmentMetaDataInfo : null;
        }
    }
    private void ZoomLevelChanged()
    {
        CoordsToAudioAndExerciseTimeConverter.WidthPerQuarter = WidthPerQuarter;
        coordsToExerciseTimeConverter.WidthPerQuarter = WidthPerQuarter;
    }

    #endregion
}
// ReSharper restore RedundantDefaultMemberInitializer
