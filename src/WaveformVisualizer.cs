/*
 * Draws an audio waveform as a row of textured image strips on a UI canvas, overlays sync lines
 * for the score's alignment points, and lets the user drag the waveform while manual align mode is
 * on. DrawAudioFileWaveform sizes the strips from the converter's beat-to-pixel mapping. It then
 * samples one amplitude per texture column through a caller-supplied callback, uploads the
 * textures and raises WaveformRenderingFinished. Sync lines are rebuilt from
 * MusicScoreAlignmentUtility.TimeGrid on every draw and whenever manual align actually toggles. A
 * separate snippet texture re-samples the audio between two neighbouring sync lines, splitting its
 * width by their beat counts. InjectDependencies has to run before drawing, dragging or snippet
 * work, because those paths read the converter and callbacks it stores.
 */
using DG.Tweening;
using MusicScore;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using M = UnityEngine.Mathf;
using Debug = UnityEngine.Debug;

/// <summary>
/// Lives on the RectTransform that spans the whole audio; its width is set to the on-screen audio
/// width in ResizeWaveformTextures, and Awake leaves it inactive until the first draw.
/// </summary>
public class WaveformVisualizer : MonoBehaviour {
    /// <summary>
    /// Duration in seconds of the DOColor tween used when strips switch between the normal and the
    /// highlight color.
    /// </summary>
    public static float HighlightTweenTime = 0.12f; // 0.25f is very noticeable // 0.1f is almost too fast
    public static float MockupPixelsPerQuarterNote = 40f;
    public static float PixelsPerQuarterNote = 40f;

    /// <summary>
    /// Normal and highlight colors are tweened onto every strip by SetRawImageColors, depending on
    /// whether manual align is on.
    /// </summary>
    [SerializeField] private Color waveformNormalColor;
    [SerializeField] private Color waveformHighlightColor;
    [SerializeField] private Color waveformBackgroundColor;
    /// <summary>
    /// Pointer events on this object are forwarded to the TabEditorCanvas router; it is active only
    /// while manual align is on and is re-ordered just before waveformImageRoot after each draw.
    /// </summary>
    [SerializeField] private GameObject backgroundEventDetector;
    /// <summary>
    /// Shown only while manual align is enabled.
    /// </summary>
    [SerializeField] private GameObject dragHandle;

    /// <summary>
    /// Parent of the strip RawImages and target of the drag triggers; it is moved during a drag and
    /// snapped back when the drag ends.
    /// </summary>
    [SerializeField] private Image waveformImageRoot;
    /// <summary>
    /// Holds the snippet; the presence of a RawImage component on it is what marks a snippet as
    /// existing.
    /// </summary>
    [SerializeField] private GameObject waveformSnippetGo;

    /// <summary>
    /// Parent of sync lines and markers; OverrideTimeSignatureForSyncLines and RemoveMarkers search
    /// its children rather than any list.
    /// </summary>
    [SerializeField] private GameObject audioSyncLineRoot;
    [SerializeField] private AudioSyncLine audioSyncLinePrefab;
    [SerializeField] private AudioMarker audioMarkerPrefab;

    /// <summary>
    /// Raised at the end of DrawAudioFileWaveform on success and also from the failure path, so
    /// listeners hear about both outcomes.
    /// </summary>
    public EventHandler WaveformRenderingFinished;

    private const int EditorUILayer = 12;
    /// <summary>
    /// Layer given to every strip object and to the snippet object.
    /// </summary>
    private const int TabEditorCanvasLayer = 13;

    /// <summary>
    /// Strip i shows texture i; both lists are filled together in
    /// CreateEmptyVisualizerRawImagesAndTextures.
    /// </summary>
    private List<RawImage> waveformRawImages;
    /// <summary>
    /// Holds textures only while they are being drawn; AssignWaveformTexturesToRawImages empties it
    /// once the strips reference them.
    /// </summary>
    private List<Texture2D> waveformTextures;

    private Texture2D waveformSnippetTexture;
    private Color snippetBackgroundColor = new Color(0f, 0f, 0f, 0.5f);
    /// <summary>
    /// Waveform textures are split into strips of at most 1024 columns and 64 rows; each strip
    /// object is 220 units tall, so the texture is stretched vertically.
    /// </summary>
    private int singleTextureMaximumWidth = 1024, singleTextureHeight = 64, singleRawImageGameObjectHeight = 220;

    /// <summary>
    /// Audio time under the pointer when a drag began; drag amounts are measured against it.
    /// </summary>
    private TimeSpan startedDragAudioPosition;
    /// <summary>
    /// Kept in creation order, which follows the time grid's sync point order followed by the
    /// trailing line; GetPreviousSyncLine and GetNextSyncLine depend on that order.
    /// </summary>
    private List<AudioSyncLine> audioSyncLines;

    internal Camera ViewingCamera;
    /// <summary>
    /// Multiplies pointer deltas in HandleOnDrag, turning screen movement into local movement of
    /// the image root.
    /// </summary>
    internal Func<float> XScaleCallback; // gets the orthographic size
    internal Action<TimeSpan> WaveformMovedCallback;
    internal Action<int, TimeSpan, TimeSpan, double?> SyncPointMovedCallback;
    internal Action ExitManualAlignModeCallback;
    internal Action<TimeSpan?> UpdateAudioMoveAmountTextCallback;

    internal CoordsToAudioAndExerciseTimeConverter CoordsToAudioAndExerciseTimeConverter;
    internal TabEditorCanvas ScrollEventDetecterRouter;
    /// <summary>
    /// Stored by the last DrawAudioFileWaveform call so the snippet can sample the same amplitude
    /// source; it is null before the first draw.
    /// </summary>
    private Func<TimeSpan, TimeSpan, float> amplitudeAtPixelMethod;
    /// <summary>
    /// A zero length means no trailing sync line and a hidden time stamp.
    /// </summary>
    private TimeSpan audioTotalLength;
	/// <summary>
	/// Column count of every snippet texture; UpdateWaveformSnippetTexture splits these columns
	/// between two measures.
	/// </summary>
	private int snippetTextureWidth = 512;

	private MusicScore.TimeSignature globalTimeSignature;
	/// <summary>
	/// Setting this pushes the value to every AudioSyncLine under the root; lines created later
	/// read it in AddAudioSyncLineAtAudioTime.
	/// </summary>
	public MusicScore.TimeSignature GlobalTimeSignature
	{
		get
		{
			return globalTimeSignature;
		}
		set
		{
			globalTimeSignature = value;
			OverrideTimeSignatureForSyncLines();
		}
	}

	private bool isManualAlignEnabledBackingField;
    /// <summary>
    /// Sync lines are rebuilt only on a real change, because manual mode shows every sync point
    /// while normal mode shows only tempo changes; colors, handle, detector and selectability are
    /// re-applied on every set, even with the same value.
    /// </summary>
    public bool IsManualAlignEnabled {
        get { return isManualAlignEnabledBackingField; }
        set {
            if (isManualAlignEnabledBackingField != value) {
                isManualAlignEnabledBackingField = value;
                DrawAudioSyncLines();
            }
            SetRawImageColors(isManualAlignEnabledBackingField);
            dragHandle.gameObject.SetActive(isManualAlignEnabledBackingField);
            SetBackgroundClickDetectorEnabled(isManualAlignEnabledBackingField);
            SetupAudioSyncLineIsSelectables();
        }
    }
    /// <summary>
    /// Null while no drag is in progress; the drag math falls back to 0 when it is missing.
    /// </summary>
    private float? dragStartPointX = null;
    /// <summary>
    /// Pointer position at drag start in the local space of waveformImageRoot's rect.
    /// </summary>
    private Vector2 dragStartPositionInWaveformVisualizerRect;
    /// <summary>
    /// Beat position that the converter gives for audio time zero; texture column 0 samples from
    /// this beat onward.
    /// </summary>
    private double audioOffsetInBeats;

