/*
 * Draws an audio file's amplitude as a horizontal waveform laid against a beat grid, and lets the
 * user shift that audio against the grid by dragging it in manual align mode.
 * DrawAudioFileWaveform stores the time grid and amplitude function and rebuilds the sync lines.
 * When asked to draw completely, it then samples one amplitude per texture column across the
 * audio's beat span and writes bars into a row of textures, each at most 1024 columns wide and
 * each shown by its own RawImage. The injected coordinate converter maps between audio time, beat
 * time and x, and layout, drag and snippet code call it directly, so InjectDependencies must run
 * before drawing or dragging. Drag results leave through the injected callbacks. A separate
 * snippet texture redraws the two measures around a highlighted sync line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;
using Debug = UnityEngine.Debug;

public class WaveformVisualizer : MonoBehaviour
{
    /// <summary>
    /// Raised at the end of DrawAudioFileWaveform both on success and after a caught drawing
    /// failure, with this component as sender and empty arguments.
    /// </summary>
    public System.EventHandler WaveformRenderingFinished;

    /// <summary>
    /// Camera used to turn pointer screen points into waveform-local coordinates and to test which
    /// waveform images lie near the viewport.
    /// </summary>
    internal Camera ViewingCamera;
    /// <summary>
    /// Unity layer given to every generated raw image object and to the snippet object.
    /// </summary>
    private const int TabEditorCanvasLayer = 13;

    /// <summary>
    /// Duration in seconds of the DOTween color fade applied to the raw images when manual align
    /// mode is toggled.
    /// </summary>
    public static float HighlightTweenTime = 0.12f;
    public static float MockupPixelsPerQuarterNote = 40f;
    public static float PixelsPerQuarterNote = 40f;

    /// <summary>
    /// Tint for the waveform images outside manual align mode; waveformHighlightColor below is used
    /// while aligning.
    /// </summary>
    [SerializeField]
    private Color waveformNormalColor;

    [SerializeField]
    private Color waveformHighlightColor;

    /// <summary>
    /// Full-area object whose pointer and drag events are forwarded to the scroll router. It is
    /// active only in manual align mode and is kept one sibling before the waveform image root.
    /// </summary>
    [SerializeField]
    private GameObject backgroundEventDetector;

    [SerializeField]
    private GameObject dragHandle;

    /// <summary>
    /// Parent of all per-texture raw images. It is moved as a whole while dragging in manual align
    /// mode, and is a raycast target only then.
    /// </summary>
    [SerializeField]
    private Image waveformImageRoot;

    /// <summary>
    /// Receives a RawImage and a 512-column texture while a snippet exists; HasWaveformSnippet
    /// checks for the presence of that RawImage.
    /// </summary>
    [SerializeField]
    private GameObject waveformSnippetGo;

    /// <summary>
    /// Parent for sync lines and markers; RemoveMarkers and OverrideTimeSignatureForSyncLines scan
    /// its children.
    /// </summary>
    [SerializeField]
    private GameObject audioSyncLineRoot;

    [SerializeField]
    private AudioSyncLine audioSyncLinePrefab;

    [SerializeField]
    private AudioMarker audioMarkerPrefab;

    /// <summary>
    /// One RawImage per texture, in left-to-right order; index i shows waveformTextures[i] once the
    /// textures are assigned.
    /// </summary>
    private List<RawImage> waveformRawImages;

    /// <summary>
    /// Textures being filled during a complete draw. The list is emptied as soon as its textures
    /// are handed to the raw images, so pixel writes are only possible between creation and
    /// assignment.
    /// </summary>
    private List<Texture2D> waveformTextures;

    private Texture2D waveformSnippetTexture;

    // TimeSpan that was used to drag this waveform, added to waveform localPosition updates drag
    private TimeSpan startedDragAudioPosition;

    /// <summary>
    /// Local x of the waveform image root when a drag began, or null when no drag is in progress.
    /// </summary>
    private float? dragStartPointX;

    // Position of the mouse in local rect transform space when dragging is started
    // Used together with camera screenpoint to staticly calculate start position
    private Vector2 dragStartPositionInWaveformVisualizerRect;

    /// <summary>
    /// Beat value of audio time zero as reported by the converter, stored by DrawAudioFileWaveform.
    /// It is used both for the pixel offset of the images and as the first beat sampled.
    /// </summary>
    private double audioOffsetInBeats;

    /// <summary>
    /// Factor applied to each pointer delta x in HandleOnDrag before it moves the waveform root.
    /// </summary>
    internal Func<float> XScaleCallback;
    /// <summary>
    /// Receives the total audio shift once, when a drag ends.
    /// </summary>
    internal Action<TimeSpan> WaveformMovedCallback;
    internal Action<int, TimeSpan, TimeSpan, double?> SyncPointMovedCallback;
    internal Action ExitManualAlignModeCallback;
    /// <summary>
    /// Receives the running audio shift during a drag, and null when the drag ends.
    /// </summary>
    internal Action<TimeSpan?> UpdateAudioMoveAmountTextCallback;
    internal CoordsToAudioAndExerciseTimeConverter CoordsToAudioAndExerciseTimeConverter;
    internal ScrollEventDetecterRouter ScrollEventDetecterRouter;

    private MusicScoreTimeGrid timeGrid;
    /// <summary>
    /// Amplitude source that takes a start and an end audio time; it is kept so the snippet can be
    /// resampled later.
    /// </summary>
    private Func<TimeSpan, TimeSpan, float> amplitudeAtPixelMethod;
    private TimeSpan audioTotalLength;

    /// <summary>
    /// Half-transparent black written into snippet pixels above a bar, in place of the fully clear
    /// background used for the main textures.
    /// </summary>
    private Color snippetBackgroundColor = new Color(0f, 0f, 0f, 0.5f);
    /// <summary>
    /// Width cap for each main texture. A global column maps to texture index column / 1024 and to
    /// local x column % 1024.
    /// </summary>
    private int singleTextureMaximumWidth = 1024;
    private int singleTextureHeight = 64;
    /// <summary>
    /// On-screen height of each raw image. It is independent of the 64-row texture height, so each
    /// texture is stretched vertically.
    /// </summary>
    private int singleRawImageGameObjectHeight = 220;
    private int snippetTextureWidth = 512;

    /// <summary>
    /// Sync lines in creation order: the chosen sync points in grid order, then the end-of-audio
    /// line. GetPreviousSyncLine and GetNextSyncLine depend on this order.
    /// </summary>
    private List<AudioSyncLine> audioSyncLines;
    private MusicScore.TimeSignature globalTimeSignature;

    public MusicScore.TimeSignature GlobalTimeSignature
    {
        get
        {
            return globalTimeSignature;
        }

        set
        {
            globalTimeSignature = value;
            // Pushes the new signature to the lines that already exist; lines created later read
            // it in AddAudioSyncLineAtAudioTime.
            OverrideTimeSignatureForSyncLines();
        }
    }

    private bool isManualAlignEnabledBackingField;

    public bool IsManualAlignEnabled
    {
        get
        {
            return isManualAlignEnabledBackingField;
        }

        set
        {
            // Lines are rebuilt only on a real change, because manual mode shows every sync point
            // as a draggable line while normal mode shows only the first point and tempo changes.
            // The tint, drag handle, background detector and selectable flags below are reapplied
            // on every set.
            bool needDrawLines = isManualAlignEnabledBackingField != value;
            isManualAlignEnabledBackingField = value;

            if (needDrawLines)
            {
                DrawAudioSyncLines();
            }

            SetRawImageColors(isManualAlignEnabledBackingField);
            dragHandle.gameObject.SetActive(isManualAlignEnabledBackingField);
            SetBackgroundClickDetectorEnabled(isManualAlignEnabledBackingField);
            SetupAudioSyncLineIsSelectables();
        }
    }

    public AudioSyncLine SelectedSyncLine
    {
        get
        {
            // Returns the first selected line in list order, or null when none is selected or the
            // list is empty.
            foreach (AudioSyncLine syncLine in audioSyncLines)
            {
                if (syncLine.IsSelected)
                {
                    return syncLine;
                }
            }
            return null;
        }
    }

    // 0.1s decimal -> 0.4 amplitude
    // every full second -> 0.8 amplitude
    // 3m 27.3s -> the end has only "0.8" amplitude (partial beat)
    public static float MockupAmplitudeAtAudioTime(TimeSpan StartTime, TimeSpan endTime)
    {
        // Returns 0.8 when the interval contains the point one second past the start's seconds
        // component. Otherwise it returns 0.4 when the interval contains the start rounded up to
        // the next tenth of a second, and 0 if neither holds. For 2.05 s to 2.15 s the second
        // point is 3 s and lies outside, while the tenth is ceil(20.5) / 10 = 2.1 s and lies
        // inside, so the result is 0.4.
        float amplitude = 0f;

        // Full second
        TimeSpan fullSecond = TimeSpan.FromSeconds(StartTime.Seconds + 1);
        if (StartTime <= fullSecond && endTime >= fullSecond)
        {
            amplitude = 0.8f;
        }
        else
        {
            // 0.1 second
            TimeSpan btwBeat = TimeSpan.FromSeconds(Mathf.Ceil((float)StartTime.TotalSeconds * 10) / 10);
            if (StartTime <= btwBeat && endTime >= btwBeat)
            {
                amplitude = 0.4f;
            }
        }
        return amplitude;
    }

    public void InjectDependencies(CoordsToAudioAndExerciseTimeConverter converter, ScrollEventDetecterRouter eventDetecterRouter, Camera camera,
                                   Func<float> xScaleCallback,
                                   Action<TimeSpan> waveformMovedCallback,
                                   Action<int, TimeSpan, TimeSpan, Double?> syncPointMovedCallback,
                                   Action exitManualAlignModeCallback,
                                   Action<TimeSpan?> updateAudioMoveAmountTextCallback)
    {
        // Only stores references; drawing, drag and snippet code call the converter and callbacks
        // directly, so this must run before any of them.
        CoordsToAudioAndExerciseTimeConverter = converter;
        ScrollEventDetecterRouter = eventDetecterRouter;
        ViewingCamera = camera;
        XScaleCallback = xScaleCallback;
        WaveformMovedCallback = waveformMovedCallback;
        SyncPointMovedCallback = syncPointMovedCallback;
        ExitManualAlignModeCallback = exitManualAlignModeCallback;
        UpdateAudioMoveAmountTextCallback = updateAudioMoveAmountTextCallback;
    }

    protected void Awake()
    {
        // The lists exist from Awake onward, so the IsManualAlignEnabled setter and the clear
        // helpers can iterate them before any waveform is drawn.
        waveformRawImages = new List<RawImage>();
        waveformTextures = new List<Texture2D>();
        audioSyncLines = new List<AudioSyncLine>();

        AddEventTriggers();

        // The component, background detector and drag handle stay hidden until
        // DrawAudioFileWaveform activates the component and manual align mode enables the other
        // two.
        gameObject.SetActive(false);
        backgroundEventDetector.SetActive(false);
        dragHandle.SetActive(false);
    }

    protected void Update()
    {
        // Culls, every frame, the raw images that lie far outside the viewport.
        EnableOnlyVisibleWaveformRawImages();
    }

    /// <summary>
    /// Draws rawImages and textures for displaying the visualized audio file waveform
    ///
    /// To save gpu memory on graphics cards, the waveform will be split into multiple textures if texture width is larger than 1024.
    /// </summary>
    public bool DrawAudioFileWaveform(MusicScoreTimeGrid TimeGrid, TimeSpan AudioTimeTotalLength, float PixelsPerQuarterNote, Func<TimeSpan, TimeSpan, float> AmplitudeAtPixel, bool DrawWaveformCompletely = false)
    {
        // Start time for the total drawing duration logged below.
        DateTime finalWaveformDrawingStartedAt = DateTime.UtcNow;

        gameObject.SetActive(true);
        amplitudeAtPixelMethod = AmplitudeAtPixel;
        audioTotalLength = AudioTimeTotalLength;
        timeGrid = TimeGrid;
        // Sync lines are rebuilt from the new grid before layout. The texture step below runs only
        // when DrawWaveformCompletely is true; otherwise only the sizes and positions of the
        // existing images change.
        DrawAudioSyncLines();

        // Two widths are computed: the on-screen span of the audio at the current zoom, and the
        // texture column count, which is total beats times PixelsPerQuarterNote rounded up.
        var totalOnScreenAudioWidth = GetAudioGameObjectTotalWidthInCurrentZoom(AudioTimeTotalLength);
        var audioTimeTotalWidth = GetTotalTextureStaticWidth(AudioTimeTotalLength, PixelsPerQuarterNote);

        // Audio offset in quarter notes
        // Actually the audio offset is the amount of quarter notes that are represented before
        //  the audio 0s starting point (so quarter note of -5 means that there are 5 quarter notes before audio starts)
        audioOffsetInBeats = CoordsToAudioAndExerciseTimeConverter.CoordinateToBeatTime(TimeSpan.Zero);

        // Audio offset in absolute pixels
        var audioGameObjectOffsetPixels = (float)(audioOffsetInBeats * PixelsPerQuarterNote);

        // With audioOffsetInBeats of -5 and 40 pixels per quarter note, the offset is -200 texture
        // columns; ResizeWaveformRawImageGameObjects scales it to screen units.
        ResizeWaveformTextures(audioTimeTotalWidth, totalOnScreenAudioWidth, audioGameObjectOffsetPixels, DrawWaveformCompletely);

        // A waiting screen is started, and later stopped on the success path, only if none was
        // already visible, so an outer waiting screen is left to its owner.
        bool isNewWaitingNeeded = !MenuPage<GenericWaitingScreen>.Visible.Value;

        if (DrawWaveformCompletely)
        {
            if (isNewWaitingNeeded)
            {
                GenericWaitingScreen.StartWaiting(gameObject, "Loading...", false, null);
            }
            try
            {
                // Beats covered by one texture column; 100 beats at 40 pixels per quarter note
                // gives 4000 columns and 0.025 beats per column.
                var amountToSkipPerPixel = GetAudioTotalBeats(AudioTimeTotalLength) / audioTimeTotalWidth;

                for (int currentPixel = 0; currentPixel < audioTimeTotalWidth; currentPixel++)
                {
                    // Each column samples the window from half a column before its beat to half a
                    // column after it, converted to audio time, so neighbouring windows meet in
                    // beat space without a gap.
                    var beatAtCurPixel = (amountToSkipPerPixel * currentPixel) + (float)audioOffsetInBeats;
                    var audioTimeStart = CoordsToAudioAndExerciseTimeConverter.BeatToCoordinateTime(beatAtCurPixel - (0.5f * amountToSkipPerPixel));
                    var audioTimeEnd = CoordsToAudioAndExerciseTimeConverter.BeatToCoordinateTime(beatAtCurPixel + (0.5f * amountToSkipPerPixel));

                    float amplitude = AmplitudeAtPixel(audioTimeStart, audioTimeEnd);
                    DrawAmplitudeLineToCorrectTexture(amplitude, currentPixel, false);
                }
                // Pixel writes are batched and uploaded once per texture here, which is why the
                // loop passes false for immediate apply.
                waveformTextures.ForEach(tex => tex.Apply());
                // After this call waveformTextures is empty, and the textures are held only by the
                // raw images.
                AssignWaveformTexturesToRawImages();

                // Uses the first Text found among the children. It shows the minutes and seconds
                // of the audio length and is hidden for a zero length.
                Text waveformTotalLengthText = GetComponentInChildren<Text>();
                waveformTotalLengthText.text = string.Format("{0:mm\\:ss}", AudioTimeTotalLength);
                waveformTotalLengthText.gameObject.SetActive(AudioTimeTotalLength != TimeSpan.Zero);
            }
            catch (Exception ex)
            {
                // A failure inside the loop or the assignment stops the waiting screen, hides the
                // waveform and still raises WaveformRenderingFinished before returning false.
                Debug.LogError(ex);
                GenericWaitingScreen.StopWaiting(this.gameObject);
                gameObject.SetActive(false);

                if (this.WaveformRenderingFinished != null)
                {
                    this.WaveformRenderingFinished(this, EventArgs.Empty);
                }
                return false;
            }

            if (isNewWaitingNeeded)
            {
                GenericWaitingScreen.StopWaiting(this.gameObject);
            }
        }

        // Places the background detector directly before the waveform image root among its
        // siblings, so it draws behind the waveform and the waveform takes pointer events first
        // where the two overlap.
        backgroundEventDetector.transform.SetSiblingIndex(waveformImageRoot.transform.GetSiblingIndex() - 1);

        var totalDrawingDuration = (DateTime.UtcNow - finalWaveformDrawingStartedAt).Duration();
        Debug.Log("Drawing took in total: " + totalDrawingDuration.TotalMilliseconds + " milliseconds");

        if (this.WaveformRenderingFinished != null)
        {
            this.WaveformRenderingFinished(this, EventArgs.Empty);
        }

        return true;
    }

    public void DrawAudioSyncLines()
    {
        // Every call destroys and recreates all sync lines, so selections and references to old
        // lines do not survive it.
        ClearAudioSyncLines();

        List<MusicScoreTimeGrid.MusicScoreTimeSyncPoint> syncPoints = timeGrid.synchronizationPoints;

        // Minimum change in beats per second between neighbouring sync points for a line to be
        // shown outside manual align mode.
        double amountToDrawTempoSyncLine = 0.002;
        List<MusicScoreTimeGrid.MusicScoreTimeSyncPoint> significantTempoChanges = GetSignificantTempoChangeSyncPoints(syncPoints, amountToDrawTempoSyncLine);

        for (int i = 0; i < syncPoints.Count; i++)
        {
            var syncPoint = syncPoints[i];

            // In manual align mode every sync point gets a draggable line; otherwise only the
            // first point and significant tempo changes appear. Index 0 becomes the master line.
            if (IsManualAlignEnabled || (significantTempoChanges.Contains(syncPoint)))
            {
                AddAudioSyncLineAtAudioTime(syncPoint, IsManualAlignEnabled, true, (i == 0));
            }
        }

        // No end line is added when the stored audio length is zero.
        if (audioTotalLength == TimeSpan.Zero)
        {
            return;
        }

        // Add "last" measure border
        int lastSyncPointIndex = syncPoints.Count - 1;
        // The end line sits one measure after the last sync point, at beat rolledOutBeatIndex +
        // beatsPerMeasure, so a non-zero length needs at least one sync point. Its duration is
        // that beat converted to audio time and back, minus the beat itself.
        MusicScoreTimeGrid.MusicScoreTimeSyncPoint lastSyncPoint = syncPoints[lastSyncPointIndex];
        var rolledOutIndex = lastSyncPoint.rolledOutMeasureIndex + 1;
        var measureIndex = 0;
        TimeSpan lastSyncPointAudioTime = CoordsToAudioAndExerciseTimeConverter.BeatToCoordinateTime(lastSyncPoint.rolledOutBeatIndex + lastSyncPoint.beatsPerMeasure);
        double lastSyncPointBeat = lastSyncPoint.rolledOutBeatIndex + lastSyncPoint.beatsPerMeasure;
        double lastSyncPointBeatLength = CoordsToAudioAndExerciseTimeConverter.CoordinateToBeatTime(lastSyncPointAudioTime);
        double lastSyncPointDuration = lastSyncPointBeatLength - lastSyncPointBeat;
        // The end point reuses the last point's tempo and takes the next rolled-out measure index,
        // measure index 0 and null for the final argument.
        MusicScoreTimeGrid.MusicScoreTimeSyncPoint syncPointAtTheEnd =
            new MusicScoreTimeGrid.MusicScoreTimeSyncPoint(rolledOutIndex, measureIndex,
                                        lastSyncPointAudioTime,
                                        lastSyncPointDuration,
                                        lastSyncPoint.beatsPerSecond,
                                        lastSyncPoint.rolledOutBeatIndex + lastSyncPoint.beatsPerMeasure,
                                        null);

        // The end line follows manual mode for dragging, but its tempo control is off and it is
        // never the master line.
        AddAudioSyncLineAtAudioTime(syncPointAtTheEnd, IsManualAlignEnabled, false);
    }

    public void AddMarker(TimeSpan AudioPosition, Color DrawColor, string Label, bool DebugMarker = false)
    {
        // Markers are placed at the converter's x for the audio time with y 0, and are parented
        // under the sync line root, where RemoveMarkers finds them.
        var pos = new Vector2(CoordsToAudioAndExerciseTimeConverter.AudioTimeToCoordinate(AudioPosition), 0);
        AudioMarker marker = audioSyncLineRoot.InstantiateAndPrepare<AudioMarker>(audioMarkerPrefab, false);
        marker.AnchoredPosition = pos;
        marker.Color = DrawColor;
        marker.Label = Label;
        marker.IsDebugMarker = DebugMarker;
    }

    public void RemoveMarkers()
    {
        // Only active markers are found, since GetComponentsInChildren is called without
        // includeInactive.
        AudioMarker[] oldSyncLines = audioSyncLineRoot.GetComponentsInChildren<AudioMarker>();
        foreach (AudioMarker syncLine in oldSyncLines)
        {
            DestroyObject(syncLine.gameObject);
        }
    }

    public void SetPositionX(float AudioPositionXOffset)
    {
        // Moves the whole visualizer horizontally in its parent's space; dragging moves only the
        // image root inside it.
        GetComponent<RectTransform>().SetLocalPositionX(AudioPositionXOffset);
    }

    #region Event Triggers

    private void AddEventTriggers()
    {
        // Drags on the waveform image shift the audio in manual mode; events on the background are
        // handed to the scroll router.
        EventTriggers.AddListener(waveformImageRoot.gameObject, EventTriggerType.BeginDrag, HandleBeginDrag);
        EventTriggers.AddListener(waveformImageRoot.gameObject, EventTriggerType.Drag, HandleOnDrag);
        EventTriggers.AddListener(waveformImageRoot.gameObject, EventTriggerType.EndDrag, HandleEndDrag);

        EventTriggers.AddListener(backgroundEventDetector.gameObject, EventTriggerType.PointerDown, HandleBackgroundPointerDown);
        EventTriggers.AddListener(backgroundEventDetector.gameObject, EventTriggerType.BeginDrag, HandleBackgroundBeginDrag);
        EventTriggers.AddListener(backgroundEventDetector.gameObject, EventTriggerType.Drag, HandleBackgroundOnDrag);
        EventTriggers.AddListener(backgroundEventDetector.gameObject, EventTriggerType.EndDrag, HandleBackgroundEndDrag);
    }

    private void HandleBackgroundPointerDown(BaseEventData EventData)
    {
        // Only pointer events are forwarded; the other three background handlers below apply the
        // same filter.
        PointerEventData pointerEventData = EventData as PointerEventData;
        if (pointerEventData == null)
        {
            return;
        }

        ScrollEventDetecterRouter.HandleBackgroundEventDetectorPointerDown(EventData);
    }

    private void HandleBackgroundBeginDrag(BaseEventData EventData)
    {
        PointerEventData pointerEventData = EventData as PointerEventData;
        if (pointerEventData == null)
        {
            return;
        }

        ScrollEventDetecterRouter.HandleBackgroundEventDetectorBeginDrag(EventData);
    }

    private void HandleBackgroundOnDrag(BaseEventData EventData)
    {
        PointerEventData pointerEventData = EventData as PointerEventData;
        if (pointerEventData == null)
        {
            return;
        }

        ScrollEventDetecterRouter.HandleBackgroundEventDetectorOnDrag(EventData);
    }

    private void HandleBackgroundEndDrag(BaseEventData EventData)
    {
        PointerEventData pointerEventData = EventData as PointerEventData;
        if (pointerEventData == null)
        {
            return;
        }

        ScrollEventDetecterRouter.HandleBackgroundEventDetectorEndDrag(EventData);
    }

    private void HandleBeginDrag(BaseEventData EventData)
    {
        if (IsManualAlignEnabled)
        {
            PointerEventData pointerEventData = EventData as PointerEventData;
            if (pointerEventData == null)
            {
                return;
            }

            // The root's x and the pointer's local x at drag start are both kept, so each frame's
            // shift is computed from the start state rather than from the previous frame.
            dragStartPointX = waveformImageRoot.transform.localPosition.x;
            dragStartPositionInWaveformVisualizerRect = new Vector2();
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                waveformImageRoot.GetComponent<RectTransform>(),
                pointerEventData.pointerCurrentRaycast.screenPosition,
                this.ViewingCamera,
                out dragStartPositionInWaveformVisualizerRect);
            // Audio time under the pointer at drag start; every reported shift is measured against
            // it.
            startedDragAudioPosition = CoordsToAudioAndExerciseTimeConverter.CoordinateToAudioTime(dragStartPositionInWaveformVisualizerRect.x);
        }
    }

    private void HandleOnDrag(BaseEventData EventData)
    {
        if (IsManualAlignEnabled)
        {
            PointerEventData pointerEventData = EventData as PointerEventData;
            if (pointerEventData == null)
            {
                return;
            }

            // The root moves by the pointer delta scaled by XScaleCallback. The pointer's start
            // local x plus the root's total movement is then converted to audio time. For example,
            // if the start x maps to 10.0 s and the start x plus 50 units maps to 10.5 s, the text
            // shows 0.5 s.
            waveformImageRoot.transform.localPosition += new Vector3(pointerEventData.delta.x * XScaleCallback(), 0);

            float currentDragAmount = waveformImageRoot.transform.localPosition.x - (dragStartPointX ?? 0);
            TimeSpan currentDragAudioPosition = CoordsToAudioAndExerciseTimeConverter.CoordinateToAudioTime(dragStartPositionInWaveformVisualizerRect.x + currentDragAmount);
            TimeSpan audioSyncMoveAmount = currentDragAudioPosition - startedDragAudioPosition;
            UpdateAudioMoveAmountTextCallback(audioSyncMoveAmount);
        }
    }

    private void HandleEndDrag(BaseEventData EventData)
    {
        if (IsManualAlignEnabled)
        {
            float currentDragAmount =  waveformImageRoot.transform.localPosition.x - (dragStartPointX ?? 0);
            TimeSpan currentDragAudioPosition = CoordsToAudioAndExerciseTimeConverter.CoordinateToAudioTime(dragStartPositionInWaveformVisualizerRect.x + currentDragAmount);
            TimeSpan audioSyncMoveAmount = currentDragAudioPosition - startedDragAudioPosition;

            // The move text is cleared, the shift is reported once, and the root returns to its
            // start x, so the display afterwards depends on what the caller does with the reported
            // shift.
            UpdateAudioMoveAmountTextCallback(null);
            WaveformMovedCallback(audioSyncMoveAmount);

            if (dragStartPointX != null)
            {
                waveformImageRoot.transform.SetLocalPositionX((float)dragStartPointX);
            }

            // Clearing these marks that no drag is in progress.
            dragStartPointX = null;
            dragStartPositionInWaveformVisualizerRect = Vector2.zero;
        }
    }

    #endregion

    internal TimeSpan GetAudioTimeFromPointerData(PointerEventData EventData)
    {
        // Converts the pointer's screen position into the image root's local space and then into
        // audio time, the same mapping used at drag start.
        Vector2 localPositionResult;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            waveformImageRoot.GetComponent<RectTransform>(), EventData.pointerCurrentRaycast.screenPosition, ViewingCamera, out localPositionResult);

        TimeSpan audioTimeFromPointerPosition = CoordsToAudioAndExerciseTimeConverter.CoordinateToAudioTime(localPositionResult.x);
        return audioTimeFromPointerPosition;
    }

    private void DrawAmplitudeLineToTexture(float Amplitude, int TextureXPos, Texture2D Tex, Color BackgroundColor)
    {
        // assumption: midpoint will be 0/constant
        int midpointInTextureY = Tex.height / 2;
        // assumption: upper half if amplitude is positive, lower half if negative
        // draw upper half
        for (int currentTextureY = midpointInTextureY; currentTextureY < Tex.height; currentTextureY++)
        {
            // Fraction of the half height that this row lies above the midpoint; the row is filled
            // when the amplitude exceeds it. For a 64-row texture the midpoint is 32, and
            // amplitude 0.5 fills rows 32 to 47, because row 48 gives exactly 0.5. An amplitude of
            // 0 or below fills nothing.
            var linesHasMoreThan = (float)(currentTextureY - midpointInTextureY) / (float)midpointInTextureY;
            if (Amplitude > linesHasMoreThan)
            {
                DrawAsWaveformPixel(Tex, TextureXPos, currentTextureY);
            }
            else
            {
                DrawAsWaveformBackgroundPixel(Tex, TextureXPos, currentTextureY, BackgroundColor);
            }
        }

        // draw lower half - BRUTE FORCE USING INVERTED UPPER HALF
        for (int currentTextureY = 0; currentTextureY < midpointInTextureY; currentTextureY++)
        {
            // Row y copies row height - 1 - y, so row 0 mirrors row 63 and row 31 mirrors row 32,
            // giving a symmetric bar. This depends on the upper half being written first.
            Color colorAtInvertedY = Tex.GetPixel(TextureXPos, Tex.height - 1 - currentTextureY);

            Tex.SetPixel(TextureXPos, currentTextureY, colorAtInvertedY);
        }
    }

    private void DrawAmplitudeLineToCorrectTexture(float Amplitude, int CurrentPixelScreenWidthGlobal, bool ApplyImmediately = true)
    {
        // 1. Texture index (whole number)
        int textureIndex = Mathf.FloorToInt((float)CurrentPixelScreenWidthGlobal / (float)singleTextureMaximumWidth);

        // Column 2500 maps to texture 2500 / 1024 = 2 at local x 452. An index beyond the created
        // textures, or any call after the list has been emptied, throws.
        if (textureIndex < 0 || textureIndex > waveformTextures.Count - 1)
        {
            throw new ArgumentOutOfRangeException("Trying to index out-of-bounds waveformVisualizerImage: " + textureIndex);
        }

        // Determine which texture is being drawn to
        Texture2D curTexture = waveformTextures[textureIndex];


        // 2. Draw to correctly scaled height
        int curTextureRelativeX = CurrentPixelScreenWidthGlobal % singleTextureMaximumWidth;

        // Draw the amplitude line 
        bool isOutsideOfTextureRange = curTextureRelativeX < 0 || curTextureRelativeX >= curTexture.width;
        // The last texture can be narrower than 1024, so a local x past its width also throws.
        if (isOutsideOfTextureRange)
        {
            throw new ArgumentOutOfRangeException("Trying to index out-of-bounds textureXPos: " + curTextureRelativeX + " textureIndex: " + textureIndex);
        }
        // The main textures use a clear background, so only the bar itself is visible.
        DrawAmplitudeLineToTexture(Amplitude, curTextureRelativeX, curTexture, Color.clear);

        // 3. Apply texture (only needs to be apply once in the end)
        if (ApplyImmediately)
        {
            curTexture.Apply();
        }
    }

    private void DrawAsWaveformPixel(Texture2D Tex, int TextureXPos, int CurrentTextureY)
    {
        // Alpha8 textures store only alpha, so this writes a fully opaque pixel, and the visible
        // color comes from the RawImage tint.
        Color color = Color.black;
        Tex.SetPixel(TextureXPos, CurrentTextureY, color);
    }

    private void DrawAsWaveformBackgroundPixel(Texture2D Tex, int TextureXPos, int CurrentTextureY, Color BackgroundColor)
    {
        Tex.SetPixel(TextureXPos, CurrentTextureY, BackgroundColor);
    }

    #region Waveform Snippet (Loop Drawing)

    internal void CreateWaveformSnippet(AudioSyncLine StartLine, AudioSyncLine HighlightedLine, AudioSyncLine EndLine)
    {
        // If no highlighted line, return, if both start and end are null, return
        if (HighlightedLine == null || ((StartLine == null && EndLine == null) || HasWaveformSnippet()))
        {
            return;
        }

        // Past the guard at least one of StartLine and EndLine is set. The snippet is built only
        // once, until DestroyWaveformSnippet removes its RawImage.
        RectTransform waveformSnippetRectTransform = waveformSnippetGo.GetComponent<RectTransform>();

        if (StartLine != null)
        {
            waveformSnippetRectTransform.anchoredPosition = StartLine.AnchoredPosition;
        }
        else // start line must be eof (start of audio file)
        {
            // Without a start line, the snippet begins at the x of audio time zero, at the
            // highlighted line's y.
            var audioFileStartPosition = CoordsToAudioAndExerciseTimeConverter.AudioTimeToCoordinate(TimeSpan.Zero);
            waveformSnippetRectTransform.anchoredPosition = new Vector2(audioFileStartPosition, HighlightedLine.AnchoredPosition.y);
        }

        waveformSnippetGo.layer = (int)TabEditorCanvasLayer;

        if (EndLine == null)
        {
            // Without an end line, the width runs from the start line to the end of the audio.
            // StartLine cannot be null here, because the both-null case returned above.
            var completeSongAnchoredPosition = CoordsToAudioAndExerciseTimeConverter.AudioTimeToCoordinate(audioTotalLength);
            var completeSongDistanceToStart = completeSongAnchoredPosition - StartLine.AnchoredPosition.x;
            waveformSnippetRectTransform.sizeDelta = new Vector2(completeSongDistanceToStart, waveformSnippetRectTransform.sizeDelta.y);
        }
        else
        {
            // The width is measured from the x already assigned to the snippet, whichever branch
            // set it.
            var endLineStartXdistance = EndLine.AnchoredPosition.x - waveformSnippetRectTransform.anchoredPosition.x;
            waveformSnippetRectTransform.sizeDelta = new Vector2(endLineStartXdistance, waveformSnippetRectTransform.sizeDelta.y);
        }

        CreateWaveformSnippetRawImageAndTexture();
    }

    private void CreateWaveformSnippetRawImageAndTexture()
    {
        GameObject snippetGameObject = waveformSnippetGo;
        RawImage waveformSnippetRawImage = snippetGameObject.AddComponent<RawImage>();
        waveformSnippetRawImage.raycastTarget = false;

        // A fixed 512 by 64 texture regardless of the snippet's on-screen width; the RawImage
        // stretches it.
        waveformSnippetTexture = new Texture2D(snippetTextureWidth, singleTextureHeight, TextureFormat.Alpha8, false);
        waveformSnippetTexture.filterMode = FilterMode.Point;
        waveformSnippetTexture.wrapMode = TextureWrapMode.Clamp;

        waveformSnippetRawImage.texture = waveformSnippetTexture;
        waveformSnippetRawImage.gameObject.SetActive(true);
    }

    internal void DestroyWaveformSnippet()
    {
        // Destroy takes effect at the end of the frame, so HasWaveformSnippet can still report
        // true until then.
        Destroy(waveformSnippetGo.GetComponent<RawImage>());
        waveformSnippetGo.gameObject.SetActive(false);
    }

    // 0. Get number of beats in highlighted region
    // 1. Determine the allocated texture width proportionally for the startline=>end snippet
    // 2. Draw sound wave amplitudes with a measure range = 1 beat in duration (could also be: -numberOfBeatsInFirstMeasure)
    // 3. Draw background for 2. where the amplitude peaks
    internal void UpdateWaveformSnippetTexture(AudioSyncLine StartLine, AudioSyncLine HighlightedLine, AudioSyncLine EndLine)
    {
        if (HighlightedLine == null || (StartLine == null && EndLine == null))
        {
            return;
        }

        // Both measures are sized in beats and in seconds; a missing neighbour is estimated from
        // the audio start or end.
        double highlightedLineBeatLength = GetBeatsInMeasureOrExtrapolate(StartLine, HighlightedLine);
        double endLineBeatLength = GetBeatsInMeasureOrExtrapolate(HighlightedLine, EndLine);

        double highlightedLineSecondsLength = GetSecondsBetweenSyncLinesOrExtrapolate(StartLine, HighlightedLine);
        double endLineSecondsLength = GetSecondsBetweenSyncLinesOrExtrapolate(HighlightedLine, EndLine);

        // The 512 columns are split by beat count: 4 and 4 beats give 256 and 256, while 3 and 5
        // give floor(3 / 8 * 512) = 192 and 320. The second part takes the remainder, so the two
        // together always fill the full width.
        int texture1Width = Mathf.FloorToInt((float)(highlightedLineBeatLength / (highlightedLineBeatLength + endLineBeatLength) * waveformSnippetTexture.width));
        int texture2Width = waveformSnippetTexture.width - texture1Width;

        // Texture 1 Startmeasure (StartLine=>HighlightedLine)
        double timePerPixelInTexture1 = highlightedLineSecondsLength / texture1Width;
        // Seconds per column for the first measure, for example 2 s over 256 columns is about 7.8
        // ms. That measure starts at the start line's audio position, or at 0 s without one.
        double startMeasureStartTime = GetStartMeasureStartTimeOrExtrapolate(StartLine);

        // Texture 2 Endmeasure (HighlightedLine=>EndLine)
        double timePerPixelInTexture2 = endLineSecondsLength / texture2Width;
        // The second measure begins at the highlighted line's audio time.
        double endMeasureStartTime = HighlightedLine.AudioTime.TotalSeconds;

        // Snippet moving and resizing in eof
        if (StartLine == null)
        {
            // Only the edge cases move or resize the snippet here; between two real lines the
            // layout from CreateWaveformSnippet is kept.
            MoveAndScaleWhenInFirstMeasure(highlightedLineBeatLength, HighlightedLine, EndLine);
        }
        // Snippet moving and resizing in eof
        else if (EndLine == null)
        {
            MoveAndScaleWhenInLastMeasure(StartLine);
        }

        DrawStartingMeasureToTexture(texture1Width, timePerPixelInTexture1, startMeasureStartTime);
        DrawEndingMeasureToTexture(texture1Width, texture2Width, timePerPixelInTexture2, endMeasureStartTime);

        // One upload after both halves are written.
        waveformSnippetTexture.Apply();

        waveformSnippetGo.GetComponent<RawImage>().texture = waveformSnippetTexture;
        // The tint supplies the visible color, since the texture holds only alpha.
        waveformSnippetGo.GetComponent<RawImage>().color = Colors.Badges.Purple;
    }

    private bool HasWaveformSnippet()
    {
        return waveformSnippetGo.GetComponent<RawImage>() != null;
    }

    private void DrawStartingMeasureToTexture(int Texture1Width, double timePerPixelInTexture1, double startMeasureStartTime)
    {
        for (int pixel = 0; pixel < Texture1Width; pixel++)
        {
            // Uses the same half-column sampling window as the main waveform, but directly in
            // seconds rather than through beat conversion.
            double currentTimeForPixel = pixel * timePerPixelInTexture1 + startMeasureStartTime;
            TimeSpan timeStartForSamples = TimeSpan.FromSeconds(currentTimeForPixel - 0.5 * timePerPixelInTexture1);
            TimeSpan timeEndForSamples = TimeSpan.FromSeconds(currentTimeForPixel + 0.5 * timePerPixelInTexture1);

            float amplitude = amplitudeAtPixelMethod(timeStartForSamples, timeEndForSamples);
            DrawAmplitudeLineToTexture(amplitude, pixel, waveformSnippetTexture, snippetBackgroundColor);
        }
    }

    private void DrawEndingMeasureToTexture(int IntTexture1Width, int IntTexture2Width, double timePerPixelInTexture2, double endMeasureStartTime)
    {
        for (int pixel = 0; pixel < IntTexture2Width; pixel++)
        {
            double currentTimeForPixel = pixel * timePerPixelInTexture2 + endMeasureStartTime;
            TimeSpan timeStartForSamples = TimeSpan.FromSeconds(currentTimeForPixel - 0.5 * timePerPixelInTexture2);
            TimeSpan timeEndForSamples = TimeSpan.FromSeconds(currentTimeForPixel + 0.5 * timePerPixelInTexture2);

            float amplitude = amplitudeAtPixelMethod(timeStartForSamples, timeEndForSamples);
            // Columns are offset by the first measure's width. Because texture2Width is the
            // remainder of the total, this check holds for every column when called from
            // UpdateWaveformSnippetTexture.
            int pixelPositionInWholeWaveform = pixel + IntTexture1Width;
            if (pixelPositionInWholeWaveform < waveformSnippetTexture.width)
            {
                DrawAmplitudeLineToTexture(amplitude, pixel + IntTexture1Width, waveformSnippetTexture, snippetBackgroundColor);
            }
            else
            {
                Debug.LogError("Trying to index waveformSnippetTexture out-of-bounds: " + pixelPositionInWholeWaveform);
            }
        }
    }

    #endregion

    private void AddAudioSyncLineAtAudioTime(MusicScoreTimeGrid.MusicScoreTimeSyncPoint SyncPoint, bool Draggable, bool TempoControlActive = true, bool IsMasterSyncLine = false)
    {
        // Each line is named after the prefab plus its position in the list, and is placed at the
        // converter's x for its sync point's audio time.
        AudioSyncLine audioSyncMarker = audioSyncLineRoot.transform.InstantiateAndPrepare<AudioSyncLine>(audioSyncLinePrefab, true);
        audioSyncMarker.name = audioSyncLinePrefab.name + audioSyncLines.Count;
        audioSyncMarker.AnchoredPosition = new Vector2(CoordsToAudioAndExerciseTimeConverter.AudioTimeToCoordinate(SyncPoint.AudioPosition),
                                                       0f);

        audioSyncMarker.InjectDependencies(this, SyncPoint, Draggable);
        audioSyncMarker.IsTempoControlActive = TempoControlActive;
        // Only the master line offers time signature control and editable tempo, while every line
        // receives the global time signature.
        audioSyncMarker.IsMasterSyncLine = IsMasterSyncLine;
        audioSyncMarker.TimeSignature = GlobalTimeSignature;
        audioSyncMarker.IsTimeSignatureControlActive = IsMasterSyncLine;
        audioSyncMarker.IsTempoControlReadOnly = !IsMasterSyncLine;

        audioSyncLines.Add(audioSyncMarker);
    }

    private void OverrideTimeSignatureForSyncLines()
    {
        // Walks the root's children rather than audioSyncLines, skipping children that have no
        // AudioSyncLine component.
        for (int i = 0; i < audioSyncLineRoot.transform.childCount; i++)
        {
            AudioSyncLine syncLine = audioSyncLineRoot.transform.GetChild(i).GetComponent<AudioSyncLine>();
            if (syncLine != null)
            {
                syncLine.TimeSignature = GlobalTimeSignature;
            }
        }
    }

    private void ClearAudioSyncLines()
    {
        // Destroys the line objects and empties the list, so new line names restart their
        // numbering at zero.
        audioSyncLines.ForEach(SyncLine => Destroy(SyncLine.gameObject));
        audioSyncLines.Clear();
    }

    private void SetupAudioSyncLineIsSelectables()
    {
        foreach (AudioSyncLine audioSyncLine in audioSyncLines)
        {
            // Lines accept selection only in manual align mode.
            audioSyncLine.IsSelectable = IsManualAlignEnabled;
        }
    }

    internal AudioSyncLine GetPreviousSyncLine(AudioSyncLine SyncLine)
    {
        // Returns null for the first line and for a line not in the list, since IndexOf gives -1
        // then.
        int index = audioSyncLines.IndexOf(SyncLine);
        if (index > 0)
        {
            return audioSyncLines[index - 1];
        }
        else
        {
            return null;
        }
    }

    internal AudioSyncLine GetNextSyncLine(AudioSyncLine SyncLine)
    {
        // Returns null for the last line.
        int index = audioSyncLines.IndexOf(SyncLine);
        if (index < audioSyncLines.Count - 1)
        {
            return audioSyncLines[index + 1];
        }
        else
        {
            return null;
        }
    }

    private float GetAudioGameObjectTotalWidthInCurrentZoom(TimeSpan AudioTimeTotalLength)
    {
        // Span in the converter's coordinates between audio time zero and the end, which is the
        // on-screen width at the current zoom.
        float startCoordinate = CoordsToAudioAndExerciseTimeConverter.AudioTimeToCoordinate(TimeSpan.Zero);
        float endCoordinate = CoordsToAudioAndExerciseTimeConverter.AudioTimeToCoordinate(AudioTimeTotalLength);
        float coordinateLength = endCoordinate - startCoordinate;
        return coordinateLength;
    }

    private float GetAudioTotalBeats(TimeSpan AudioTimeTotalLength)
    {
        // Beat span of the whole audio, independent of zoom; for example, a start beat of -5 and
        // an end beat of 95 give 100 beats.
        double startBeat = CoordsToAudioAndExerciseTimeConverter.CoordinateToBeatTime(TimeSpan.Zero);
        double endBeat = CoordsToAudioAndExerciseTimeConverter.CoordinateToBeatTime(AudioTimeTotalLength);
        var amountOfBeats = endBeat - startBeat;
        return (float)amountOfBeats;
    }

    private int GetTotalTextureStaticWidth(TimeSpan AudioTimeTotalLength, float PixelsPerQuarterNote)
    {
        // 100.3 beats at 40 pixels per quarter note gives 4012 columns after rounding up.
        return Mathf.CeilToInt(GetAudioTotalBeats(AudioTimeTotalLength) * PixelsPerQuarterNote);
    }

    private void ResizeWaveformTextures(int AudioTimeTotalWidth, float TotalScreenWidth, float AudioGameObjectOffsetPixels, bool BuildWaveformCompletely = false)
    {
        // This component and the image root both take the on-screen audio width.
        Vector2 dimensions = GetComponent<RectTransform>().sizeDelta;
        dimensions.x = TotalScreenWidth;
        GetComponent<RectTransform>().sizeDelta = dimensions;
        waveformImageRoot.GetComponent<RectTransform>().sizeDelta = dimensions;

        if (BuildWaveformCompletely)
        {
            // Textures needed at 1024 columns each, so 4012 columns gives 4; the existing images
            // and textures are discarded and recreated.
            int textureCount = Mathf.CeilToInt((float)AudioTimeTotalWidth / (float)singleTextureMaximumWidth);
            CreateEmptyVisualizerRawImagesAndTextures(textureCount);

            ResizeWaveformTextures(AudioTimeTotalWidth);
            ResizeWaveformRawImageGameObjects(TotalScreenWidth, AudioTimeTotalWidth, AudioGameObjectOffsetPixels);
        }
        else
        {
            // Use old texture sizes for the upcoming texture content
            ResizeWaveformRawImageGameObjects(GetComponent<RectTransform>().sizeDelta.x, AudioTimeTotalWidth, AudioGameObjectOffsetPixels);
        }
    }

    private void AssignWaveformTexturesToRawImages()
    {
        // Don't crash if the waveform rendering operation was interrupted before completion
        if (waveformTextures == null || waveformTextures.Count == 0)
        {
            return;
        }

        // Relies on one raw image per texture at the same index, which
        // CreateEmptyVisualizerRawImagesAndTextures sets up.
        for (int i = 0; i < waveformTextures.Count; i++)
        {
            if (waveformRawImages[i] != null)
            {
                waveformRawImages[i].texture = waveformTextures[i];
            }
        }

        // Only the list is cleared. The textures stay in use through the raw images, and unused
        // assets are then unloaded and a collection is forced.
        ClearWaveformTextures();
    }

    private void ResizeWaveformTextures(float AudioTimeTotalWidth)
    {
        for (int i = 0; i < waveformTextures.Count; i++)
        {
            bool lastIteration = (i == waveformTextures.Count - 1);

            int textureWidth;
            if (lastIteration)
            {
                // The last texture takes the remainder, so 4012 columns gives 1024, 1024, 1024 and
                // 940, while an exact multiple such as 2048 keeps 1024 for the last.
                bool onlyOneTextureExactlyInMaxWidth = Mathf.CeilToInt(AudioTimeTotalWidth) % singleTextureMaximumWidth == 0;
                if (onlyOneTextureExactlyInMaxWidth)
                {
                    textureWidth = singleTextureMaximumWidth;
                }
                else
                {
                    textureWidth = Mathf.CeilToInt(AudioTimeTotalWidth) % singleTextureMaximumWidth;
                }
            }
            else
            {
                textureWidth = singleTextureMaximumWidth;
            }

            // Resize changes the dimensions and leaves the content undefined; a complete draw then
            // writes every row of every column.
            waveformTextures[i].Resize(Mathf.RoundToInt(textureWidth), singleTextureHeight);
        }
    }

    private void ResizeWaveformRawImageGameObjects(float TotalScreenWidth, float AudioTimeTotalWidth, float AudioOffsetYFromTrackCenter)
    {
        // Ratio of screen units to texture columns. With 1250 screen units for 2500 columns it is
        // 0.5, so each full image is 512 units wide and the last one is 1250 % 512 = 226 units,
        // matching its 452 columns.
        float textureTotalScreenWidth = TotalScreenWidth / AudioTimeTotalWidth; // ~= zoomLevel

        // Calculate texture width (on-screen)
        float singleTextureGameObjectWidth = singleTextureMaximumWidth * textureTotalScreenWidth;
        // The texture-column offset of audio zero, for example -200, scaled to screen units (-100
        // at ratio 0.5) and added to each image's x.
        float generalAudioOffsetXInRawImage = textureTotalScreenWidth * AudioOffsetYFromTrackCenter;

        // Resize texture GOs
        for (int i = 0; i < waveformRawImages.Count; i++)
        {
            bool lastIteration = (i == waveformRawImages.Count - 1);

            float rawImageLocalWidth;
            if (lastIteration)
            {
                bool lastTextureExactlyInMaxWidth = Mathf.CeilToInt(AudioTimeTotalWidth) % singleTextureMaximumWidth == 0;
                if (lastTextureExactlyInMaxWidth)
                {
                    rawImageLocalWidth = singleTextureGameObjectWidth;
                }
                else
                {
                    rawImageLocalWidth = TotalScreenWidth % singleTextureGameObjectWidth;
                }
            }
            else
            {
                rawImageLocalWidth = singleTextureGameObjectWidth;
            }

            waveformRawImages[i].gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(rawImageLocalWidth, singleRawImageGameObjectHeight);
            // Images sit side by side from the left-anchored pivot set when they were created.
            waveformRawImages[i].gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2((i * singleTextureGameObjectWidth) + generalAudioOffsetXInRawImage, 0f);
        }
    }

    private void CreateEmptyVisualizerRawImagesAndTextures(int TextureCount)
    {
        ClearWaveformRawImages();
        ClearWaveformTextures();

        for (int i = 0; i < TextureCount; i++)
        {
            // Each texture gets a child object anchored and pivoted at the left middle of the
            // image root, so its anchoredPosition x is its left edge.
            GameObject textureContainerGameObject = new GameObject("RawImage_" + i);
            textureContainerGameObject.transform.SetParent(waveformImageRoot.transform);
            textureContainerGameObject.transform.localScale = Vector3.one;
            textureContainerGameObject.layer = (int)TabEditorCanvasLayer;

            waveformRawImages.Add(textureContainerGameObject.AddComponent<RawImage>());
            waveformRawImages.Last().color = Color.black;
            waveformRawImages.Last().raycastTarget = false;

            textureContainerGameObject.GetComponent<RectTransform>().anchorMin = new Vector2(0.0f, 0.5f);
            textureContainerGameObject.GetComponent<RectTransform>().anchorMax = new Vector2(0.0f, 0.5f);
            textureContainerGameObject.GetComponent<RectTransform>().pivot = new Vector2(0.0f, 0.5f);

            // Creates Empty waveform textures
            Texture2D newTexture = new Texture2D(singleTextureMaximumWidth, singleTextureHeight, TextureFormat.Alpha8, false);
            newTexture.filterMode = FilterMode.Point;
            newTexture.wrapMode = TextureWrapMode.Clamp;

            waveformTextures.Add(newTexture);
        }

        // New images get the tint that matches the current mode.
        SetRawImageColors(IsManualAlignEnabled);
    }

    private void ClearWaveformRawImages()
    {
        if (waveformRawImages != null)
        {
            foreach (RawImage image in waveformRawImages)
            {
                // Destroying the objects also removes their RawImage components.
                Destroy(image.gameObject);
            }

            waveformRawImages.Clear();
        }
    }

    private void ClearWaveformTextures()
    {
        if (waveformTextures != null)
        {
            waveformTextures.Clear();
            // Unloads assets that are no longer referenced, then forces a managed collection.
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }
    }

    private void EnableOnlyVisibleWaveformRawImages()
    {
        // Hide Image gameobjects not visible
        if (waveformRawImages != null && waveformRawImages.Count > 0)
        {
            // The first image's width stands for all images when they are measured against the
            // viewport.
            float rawImageTotalWidth = waveformRawImages[0].gameObject.GetComponent<RectTransform>().sizeDelta.x;

            float pixelsinTwoScreenWidths = 1600f; // 1600 pixels = 2 * 800 (screenwidth @ ipad)
            // Image width as a fraction of the 1600-pixel reference.
            float rawImageWidthToScreenWidth = rawImageTotalWidth / pixelsinTwoScreenWidths;

            for (int i = 0, imax = waveformRawImages.Count; i < imax; i++)
            {
                RawImage waveformRawImage = waveformRawImages[i];
                Vector3 waveformRawImageViewportPosition = ViewingCamera.WorldToViewportPoint(waveformRawImage.gameObject.transform.position);
                // An image stays enabled while its viewport x is below 1.6 and that x plus its
                // width fraction exceeds -0.6. For example, a 0.5 fraction at viewport x -1.0
                // reaches -0.5 and stays enabled.
                bool isViewportPositionWithinTwoScreenWidths = waveformRawImageViewportPosition.x < 1.6f && waveformRawImageViewportPosition.x + rawImageWidthToScreenWidth > -0.6f;
                waveformRawImage.enabled = isViewportPositionWithinTwoScreenWidths;
            }
        }
    }

    private void SetRawImageColors(bool IsManualMode)
    {
        if (IsManualMode)
        {
            foreach (RawImage rawImage in waveformRawImages)
            {
                // The raycast flag is set inside the loop, so it changes only when at least one
                // raw image exists; manual mode makes the root draggable, and normal mode lets
                // events pass through.
                rawImage.DOColor(waveformHighlightColor, HighlightTweenTime);
                waveformImageRoot.raycastTarget = true;
            }
        }
        else
        {
            foreach (RawImage rawImage in waveformRawImages)
            {
                rawImage.DOColor(waveformNormalColor, HighlightTweenTime);
                waveformImageRoot.raycastTarget = false;
            }
        }
    }

    ///<summary>
    /// Returns the first sync point and those whose tempo differs noticeably from the previous one
    ///</summary>
    private List<MusicScoreTimeGrid.MusicScoreTimeSyncPoint> GetSignificantTempoChangeSyncPoints(List<MusicScoreTimeGrid.MusicScoreTimeSyncPoint> SyncPoints, double amountToDrawTempoSyncLine)
    {
        // Each point is compared only with its direct predecessor: 2.000 to 2.001 beats per second
        // is skipped, while 2.000 to 2.010 is kept. The first point is included whenever the list
        // is non-empty.
        List<MusicScoreTimeGrid.MusicScoreTimeSyncPoint> significantTempoChanges = new List<MusicScoreTimeGrid.MusicScoreTimeSyncPoint>();
        if (SyncPoints.Count > 0)
        {
            significantTempoChanges.Add(SyncPoints[0]);
        }

        for (int i = 1; i < SyncPoints.Count; i++)
        {
            var beatsPerSecond = SyncPoints[i].beatsPerSecond;
            var previousBeatsPerSecond = SyncPoints[i - 1].beatsPerSecond;

            var beatsPerSecondDiff = Math.Abs(beatsPerSecond - previousBeatsPerSecond);

            if (beatsPerSecondDiff > amountToDrawTempoSyncLine)
            {
                significantTempoChanges.Add(SyncPoints[i]);
            }
        }

        return significantTempoChanges;
    }

    private double GetStartMeasureStartTimeOrExtrapolate(AudioSyncLine StartLine)
    {
        if (StartLine == null)
        {
            // Without a start line, the first measure is taken to begin at audio time zero.
            return 0d;
        }
        else
        {
            return StartLine.SyncPoint.AudioPosition.TotalSeconds;
        }
    }

    private double GetSecondsBetweenSyncLinesOrExtrapolate(AudioSyncLine StartLine, AudioSyncLine FinalLine)
    {
        // Seconds spanned by a measure: a missing start means counting from the audio start, and a
        // missing end means counting to the audio end.
        if (StartLine == null && FinalLine == null)
        {
            Debug.LogError("Cannot extrapolate seconds between two nulls");
            return 0d;
        }
        else if (StartLine == null)
        {
            // From 0 s to the final line's time.
            return FinalLine.AudioTime.TotalSeconds;
        }
        else if (FinalLine == null)
        {
            // From the start line to the end of the audio.
            return (audioTotalLength - StartLine.AudioTime).TotalSeconds;
        }
        else
        {
            return (FinalLine.AudioTime - StartLine.AudioTime).TotalSeconds;
        }
    }

    private double GetBeatsInMeasureOrExtrapolate(AudioSyncLine StartLine, AudioSyncLine FinalLine)
    {
        if (StartLine == null && FinalLine == null)
        {
            Debug.LogError("Cannot extrapolate beats between two nulls");
            return 0d;
        }
        else if (StartLine == null)
        {
            // Beats from the audio start to the final line at the final line's tempo; for example,
            // 2 beats per second and 3 s give 6 beats.
            return FinalLine.SyncPoint.beatsPerSecond * FinalLine.AudioTime.TotalSeconds;
        }
        else if (FinalLine == null)
        {
            // Beats from the start line to the audio end, at the start line's tempo.
            return StartLine.SyncPoint.beatsPerSecond * (audioTotalLength - StartLine.AudioTime).TotalSeconds;
        }
        else
        {
            // Between two real lines, the start line's beatsPerMeasure is used rather than a tempo
            // estimate.
            return StartLine.SyncPoint.beatsPerMeasure;
        }
    }

    private void MoveAndScaleWhenInFirstMeasure(double highlightedLineBeatLength, AudioSyncLine HighlightedLine, AudioSyncLine FinalLine)
    {
        RectTransform waveformSnippetRectTransform = waveformSnippetGo.GetComponent<RectTransform>();

        // for the dragging = overflow of audio - negate and convert position to pixel
        TimeSpan pixelStartTime = CoordsToAudioAndExerciseTimeConverter.BeatToCoordinateTime(-highlightedLineBeatLength);
        // The snippet starts at the x of beat -highlightedLineBeatLength, for example beat -6 for
        // a 6-beat first measure, and stretches to the final line. FinalLine is set here, because
        // this path runs only without a start line, and the both-null case returned earlier.
        float pixelStartPosition = CoordsToAudioAndExerciseTimeConverter.AudioTimeToCoordinate(pixelStartTime);

        waveformSnippetRectTransform.anchoredPosition = new Vector2(pixelStartPosition, HighlightedLine.AnchoredPosition.y);
        float positionDifferenceStartAndEnd = FinalLine.AnchoredPosition.x - pixelStartPosition;
        waveformSnippetRectTransform.sizeDelta = new Vector2(positionDifferenceStartAndEnd, waveformSnippetRectTransform.sizeDelta.y);
    }

    private void MoveAndScaleWhenInLastMeasure(AudioSyncLine StartLine)
    {
        RectTransform waveformSnippetRectTransform = waveformSnippetGo.GetComponent<RectTransform>();

        // Only the width changes; the x that CreateWaveformSnippet took from the start line is
        // kept.
        var audioFileEndPosition = CoordsToAudioAndExerciseTimeConverter.AudioTimeToCoordinate(audioTotalLength);
        var completeSongDistanceToStartLine = audioFileEndPosition - StartLine.AnchoredPosition.x;

        waveformSnippetRectTransform.sizeDelta = new Vector2(completeSongDistanceToStartLine, waveformSnippetRectTransform.sizeDelta.y);
    }

    /*
     * Called from manual mode
     */
    private void SetBackgroundClickDetectorEnabled(bool Enabled)
    {
        // Toggled by the IsManualAlignEnabled setter together with the drag handle.
        backgroundEventDetector.gameObject.SetActive(Enabled);
    }
}