    /// <summary>
    /// Synthetic amplitude for testing: 0.8 when the window contains the whole second after the
    /// start's seconds component (Seconds is 0–59, not TotalSeconds), 0.4 when it contains the next
    /// tenth of a second, otherwise 0.
    /// </summary>
    public static float MockupAmplitudeAtAudioTime(TimeSpan audioTimeStart, TimeSpan audioTimeEnd) {
        float amplitude = 0f;

        // beat 1
        TimeSpan firstBeat = TimeSpan.FromSeconds(audioTimeStart.Seconds + 1);
        if (audioTimeStart <= firstBeat && audioTimeEnd >= firstBeat) {
            amplitude = 0.8f;
        } else {
            // sixteenth notes
            TimeSpan sixteenthBeatAfterStartSeconds = TimeSpan.FromSeconds(M.Ceil((float)audioTimeStart.TotalSeconds * 10) / 10);
            // Example: start 0.25 s, end 0.30 s misses firstBeat (1 s); Ceil(2.5)/10 gives 0.3 s,
            // which the end reaches, so the result is 0.4.
            if (audioTimeStart <= sixteenthBeatAfterStartSeconds && audioTimeEnd >= sixteenthBeatAfterStartSeconds) {
                amplitude = 0.4f;
            }
        }

        return amplitude;
    }

    /// <summary>
    /// Only stores references; every later converter call and callback invocation relies on this
    /// having run.
    /// </summary>
    public void InjectDependencies(CoordsToAudioAndExerciseTimeConverter coordsToAudioAndExerciseTimeConverter, TabEditorCanvas scrollEventDetecter, Camera viewingCamera, Func<float> xScaleCallback, Action<TimeSpan> waveformMovedCallback, Action<int, TimeSpan, TimeSpan, double?> syncPointMovedCallback, Action exitManualAlignModeCallback, Action<TimeSpan?> updateAudioMoveAmountTextCallback) {
        CoordsToAudioAndExerciseTimeConverter = coordsToAudioAndExerciseTimeConverter;
        ScrollEventDetecterRouter = scrollEventDetecter;
        ViewingCamera = viewingCamera;
        XScaleCallback = xScaleCallback;
        WaveformMovedCallback = waveformMovedCallback;
        SyncPointMovedCallback = syncPointMovedCallback;
        ExitManualAlignModeCallback = exitManualAlignModeCallback;
        UpdateAudioMoveAmountTextCallback = updateAudioMoveAmountTextCallback;
    }

    #region Initializing, Starting, Event Triggers

    /// <summary>
    /// The lists are created here so the clear methods and Update can use them before any draw; the
    /// object starts hidden and DrawAudioFileWaveform activates it.
    /// </summary>
    protected void Awake() {
        waveformRawImages = new List<RawImage>();
        waveformTextures = new List<Texture2D>();
        audioSyncLines = new List<AudioSyncLine>();
        AddEventTriggers();
        gameObject.SetActive(false);
        backgroundEventDetector.SetActive(false);
        dragHandle.SetActive(false);
    }

    /// <summary>
    /// Each frame toggles strips on or off by camera visibility.
    /// </summary>
    protected void Update() {
        EnableOnlyVisibleWaveformRawImages();
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Returns false only when an exception occurs while drawing textures; with IsDrawWaveformOn
    /// false it only rebuilds sync lines and resizes and positions existing strips, creating no
    /// textures.
    /// </summary>
    public bool DrawAudioFileWaveform(TimeSpan audioTotalLength, float beatWidthInPixels, Func<TimeSpan, TimeSpan, float> amplitudeAtPixelCallback, bool IsDrawWaveformOn = false) {
        DateTime drawingStart = DateTime.UtcNow;
		// Activated first; GetComponentInChildren further down by default skips components on
		// inactive objects.
		gameObject.SetActive(true);

        this.amplitudeAtPixelMethod = amplitudeAtPixelCallback;
        this.audioTotalLength = audioTotalLength;
        // Runs after audioTotalLength is stored, since DrawAudioSyncLines uses it to decide
        // whether to add the trailing line.
        DrawAudioSyncLines();

        // On-screen width at the current zoom, while the next value is the texture column count:
        // for example 120 beats at 40 pixels per beat gives 4800 columns, which is 5 textures.
        float audioDataTotalWidthBeginningToEndInPixels = GetAudioGameObjectTotalWidthInCurrentZoom(audioTotalLength);
        int audioDataTotalWidthStatic = GetTotalTextureStaticWidth(audioTotalLength, beatWidthInPixels);
        // Stored for reuse; the sampling loop starts at this beat.
        this.audioOffsetInBeats = CoordsToAudioAndExerciseTimeConverter.GetCurrentWaveformVisualizerMeasurePosition_Beats(TimeSpan.Zero);
        // Converts the beat offset into texture columns for positioning the strips.
        float audioOffsetInPixels = (float)(audioOffsetInBeats * beatWidthInPixels);

        ResizeWaveformTextures(audioDataTotalWidthStatic, audioDataTotalWidthBeginningToEndInPixels, audioOffsetInPixels, IsDrawWaveformOn);

        if (IsDrawWaveformOn) {
            GenericWaitingScreen.StartWaiting(gameObject, "Loading...", false, null);
			try
			{
				// Beats covered by one texture column: 120 beats over 4800 columns gives 0.025
				// beats per column.
				float beatsPixelWidth = GetAudioTotalBeats(audioTotalLength) / audioDataTotalWidthStatic;
				for (int x = 0; x < audioDataTotalWidthStatic; x++) {
					// Column x samples a window half a column either side of its centre beat,
					// converted to audio time by the converter.
					float currentAudioBeat = beatsPixelWidth * x + (float)audioOffsetInBeats;
					TimeSpan audioTimeStart = CoordsToAudioAndExerciseTimeConverter.ConvertFromBeatToAudioTime(currentAudioBeat - 0.5f * beatsPixelWidth);
					TimeSpan audioTimeEnd = CoordsToAudioAndExerciseTimeConverter.ConvertFromBeatToAudioTime(currentAudioBeat + 0.5f * beatsPixelWidth);
					float amplitude = amplitudeAtPixelCallback.Invoke(audioTimeStart, audioTimeEnd);
					// False defers Apply so every texture is uploaded once after the loop.
					DrawAmplitudeLineToCorrectTexture(amplitude, x, false);
				}
				waveformTextures.ForEach((Texture2D waveformTexture) => waveformTexture.Apply());
				// After assignment the texture list is cleared; the textures stay referenced by
				// the strips.
				AssignWaveformTexturesToRawImages();

				Text waveformTimeStampText = GetComponentInChildren<Text>();
				// The colon must be escaped in a custom TimeSpan format; mm is the minutes
				// component, so lengths of an hour or more show only minutes modulo 60.
				waveformTimeStampText.text = string.Format("{0:mm\\:ss}", audioTotalLength);
				// Hidden when no audio length is known.
				waveformTimeStampText.gameObject.SetActive(audioTotalLength != TimeSpan.Zero);
			}
			catch (Exception ex)
			{
				// Failure path: logs, stops the waiting screen, hides the visualizer, still raises
				// the finished event, then returns false.
				Debug.LogError(ex);
				GenericWaitingScreen.StopWaiting(gameObject);
				gameObject.SetActive(false);

				if (WaveformRenderingFinished != null)
				{
					WaveformRenderingFinished(this, EventArgs.Empty);
				}

				return false;
			}
			GenericWaitingScreen.StopWaiting(gameObject);
		}

		backgroundEventDetector.transform.SetSiblingIndex(waveformImageRoot.transform.GetSiblingIndex() - 1); // so we can allow the user to click on the waveform

        // Duration() makes the elapsed time non-negative before logging.
        TimeSpan drawingDuration = (DateTime.UtcNow - drawingStart).Duration();
        Debug.Log("Drawing took in total: " + drawingDuration.TotalMilliseconds + " milliseconds");

        if (WaveformRenderingFinished != null) {
            WaveformRenderingFinished(this, EventArgs.Empty);
        }

        return true;
	}

	/// <summary>
	/// Destroys the old lines, then adds one line per time grid sync point: every point in manual
	/// mode, otherwise only the first point and points whose tempo changed. When audio is loaded, a
	/// trailing line one measure after the last point is added.
	/// </summary>
	public void DrawAudioSyncLines() {
        ClearAudioSyncLines();

        MusicScoreTimeGrid timeGrid = MusicScoreAlignmentUtility.TimeGrid;
        List<MusicScoreTimeGrid.MusicScoreTimeSyncPoint> syncPoint = timeGrid.synchronizationPoints;

        // Compared as an absolute difference in beatsPerSecond, not a ratio: 2.000 to 2.001
        // (0.001) stays hidden, 2.000 to 2.003 is shown.
        double significantTempoChangeThreshold = 0.002; // Only show the TapSyncLine if the tempo changes by more than this
        List<MusicScoreTimeGrid.MusicScoreTimeSyncPoint> significantTempoChangeSyncPoints = GetSignificantTempoChangeSyncPoints(syncPoint, significantTempoChangeThreshold);
        for (int i = 0; i < syncPoint.Count; i++) {
            MusicScoreTimeGrid.MusicScoreTimeSyncPoint currentSyncPoint = syncPoint[i];
            if (IsManualAlignEnabled || significantTempoChangeSyncPoints.Contains(currentSyncPoint)) {
                // Only the line for the first sync point becomes the master line.
                bool IsLockTempoChangesToMeasures = i == 0;
                AddAudioSyncLineAtAudioTime(currentSyncPoint, IsManualAlignEnabled, true, IsLockTempoChangesToMeasures);
            }
        }

        // Without loaded audio the trailing line is skipped.
        if (audioTotalLength == TimeSpan.Zero) { return; }

        // Handle the fake and straggler TapSyncLines (e.g. at the end of the Waveform)
        int index = syncPoint.Count - 1;
        // Reaching this line requires the time grid to hold at least one sync point.
        MusicScoreTimeGrid.MusicScoreTimeSyncPoint currSyncPoint = syncPoint[index];

        // The trailing point is placed one measure after the last point: next measure index, and a
        // beat index advanced by the last point's beatsPerMeasure.
        int rolledOutMeasureIndex = currSyncPoint.rolledOutMeasureIndex + 1;
        int beatsPerMeasure = 0;
        TimeSpan audioPosition = CoordsToAudioAndExerciseTimeConverter.ConvertFromBeatToAudioTime(currSyncPoint.rolledOutBeatIndex + currSyncPoint.beatsPerMeasure);

        double audioPosition_Beats = currSyncPoint.rolledOutBeatIndex + currSyncPoint.beatsPerMeasure;
        // elapsedBeats is the converter's beat position for that audio time minus the nominal beat
        // index.
        double audioPositionDouble = CoordsToAudioAndExerciseTimeConverter.GetCurrentWaveformVisualizerMeasurePosition_Beats(audioPosition);
        double elapsedBeats = audioPositionDouble - audioPosition_Beats;

        double rolledOutBeatIndex = currSyncPoint.rolledOutBeatIndex + currSyncPoint.beatsPerMeasure;
        // The synthetic point gets 0 beats per measure and carries the last point's tempo.
        MusicScoreTimeGrid.MusicScoreTimeSyncPoint newTimeSyncPoint = new MusicScoreTimeGrid.MusicScoreTimeSyncPoint(rolledOutMeasureIndex, beatsPerMeasure, audioPosition, elapsedBeats, currSyncPoint.beatsPerSecond, rolledOutBeatIndex);
        // The trailing line has tempo control off and is never the master line.
        AddAudioSyncLineAtAudioTime(newTimeSyncPoint, IsManualAlignEnabled, false);
    }

    /// <summary>
    /// Markers share the sync line root but are not added to audioSyncLines, so ClearAudioSyncLines
    /// leaves them alone; RemoveMarkers finds them by component.
    /// </summary>
    public void AddMarker(TimeSpan audioTime, Color color, string label, bool IsDebugMarker = false) {
        Vector2 anchoredPosition = new Vector2(CoordsToAudioAndExerciseTimeConverter.GetWaveformVisualizerAnchoredXPosition(audioTime), 0);
        AudioMarker audioMarker = audioSyncLineRoot.InstantiateAndPrepare(audioMarkerPrefab);
        audioMarker.AnchoredPosition = anchoredPosition;
        audioMarker.Color = color;
        audioMarker.Label = label;
        audioMarker.IsDebugMarker = IsDebugMarker;
    }

    public void RemoveMarkers() {
        // Without includeInactive, only markers on active objects are found.
        AudioMarker[] existingMarkers = audioSyncLineRoot.GetComponentsInChildren<AudioMarker>();
        foreach (AudioMarker marker in existingMarkers) {
            Destroy(marker.gameObject);
        }
    }

    /// <summary>
    /// Moves the whole visualizer horizontally by its anchored X.
    /// </summary>
    public void SetPositionX(float positionX) {
        GetComponent<RectTransform>().SetAnchoredPositionX(positionX);
    }

    #endregion

    #region Event Triggers (Action Property Stuff)

    /// <summary>
    /// Drags on the image root are handled here; pointer events on the background detector are
    /// forwarded to the router.
    /// </summary>
    private void AddEventTriggers() {
        waveformImageRoot.gameObject.AddEventTrigger(EventTriggerType.BeginDrag, HandleBeginDrag);
        waveformImageRoot.gameObject.AddEventTrigger(EventTriggerType.Drag, HandleOnDrag);
        waveformImageRoot.gameObject.AddEventTrigger(EventTriggerType.EndDrag, HandleEndDrag);

        backgroundEventDetector.gameObject.AddEventTrigger(EventTriggerType.PointerDown, HandleBackgroundPointerDown);
        backgroundEventDetector.gameObject.AddEventTrigger(EventTriggerType.BeginDrag, HandleBackgroundBeginDrag);
        backgroundEventDetector.gameObject.AddEventTrigger(EventTriggerType.Drag, HandleBackgroundOnDrag);
        backgroundEventDetector.gameObject.AddEventTrigger(EventTriggerType.EndDrag, HandleBackgroundEndDrag);
    }

    /// <summary>
    /// Each background handler ignores event data that is not pointer data and forwards the
    /// original data otherwise.
    /// </summary>
    private void HandleBackgroundPointerDown(BaseEventData data) {
        PointerEventData pointerData = data as PointerEventData;
        if (pointerData == null) { return; }
        ScrollEventDetecterRouter.HandleBackgroundEventDetectorPointerDown(data);
    }

    private void HandleBackgroundBeginDrag(BaseEventData data) {
        PointerEventData pointerData = data as PointerEventData;
        if (pointerData == null) { return; }
        ScrollEventDetecterRouter.HandleBackgroundEventDetectorBeginDrag(data);
    }

    private void HandleBackgroundOnDrag(BaseEventData data) {
        PointerEventData pointerData = data as PointerEventData;
        if (pointerData == null) { return; }
        ScrollEventDetecterRouter.HandleBackgroundEventDetectorOnDrag(data);
    }

    private void HandleBackgroundEndDrag(BaseEventData data) {
        PointerEventData pointerData = data as PointerEventData;
        if (pointerData == null) { return; }
        ScrollEventDetecterRouter.HandleBackgroundEventDetectorEndDrag(data);
    }

    /// <summary>
    /// Records the root's x and the audio time under the pointer; the local start point stays fixed
    /// while the root moves.
    /// </summary>
    private void HandleBeginDrag(BaseEventData data) {
        if (IsManualAlignEnabled) {
            // Cache the initial point of the dragging start
            PointerEventData pointerData = data as PointerEventData;
            if (pointerData == null) { return; }
            dragStartPointX = waveformImageRoot.transform.localPosition.x;
            dragStartPositionInWaveformVisualizerRect = new Vector2();
            // Converts the screen point into the root rect's local space using the viewing camera.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(waveformImageRoot.GetComponent<RectTransform>(), pointerData.pointerCurrentRaycast.screenPosition, ViewingCamera, out dragStartPositionInWaveformVisualizerRect);
            startedDragAudioPosition = CoordsToAudioAndExerciseTimeConverter.GetWaveformVisualizerTimeFromAnchoredXPosition(dragStartPositionInWaveformVisualizerRect.x);
        }
    }

    private void HandleOnDrag(BaseEventData data) {
        if (IsManualAlignEnabled) {
            PointerEventData pointerData = data as PointerEventData;
            if (pointerData == null) { return; }
            // Moves the root by the pointer delta times XScaleCallback: a delta of 10 at a scale
            // of 0.5 moves it 5 units.
            waveformImageRoot.transform.localPosition += new Vector3(pointerData.delta.x * XScaleCallback.Invoke(), 0);
            float draggingAmountX = waveformImageRoot.transform.localPosition.x - (dragStartPointX ?? 0f);
            // The time at the start point shifted by the total distance moved, minus the start
            // time, gives the audio offset covered so far.
            TimeSpan dragPointAudioPosition = CoordsToAudioAndExerciseTimeConverter.GetWaveformVisualizerTimeFromAnchoredXPosition(dragStartPositionInWaveformVisualizerRect.x + draggingAmountX);
            TimeSpan currentDragAudioMoveAmount = dragPointAudioPosition - startedDragAudioPosition;
            // Shows the running offset while dragging.
            UpdateAudioMoveAmountTextCallback(currentDragAudioMoveAmount);
        }
    }

    /// <summary>
    /// Computes the final offset, clears the offset text with null, reports the offset through
    /// WaveformMovedCallback, then snaps the root back to its starting x and resets the drag state.
    /// </summary>
    private void HandleEndDrag(BaseEventData data) {
        if (IsManualAlignEnabled) {
            // Calculate the difference in pixels
            float draggingAmountX = waveformImageRoot.transform.localPosition.x - (dragStartPointX ?? 0f);
            TimeSpan dragPointAudioPosition = CoordsToAudioAndExerciseTimeConverter.GetWaveformVisualizerTimeFromAnchoredXPosition(dragStartPositionInWaveformVisualizerRect.x + draggingAmountX);
            TimeSpan audioMoveAmount = dragPointAudioPosition - startedDragAudioPosition;

            // Update the Audio Move Amount Text Panel
            UpdateAudioMoveAmountTextCallback(null);

            // Fire the Callback to move the Waveform and the Tapper Game if any exists
            WaveformMovedCallback(audioMoveAmount);

            // Actually move the Waveform back
            if (dragStartPointX.HasValue) { waveformImageRoot.transform.SetLocalPositionX(dragStartPointX.Value); }

            // Reset the Start Position
            dragStartPointX = null;
            dragStartPositionInWaveformVisualizerRect = Vector2.zero;
        }
    }

    #endregion

    #region Private methods (CreateImageCache)

    /// <summary>
    /// Maps a pointer's screen position to an audio time through the root rect's local x and the
    /// converter.
    /// </summary>
    internal TimeSpan GetAudioTimeFromPointerData(PointerEventData data) {
        Vector2 anchoredAudioClickPosition = new Vector2();
        RectTransformUtility.ScreenPointToLocalPointInRectangle(waveformImageRoot.GetComponent<RectTransform>(), data.pointerCurrentRaycast.screenPosition, ViewingCamera, out anchoredAudioClickPosition);
        TimeSpan audioTimeAmountClicked = CoordsToAudioAndExerciseTimeConverter.GetWaveformVisualizerTimeFromAnchoredXPosition(anchoredAudioClickPosition.x);
        return audioTimeAmountClicked;
    }
    
    private void HandleBackgroundClick() {
        if (!IsManualAlignEnabled) { return; }
        if (ExitManualAlignModeCallback != null) { ExitManualAlignModeCallback(); }
    }

    /// <summary>
    /// Fills one column of a texture: rows above the middle are filled where amplitude exceeds the
    /// normalised row height, and the lower half mirrors the upper half.
    /// </summary>
    private void DrawAmplitudeLineToTexture(float amplitude, int textureXPos, Texture2D waveformVisualizerImage, Color backgroundColor) {
        // Position 0, -1 are in the bottom left, not top left
        int halfHeight = waveformVisualizerImage.height / 2;

        // Start at y = Mid, fill the pixels up to amplitude
        for (int i = halfHeight; i < waveformVisualizerImage.height; i++) {
            // Height 64 gives halfHeight 32; amplitude 0.5 fills rows 32–47, because 0.5 >
            // (i-32)/32 holds only for i < 48. Amplitude 0 fills nothing, and 1 or more fills all
            // 32 rows.
            if (amplitude > (float)(i - halfHeight) / halfHeight) {
                DrawAsWaveformPixel(waveformVisualizerImage, textureXPos, i);
            } else {
                DrawAsWaveformBackgroundPixel(waveformVisualizerImage, textureXPos, i, backgroundColor);
            }
        }

        // Mirror the first half across the bottom to the second half
        for (int i = 0; i < halfHeight; i++) {
            // Row i copies row height-1-i, so rows 47..32 map onto rows 16..31 and the band
            // becomes symmetric around the middle.
            Color currentColor = waveformVisualizerImage.GetPixel(textureXPos, waveformVisualizerImage.height - (1 + i));
            waveformVisualizerImage.SetPixel(textureXPos, i, currentColor);
        }
    }

    /// <summary>
    /// Maps a global column to a texture: x = 2500 gives texture 2, column 452. It throws when the
    /// index falls past the list or past the last, narrower texture.
    /// </summary>
    private void DrawAmplitudeLineToCorrectTexture(float amplitude, int xPos, bool IsIndividualTextureEditing = true) {
        int textureIndex = M.FloorToInt((float)xPos / singleTextureMaximumWidth);
        if (textureIndex < 0 || textureIndex > waveformTextures.Count - 1) { throw new ArgumentOutOfRangeException("Trying to index out-of-bounds waveformVisualizerImage: " + textureIndex); }
        Texture2D waveformVisualizerTexture = waveformTextures[textureIndex];
        int textureXPos = xPos % singleTextureMaximumWidth;
        if (textureXPos < 0 || textureXPos >= waveformVisualizerTexture.width) { throw new ArgumentOutOfRangeException("Trying to index out-of-bounds textureXPos: " + textureXPos + " textureIndex: " + textureIndex); }
        DrawAmplitudeLineToTexture(amplitude, textureXPos, waveformVisualizerTexture, Color.clear);
        // Per-call Apply is used only when not drawing in bulk.
        if (IsIndividualTextureEditing) { waveformVisualizerTexture.Apply(); }
    }

    /// <summary>
    /// The textures use Alpha8, which stores alpha only, so black becomes full alpha and the
    /// strip's color tints it.
    /// </summary>
    private void DrawAsWaveformPixel(Texture2D texture, int x, int y) {
        Color peakColor = Color.black;
        texture.SetPixel(x, y, peakColor);
    }

    /// <summary>
    /// The main strips pass clear (transparent); the snippet passes half-alpha black, giving a
    /// semi-transparent backdrop.
    /// </summary>
    private void DrawAsWaveformBackgroundPixel(Texture2D texture, int x, int y, Color backgroundColor) {
        texture.SetPixel(x, y, backgroundColor);
    }

    #endregion

    #region CreateWaveformSnippet

    /// <summary>
    /// Takes the previous, current and next sync lines. It returns early when the current line is
    /// missing, when both neighbours are missing or when a snippet already exists. The snippet
    /// starts at the previous line or at audio time zero and reaches to the next line or to the end
    /// of the audio.
    /// </summary>
    internal void CreateWaveformSnippet(AudioSyncLine currAudioSyncLine, AudioSyncLine currLineAudioSyncLine, AudioSyncLine nextAudioSyncLine) {
        if (currLineAudioSyncLine == null || (currAudioSyncLine == null && nextAudioSyncLine == null) || HasWaveformSnippet()) { return; }
        RectTransform rectTransform = waveformSnippetGo.GetComponent<RectTransform>();

        if (currAudioSyncLine != null) {
            rectTransform.anchoredPosition = currAudioSyncLine.AnchoredPosition;
        } else if (currAudioSyncLine == null) {
            float anchoredXPositionMin = CoordsToAudioAndExerciseTimeConverter.GetWaveformVisualizerAnchoredXPosition(TimeSpan.Zero);
            rectTransform.anchoredPosition = new Vector2(anchoredXPositionMin, currLineAudioSyncLine.AnchoredPosition.y);
        }
        waveformSnippetGo.layer = TabEditorCanvasLayer;

        float sizeDeltaX = 0;
        // The guard ensures currAudioSyncLine is non-null whenever nextAudioSyncLine is null.
        if (nextAudioSyncLine == null) {
            float anchoredXPositionMax = CoordsToAudioAndExerciseTimeConverter.GetWaveformVisualizerAnchoredXPosition(audioTotalLength);
            sizeDeltaX = anchoredXPositionMax - currAudioSyncLine.AnchoredPosition.x;
            rectTransform.sizeDelta = new Vector2(sizeDeltaX, rectTransform.sizeDelta.y);
        } else {
            // The width is measured from the snippet's own left edge, which covers both start
            // choices above.
            sizeDeltaX = nextAudioSyncLine.AnchoredPosition.x - rectTransform.anchoredPosition.x;
            rectTransform.sizeDelta = new Vector2(sizeDeltaX, rectTransform.sizeDelta.y);
        }

        CreateWaveformSnippetRawImageAndTexture();
    }

	/// <summary>
	/// Adding the RawImage is what makes HasWaveformSnippet true; the texture stays undrawn until
	/// UpdateWaveformSnippetTexture runs.
	/// </summary>
	private void CreateWaveformSnippetRawImageAndTexture() {
        RawImage waveformSnippetRawImage = waveformSnippetGo.AddComponent<RawImage>();
        waveformSnippetRawImage.raycastTarget = false;
        this.waveformSnippetTexture = new Texture2D(snippetTextureWidth, singleTextureHeight, TextureFormat.Alpha8, false); // Intentionally reset the waveformSnippetTexture to the same global coordinate system we use
        waveformSnippetTexture.filterMode = FilterMode.Point;
        waveformSnippetTexture.wrapMode = TextureWrapMode.Clamp;
        waveformSnippetRawImage.texture = waveformSnippetTexture;
        waveformSnippetRawImage.gameObject.SetActive(true);
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so within the same frame HasWaveformSnippet
    /// still sees the RawImage and CreateWaveformSnippet returns early.
    /// </summary>
    internal void DestroyWaveformSnippet() {
        Destroy(waveformSnippetGo.GetComponent<RawImage>());
        this.waveformSnippetGo.gameObject.SetActive(false);
    }

    /// <summary>
    /// Needs a snippet created first. It splits the snippet's columns between the measure before
    /// the current line and the measure after it in proportion to their beats, then samples each
    /// measure's time range evenly.
    /// </summary>
    internal void UpdateWaveformSnippetTexture(AudioSyncLine currAudioSyncLine, AudioSyncLine currLineAudioSyncLine, AudioSyncLine nextAudioSyncLine) {

        // Code Contracts
        if (currLineAudioSyncLine == null || (currAudioSyncLine == null && nextAudioSyncLine == null)) { return; }

		// 1) Calculate the width in time (beats -> seconds) of the updated snippet.    
		double startingMeasureBeats = GetBeatsInMeasureOrExtrapolate(currAudioSyncLine, currLineAudioSyncLine);
		// Beats and seconds are computed for both measures; a missing neighbour is extrapolated
		// from the audio start or end.
		double endingMeasureBeats = GetBeatsInMeasureOrExtrapolate(currLineAudioSyncLine, nextAudioSyncLine);

		double startingMeasureSeconds = GetSecondsBetweenSyncLinesOrExtrapolate(currAudioSyncLine, currLineAudioSyncLine);
		double endingMeasureSeconds = GetSecondsBetweenSyncLinesOrExtrapolate(currLineAudioSyncLine, nextAudioSyncLine);

        // 2) Change the calculation with (1.) to be based on pixels instead:        
        int startingMeasurePixelSize = M.FloorToInt(((float)(startingMeasureBeats / (startingMeasureBeats + endingMeasureBeats)) * waveformSnippetTexture.width));
        int endingMeasurePixelSize = waveformSnippetTexture.width - startingMeasurePixelSize;

        // Seconds per column: a 2 s measure over 256 columns gives 0.0078125 s.
        double spsmInverse = startingMeasureSeconds / startingMeasurePixelSize;
        // The first measure starts at the previous line's time, or at 0 when there is none.
        double startMeasureStartTime = GetStartMeasureStartTimeOrExtrapolate(currAudioSyncLine, currLineAudioSyncLine);

        double spemInverse = endingMeasureSeconds / endingMeasurePixelSize;
        double finishMeasureStartTime = currLineAudioSyncLine.AudioTime.TotalSeconds;

        // 3) Move and scale the snippet when at the first or last measure
        if (currAudioSyncLine == null) {
            // First and last measures also move or resize the snippet rect so it spans the
            // extrapolated range.
            MoveAndScaleWhenInFirstMeasure(startingMeasureBeats, currLineAudioSyncLine, nextAudioSyncLine);
        } else if (nextAudioSyncLine == null) {
            MoveAndScaleWhenInLastMeasure(currAudioSyncLine);
        }

        // 4) Copy texture to texture2D (ignoring edge case removal of 1px at start & end)
        DrawStartingMeasureToTexture(startingMeasurePixelSize, spsmInverse, startMeasureStartTime);
        DrawEndingMeasureToTexture(startingMeasurePixelSize, endingMeasurePixelSize, spemInverse, finishMeasureStartTime);

        // One upload after both measures are drawn, then a purple tint over the alpha-only
        // texture.
        waveformSnippetTexture.Apply();
        waveformSnippetGo.GetComponent<RawImage>().texture = waveformSnippetTexture;
        waveformSnippetGo.GetComponent<RawImage>().color = Colors.Badges.Purple;
    }
    private bool HasWaveformSnippet() {
        return waveformSnippetGo.GetComponent<RawImage>() != null;
    }
    
    /// <summary>
    /// Column i is centred at start + i × seconds-per-column and samples half a column either side.
    /// </summary>
    private void DrawStartingMeasureToTexture(int startMeasurePixelSize, double spsmInverse, double startMeasureStartTime) {
       
        for (int i = 0; i < startMeasurePixelSize; i++) {
            double differenceInSeconds = (i * spsmInverse) + startMeasureStartTime;
            TimeSpan leftBoundary = TimeSpan.FromSeconds(differenceInSeconds - (0.5 * spsmInverse));
            TimeSpan rightBoundary = TimeSpan.FromSeconds(differenceInSeconds + (0.5 * spsmInverse));
			float amplitude = amplitudeAtPixelMethod.Invoke(leftBoundary, rightBoundary);

            DrawAmplitudeLineToTexture(amplitude, i, waveformSnippetTexture, snippetBackgroundColor);
        }
    }

    private void DrawEndingMeasureToTexture(int startMeasurePixelSize, int endingMeasurePixelSize, double spemInverse, double finishMeasureStartTime) {
        for (int i = 0; i < endingMeasurePixelSize; i++) {
            double differenceInSeconds = (i * spemInverse) + finishMeasureStartTime;
            TimeSpan leftBoundary = TimeSpan.FromSeconds(differenceInSeconds - (0.5 * spemInverse));
            TimeSpan rightBoundary = TimeSpan.FromSeconds(differenceInSeconds + (0.5 * spemInverse));
			float amplitude = amplitudeAtPixelMethod.Invoke(leftBoundary, rightBoundary);

            // Second-measure columns follow directly after the first measure's columns.
            int waveformSnippetXPos = i + startMeasurePixelSize;
            if (waveformSnippetXPos < waveformSnippetTexture.width) {
                DrawAmplitudeLineToTexture(amplitude, (i + startMeasurePixelSize), waveformSnippetTexture, snippetBackgroundColor);
            } else {
                Debug.LogError("Trying to index waveformSnippetTexture out-of-bounds: " + waveformSnippetXPos);
            }
        }
    }

    #endregion

    #region AudioSyncLines

    /// <summary>
    /// Instantiates a line under the root, places it at the converter's x for the sync point's
    /// audio time, and configures it. Only the master line gets editable tempo and time signature
    /// controls.
    /// </summary>
    private void AddAudioSyncLineAtAudioTime(MusicScoreTimeGrid.MusicScoreTimeSyncPoint syncPoint, bool IsIndividualSelectionEnabled, bool IsTempoControlActive = true, bool IsMasterSyncLine = false) {
        AudioSyncLine audioSyncLine = audioSyncLineRoot.transform.InstantiateAndPrepare(audioSyncLinePrefab, true);
        // The suffix is the list count before adding, so after a clear the names restart at 0.
        audioSyncLine.name = audioSyncLinePrefab.name + audioSyncLines.Count;
        audioSyncLine.AnchoredPosition = new Vector2(CoordsToAudioAndExerciseTimeConverter.GetWaveformVisualizerAnchoredXPosition(syncPoint.AudioPosition), 0);
        audioSyncLine.InjectDependencies(this, syncPoint, IsIndividualSelectionEnabled);
        audioSyncLine.IsTempoControlActive = IsTempoControlActive;
        audioSyncLine.IsMasterSyncLine = IsMasterSyncLine;
        audioSyncLine.TimeSignature = GlobalTimeSignature;
        audioSyncLine.IsTimeSignatureControlActive = IsMasterSyncLine;
        audioSyncLine.IsTempoControlReadOnly = IsMasterSyncLine == false;

        audioSyncLines.Add(audioSyncLine);
    }

    /// <summary>
    /// Works on the root's children rather than the list; children without an AudioSyncLine, such
    /// as markers, are skipped by the null check.
    /// </summary>
    private void OverrideTimeSignatureForSyncLines()
    {
        for (int i = 0; i < audioSyncLineRoot.transform.childCount; i++) // search for newly-added instantiated tap synclines
        {
            AudioSyncLine audioSyncLine = audioSyncLineRoot.transform.GetChild(i).GetComponent<AudioSyncLine>();
            if (audioSyncLine != null)
            {
				audioSyncLine.TimeSignature = globalTimeSignature;
			}
        }
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, but the list is emptied immediately.
    /// </summary>
    private void ClearAudioSyncLines() {
        audioSyncLines.ForEach(tapSyncLine => Destroy(tapSyncLine.gameObject));
        audioSyncLines.Clear();
    }

    private void SetupAudioSyncLineIsSelectables() {
        foreach (AudioSyncLine audioSyncLine in audioSyncLines) {
            audioSyncLine.IsSelectable = IsManualAlignEnabled;
        }
    }

    /// <summary>
    /// A line with no predecessor in the list, including an unknown line (index -1), returns null.
    /// </summary>
    internal AudioSyncLine GetPreviousSyncLine(AudioSyncLine currentSyncLine) {
        int index = audioSyncLines.IndexOf(currentSyncLine);
        return index > 0 ? audioSyncLines[index - 1] : null;
    }

    /// <summary>
    /// The last line in the list has no successor and returns null.
    /// </summary>
    internal AudioSyncLine GetNextSyncLine(AudioSyncLine currentSyncLine) {
        int index = audioSyncLines.IndexOf(currentSyncLine);
        return index < audioSyncLines.Count - 1 ? audioSyncLines[index + 1] : null;
    }

    #endregion

    #region Private Methods (New Audio Thing)

    /// <summary>
    /// Anchored width between audio time zero and the given time at the current zoom.
    /// </summary>
    private float GetAudioGameObjectTotalWidthInCurrentZoom(TimeSpan beatDuration) {
        float pixelMin = CoordsToAudioAndExerciseTimeConverter.GetWaveformVisualizerAnchoredXPosition(TimeSpan.Zero);
        float pixelMax = CoordsToAudioAndExerciseTimeConverter.GetWaveformVisualizerAnchoredXPosition(beatDuration);
        return pixelMax - pixelMin;
    }

    /// <summary>
    /// Beat span from audio time zero to the given time, as measured by the converter.
    /// </summary>
    private float GetAudioTotalBeats(TimeSpan beatDuration) {
        double totalBeatOffsetMax = CoordsToAudioAndExerciseTimeConverter.GetCurrentWaveformVisualizerMeasurePosition_Beats(TimeSpan.Zero);
        double totalBeatOffsetMin = CoordsToAudioAndExerciseTimeConverter.GetCurrentWaveformVisualizerMeasurePosition_Beats(beatDuration);
        return (float)(totalBeatOffsetMin - totalBeatOffsetMax);
    }

    /// <summary>
    /// Rounds up so a fractional last column still gets drawn: 120.3 beats × 40 gives 4812.
    /// </summary>
    private int GetTotalTextureStaticWidth(TimeSpan beatDuration, float beatWidthInPixels) {
        return M.CeilToInt(GetAudioTotalBeats(beatDuration) * beatWidthInPixels);
    }

    /// <summary>
    /// Sets both this rect and the root to the on-screen width; when drawing it rebuilds the
    /// strips, otherwise it only re-lays out the existing strips.
    /// </summary>
    private void ResizeWaveformTextures(int audioDataTotalWidthStatic, float audioDataTotalWidthBeginningToEndInPixels, float beatOffsetInPixels, bool IsDrawWaveformOn = false) {
        Vector2 sizeDelta = GetComponent<RectTransform>().sizeDelta;
        sizeDelta.x = audioDataTotalWidthBeginningToEndInPixels;
        GetComponent<RectTransform>().sizeDelta = sizeDelta;
        waveformImageRoot.GetComponent<RectTransform>().sizeDelta = sizeDelta;

        if (IsDrawWaveformOn) {
            // Strip count is ceil(columns / 1024): 4800 columns gives 5 strips.
            int textureLength = M.CeilToInt((float)audioDataTotalWidthStatic / singleTextureMaximumWidth);
            CreateEmptyVisualizerRawImagesAndTextures(textureLength);
            ResizeWaveformTextures((float)audioDataTotalWidthStatic);
            ResizeWaveformRawImageGameObjects(audioDataTotalWidthBeginningToEndInPixels, audioDataTotalWidthStatic, beatOffsetInPixels);
        } else {
            ResizeWaveformRawImageGameObjects(GetComponent<RectTransform>().sizeDelta.x, audioDataTotalWidthStatic, beatOffsetInPixels);
        }
    }

    /// <summary>
    /// Strips take textures by index; the texture list is then cleared, which also unloads unused
    /// assets and forces a garbage collection.
    /// </summary>
    private void AssignWaveformTexturesToRawImages() {
        if (waveformTextures == null || waveformTextures.Count == 0) { return; }
        for (int i = 0; i < waveformTextures.Count; i++) {
            if (waveformRawImages[i] != null) {
                waveformRawImages[i].texture = waveformTextures[i];
            }
        }
        ClearWaveformTextures();
    }

    /// <summary>
    /// Every texture except the last is 1024 wide; the last gets the remainder, 4800 % 1024 = 704,
    /// or a full 1024 when the columns divide evenly.
    /// </summary>
    private void ResizeWaveformTextures(float audioDataTotalWidthStatic) {
        int assignee = 0;
        for (int i = 0; i < waveformTextures.Count; i++) {
            bool IsLastElement = i == waveformTextures.Count - 1;
            if (IsLastElement) {
                assignee = M.CeilToInt(audioDataTotalWidthStatic) % singleTextureMaximumWidth;
                if (assignee == 0) { assignee = singleTextureMaximumWidth; }
            } else {
                assignee = singleTextureMaximumWidth;
            }
            waveformTextures[i].Resize(M.RoundToInt(assignee), singleTextureHeight);
        }
    }

    /// <summary>
    /// imageRatio is screen units per texture column. With 2400 units over 4800 columns it is 0.5,
    /// so strips are 512 wide, the last is 2400 % 512 = 352, and strip i sits at i × 512 plus the
    /// scaled beat offset.
    /// </summary>
    private void ResizeWaveformRawImageGameObjects(float audioDataTotalWidthBeginningToEndInPixels, float audioDataTotalWidthStatic, float beatOffsetInPixels) {
        float assignee = 0f, imageRatio = audioDataTotalWidthBeginningToEndInPixels / audioDataTotalWidthStatic;
        float textureTotalWidth = singleTextureMaximumWidth * imageRatio;
        float amountOfPixelsToStartForSyncing = imageRatio * beatOffsetInPixels;
        for (int i = 0; i < waveformRawImages.Count; i++) {
            bool IsLastElement = i == waveformRawImages.Count - 1;
            if (IsLastElement) {
                assignee = audioDataTotalWidthBeginningToEndInPixels % textureTotalWidth;
                if (assignee == 0f) { assignee = textureTotalWidth; }
            } else {
                assignee = textureTotalWidth;
            }
            waveformRawImages[i].gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(assignee, singleRawImageGameObjectHeight);
            waveformRawImages[i].gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(i * textureTotalWidth + amountOfPixelsToStartForSyncing, 0);
        }
    }

    /// <summary>
    /// Replaces all strips with new ones anchored and pivoted at the left middle, so
    /// anchoredPosition x counts from the root's left edge. Textures start 1024 wide and are
    /// resized afterwards.
    /// </summary>
    private void CreateEmptyVisualizerRawImagesAndTextures(int textureLength) {
        ClearWaveformRawImages();
        ClearWaveformTextures();
        for (int i = 0; i < textureLength; i++) {
            GameObject gameObject = new GameObject("RawImage_" + i);
            gameObject.transform.SetParent(waveformImageRoot.transform);
            gameObject.transform.localScale = Vector3.one;
            gameObject.layer = TabEditorCanvasLayer;
            waveformRawImages.Add(gameObject.AddComponent<RawImage>());
            // The starting color is black until SetRawImageColors tweens it to the mode color.
            waveformRawImages.Last().color = Color.black;
            waveformRawImages.Last().raycastTarget = false;
            gameObject.GetComponent<RectTransform>().anchorMin = new Vector2(0, 0.5f);
            gameObject.GetComponent<RectTransform>().anchorMax = new Vector2(0, 0.5f);
            gameObject.GetComponent<RectTransform>().pivot = new Vector2(0, 0.5f);
            Texture2D assignTexture = new Texture2D(singleTextureMaximumWidth, singleTextureHeight, TextureFormat.Alpha8, false);
            assignTexture.filterMode = FilterMode.Point;
            assignTexture.wrapMode = TextureWrapMode.Clamp;
            waveformTextures.Add(assignTexture);
        }
        SetRawImageColors(IsManualAlignEnabled);
    }

    private void ClearWaveformRawImages() {
        if (waveformRawImages != null) {
            foreach (RawImage rawImage in waveformRawImages) {
                Destroy(rawImage.gameObject);
            }
            waveformRawImages.Clear();
        }
    }

    /// <summary>
    /// Frees textures no longer referenced by unloading unused assets and forcing a garbage
    /// collection.
    /// </summary>
    private void ClearWaveformTextures() {
        if (waveformTextures != null) {
            waveformTextures.Clear();
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }
    }

    /// <summary>
    /// Estimates each strip's width as a viewport fraction from the first strip's width over a
    /// fixed 1600. A 512-wide strip gives 0.32, and the strip is enabled while its viewport x lies
    /// between -0.92 and 1.6.
    /// </summary>
    private void EnableOnlyVisibleWaveformRawImages() {
        if (waveformRawImages != null && waveformRawImages.Count > 0) {
            float rawImageWidth = waveformRawImages[0].gameObject.GetComponent<RectTransform>().sizeDelta.x;
            float viewportWidth = 1600, ratio = rawImageWidth / viewportWidth;
            for (int i = 0, elements = waveformRawImages.Count; i < elements; i++) {
                RawImage waveform = waveformRawImages[i];
                Vector3 viewportPosition = ViewingCamera.WorldToViewportPoint(waveform.gameObject.transform.position);
                bool isVisible = (viewportPosition.x < 1.6f) && (viewportPosition.x + ratio > -0.6f);
                waveform.enabled = isVisible;
            }
        }
    }

    #endregion

    #region Private methods (Coloring)

    /// <summary>
    /// Tweens every strip to the highlight or normal color and sets whether the root receives
    /// raycasts, so drags reach it only in manual align.
    /// </summary>
    private void SetRawImageColors(bool IsControlActive) {
        if (IsControlActive) {
            foreach (RawImage rawImage in waveformRawImages) {
                rawImage.DOColor(waveformHighlightColor, HighlightTweenTime);
                waveformImageRoot.raycastTarget = true;
            }
        } else {
            foreach (RawImage rawImage in waveformRawImages) {
                rawImage.DOColor(waveformNormalColor, HighlightTweenTime);
                waveformImageRoot.raycastTarget = false;
            }
        }
    }

    #endregion

    #region Audio Snippet Helper Methods

    /// <summary>
    /// The first point is always kept; each later point is compared with its immediate predecessor
    /// rather than with the last kept point, so a gradual drift in small steps is never shown.
    /// </summary>
    private List<MusicScoreTimeGrid.MusicScoreTimeSyncPoint> GetSignificantTempoChangeSyncPoints(List<MusicScoreTimeGrid.MusicScoreTimeSyncPoint> syncPoint, double percentThreshold) {
        List<MusicScoreTimeGrid.MusicScoreTimeSyncPoint> significantTempoChangeSyncPoints = new List<MusicScoreTimeGrid.MusicScoreTimeSyncPoint>();
        if (syncPoint.Count > 0) {
            significantTempoChangeSyncPoints.Add(syncPoint[0]);
        }
        for (int i = 1; i < syncPoint.Count; i++) {
            double currTempo = syncPoint[i].beatsPerSecond;
            double lastTempo = syncPoint[i - 1].beatsPerSecond;
            double difference = Math.Abs(currTempo - lastTempo);
            if (difference > percentThreshold) {
                significantTempoChangeSyncPoints.Add(syncPoint[i]);
            }
        }
        return significantTempoChangeSyncPoints;
    }

    /// <summary>
    /// Returns 0 when there is no previous line, making the first measure start at the beginning of
    /// the audio.
    /// </summary>
    private double GetStartMeasureStartTimeOrExtrapolate(AudioSyncLine currAudioSyncLine, AudioSyncLine nextAudioSyncLine) {
        if (currAudioSyncLine == null) { return 0; }
        return currAudioSyncLine.SyncPoint.AudioPosition.TotalSeconds;
    }

    /// <summary>
    /// With no previous line it is the seconds from 0 to the next line; with no next line, the
    /// seconds from the line to the end of the audio; otherwise the gap between the two lines.
    /// </summary>
    private double GetSecondsBetweenSyncLinesOrExtrapolate(AudioSyncLine currAudioSyncLine, AudioSyncLine nextAudioSyncLine) {
        if (currAudioSyncLine == null && nextAudioSyncLine == null) {
            Debug.LogError("Cannot extrapolate seconds between two nulls"); return 0;
        }

        if (currAudioSyncLine == null) {
            return nextAudioSyncLine.AudioTime.TotalSeconds;
        } else if (nextAudioSyncLine == null) {
            return (audioTotalLength - currAudioSyncLine.AudioTime).TotalSeconds;
        } else {
            return (nextAudioSyncLine.AudioTime - currAudioSyncLine.AudioTime).TotalSeconds;
        }
    }

    /// <summary>
    /// Beats are extrapolated from tempo at the edges: 2 beats per second with the next line at 3 s
    /// gives 6 beats. Between two lines it is the first line's beatsPerMeasure.
    /// </summary>
    private double GetBeatsInMeasureOrExtrapolate(AudioSyncLine currAudioSyncLine, AudioSyncLine nextAudioSyncLine) {
        if (currAudioSyncLine == null && nextAudioSyncLine == null) {
            Debug.LogError("Cannot extrapolate beats between two nulls"); return 0;
        }

        if (currAudioSyncLine == null) {
            return nextAudioSyncLine.SyncPoint.beatsPerSecond * nextAudioSyncLine.AudioTime.TotalSeconds;
        } else if (nextAudioSyncLine == null) {
            return currAudioSyncLine.SyncPoint.beatsPerSecond * (audioTotalLength - currAudioSyncLine.AudioTime).TotalSeconds;
        } else {
            return currAudioSyncLine.SyncPoint.beatsPerMeasure;
        }
    }

    /// <summary>
    /// Used when there is no previous line: the snippet starts at the time of beat
    /// -startMeasureBeats and stretches to the next line, which the guard in
    /// UpdateWaveformSnippetTexture ensures exists.
    /// </summary>
    private void MoveAndScaleWhenInFirstMeasure(double startMeasureBeats, AudioSyncLine currLineAudioSyncLine, AudioSyncLine nextAudioSyncLine) {
        RectTransform rectTransform = waveformSnippetGo.GetComponent<RectTransform>();
        TimeSpan audioTime = CoordsToAudioAndExerciseTimeConverter.ConvertFromBeatToAudioTime(-startMeasureBeats);
        float currAudioSyncLineWaveformXPos = CoordsToAudioAndExerciseTimeConverter.GetWaveformVisualizerAnchoredXPosition(audioTime);
        rectTransform.anchoredPosition = new Vector2(currAudioSyncLineWaveformXPos, currLineAudioSyncLine.AnchoredPosition.y);

        float assignment = nextAudioSyncLine.AnchoredPosition.x - currAudioSyncLineWaveformXPos;
        rectTransform.sizeDelta = new Vector2(assignment, rectTransform.sizeDelta.y);
    }

    /// <summary>
    /// Used when there is no next line: it keeps the position and widens the snippet from the
    /// previous line to the end of the audio.
    /// </summary>
    private void MoveAndScaleWhenInLastMeasure(AudioSyncLine currAudioSyncLine) {
        RectTransform rectTransform = waveformSnippetGo.GetComponent<RectTransform>();
        float audioSyncLineWaveformXPos = CoordsToAudioAndExerciseTimeConverter.GetWaveformVisualizerAnchoredXPosition(audioTotalLength);
        float assignment = audioSyncLineWaveformXPos - currAudioSyncLine.AnchoredPosition.x;
        rectTransform.sizeDelta = new Vector2(assignment, rectTransform.sizeDelta.y);
    }

    /// <summary>
    /// Active only while manual align is on, set through IsManualAlignEnabled.
    /// </summary>
    private void SetBackgroundClickDetectorEnabled(bool IsActive) {
        backgroundEventDetector.gameObject.SetActive(IsActive);
    }

    #endregion
}
