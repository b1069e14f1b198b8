/*
 * Hosts the song editor's UI layer on top of a separate tab-editing canvas. It turns a song upload
 * into exercise data, shows or hides both canvases, routes top-bar and keyboard actions, and plays
 * a backing track together with a synthesized score and metronome. Edits reported by the tab
 * canvas are folded back through RefreshScoreDependentData, which rebuilds the score from the tab,
 * replaces the static shared time grid and alignment data, and then updates the time-to-position
 * mapper, playback range, timeline markers and synth. Audio analysis arrives asynchronously and
 * enables automatic alignment and chord transcription, which rewrites the score from detected
 * chords. A lazily created singleton ties the parts together, and ShowSong must run LoadSong
 * before ShowEditor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Drasaren.WelEvaluator;
using Privaren.Analysis;
using System.Text.RegularExpressions;
using MusicXMLUtils.Structure;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using P31RestKit;
using Privaren;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

/// <summary>
/// Only one component is registered as the singleton. Awake keeps the first one assigned to the
/// static field, and any later one stays unregistered.
/// </summary>
public class EditorUICanvas : MonoBehaviour
{
    /// <summary>
    /// Parent transform under which ShowPopupError places the error popup, at zero local position
    /// and unit scale.
    /// </summary>
    public Transform errorPopupPosition;
    [SerializeField]
    TempoPopup tempoPopupPrefab;
    [SerializeField]
    TimeSignaturePopup timeSignaturePopupPrefab;
    [SerializeField]
    EditorErrorPopup errorPopupPrefab;
    [SerializeField]
    SongTimeline timelinePrefab;
    [SerializeField]
    StatusTextBox statusTextBoxPrefab;
    [SerializeField]
    GameObject leftGradient;
    [SerializeField]
    GameObject rightGradient;
    /// <summary>
    /// Not serialized. Awake or Start finds it by the GameObject name "TabEditorCanvas". Most
    /// methods dereference it without a check, so they rely on Start having run.
    /// </summary>
    TabEditorCanvas tabEditorCanvas;
    /// <summary>
    /// Created in Start from the current tab's instrument and string count. Update feeds it the
    /// playback position, RefreshScoreDependentData reloads its score, and OnDestroy disposes it.
    /// </summary>
    Drasaren.MusicScoreMetronomePlayer tabSynth;
    [SerializeField]
    private Button backingTrackHelperButton;
    [SerializeField]
    private GameObject helperRootObject;
    public Button backToGameModeButton;
    public Button saveSongButton;
    [SerializeField]
    private EditorTopBar topBar;
    /// <summary>
    /// Created only on mobile, inside the delayed call in Start.
    /// </summary>
    PinchRecognizer pinchRecognizer;
    /// <summary>
    /// A new recognizer is created for each tempo popup and removed again in CloseTempoPopup.
    /// </summary>
    OneFingerRotationRecognizer oneFingerRotationRecognizer;
    TempoPopup tempoPopup;
    TimeSignaturePopup timeSignaturePopup;
    EditorErrorPopup errorPopup;
    SongTimeline songTimeline;
    StatusTextBox statusTextBox;
    PlaybackTimeTo3DPositionMapper timeToPositionMapper;
    /// <summary>
    /// Captured when a pinch starts, so the same EventSystem that was disabled during the pinch is
    /// re-enabled when it ends.
    /// </summary>
    EventSystem currentUIEventSystem;
    EditorKeyboardControls keyboardControls;

    private static EditorUICanvas instance;

    // Set by NotificationsManager when it is created; Awake subscribes to its notifications.
    public static NotificationsManager notificationsManager;

    /// <summary>
    /// Added in Awake rather than serialized. Playback state, position and looping all go through
    /// this component.
    /// </summary>
    public ExerciseAudioTrack AudioTrack { get; private set; }

    /// <summary>
    /// Unwraps the reference-counted track. Returns null when no backing track is loaded.
    /// </summary>
    public BackingTrackSong BackingTrack
    {
        get
        {
            return loadedBackingTrack == null ? null : loadedBackingTrack.Target;
        }
    }

    public BackingTrackAnalysisData AudioAnalysisData { get; private set; }

    public XmlExerciseData ExerciseData { get; private set; }

    /// <summary>
    /// Spans from zero to the tab length in audio time. It starts empty in Awake and is recomputed
    /// by UpdatePlaybackRange. It supplies the loop bounds for playback and the range for timeline
    /// markers.
    /// </summary>
    public TimeRange ExerciseRange { get; private set; }

    /// <summary>
    /// Set while a delayed refresh is scheduled, so a burst of edits triggers only one refresh.
    /// </summary>
    bool scoreExportPending;
    private float scoreExportDelay = 0.2f;

    private Song originalSong;
    private SongAudioLink currentAudioLink;
    /// <summary>
    /// Replaced only through ReferenceCounted.Assign, so the old and new targets' reference counts
    /// stay balanced.
    /// </summary>
    private ReferenceCounted<BackingTrackSong> loadedBackingTrack;
    private bool isManualAlignEnabled;
    private IYoutubeGUIPositioner ytGuiPositioner;
    /// <summary>
    /// Number of events created by the last chord transcription. SetUpSongMetadataForSaving reads
    /// it to decide the IsTranscribed flag for a new song.
    /// </summary>
    private int transcribedEventCount;

    /// <summary>
    /// Passed to ScoreWithAudioAligner.Align in RegenerateAlignment.
    /// </summary>
    private bool alignEntireScoreAsSingleSegment = true;

    public static bool IsOpen
    {
        get
        {
            // Reads only the registered instance and never creates one. It is true while
            // ShowEditor(true) has left the Canvas enabled.
            return instance != null && instance.GetComponent<Canvas>().enabled;
        }
    }

    public static bool HasFocus
    {
        get
        {
            // Depends on DummyMenuPage, which ShowEditor shows and hides. It does not consult the
            // editor instance at all.
            return MenuPage<DummyMenuPage>.Instance.isActiveAndEnabled;
        }
    }

    public static bool HasSongData
    {
        get
        {
            // Becomes true once LoadSong has stored the upload's song. It does not create the
            // editor.
            return (instance != null && instance.originalSong != null);
        }
    }

    public static EditorUICanvas Instance
    {
        get
        {
            // Unity's overloaded == makes a destroyed editor compare equal to null, so after
            // DestroyEditorUIsIfExist the next access builds a fresh editor and tab canvas. Both
            // are parented under the object tagged MainMenuSceneRoot.
            if (instance == null)
            {
                var editor = Instantiate(SingletonBehaviour<PrefabLinks>.Instance.editorUIPrefab);
                editor.transform.SetParent(GameObject.FindGameObjectWithTag("MainMenuSceneRoot").transform);
                editor.name = SingletonBehaviour<PrefabLinks>.Instance.editorUIPrefab.name;
                instance = editor.GetComponent<EditorUICanvas>();

                // The tab canvas is created after the editor, so the editor's Awake cannot find it
                // yet. It is renamed to its prefab's name because Awake and Start look it up by
                // the name TabEditorCanvas.
                var tabEditorCanvas = Instantiate(SingletonBehaviour<PrefabLinks>.Instance.tabCanvasPrefab);
                tabEditorCanvas.transform.SetParent(GameObject.FindGameObjectWithTag("MainMenuSceneRoot").transform);
                tabEditorCanvas.name = SingletonBehaviour<PrefabLinks>.Instance.tabCanvasPrefab.name;
            }
            return instance;
        }
    }

    public static BackingTrackSong CurrentBackingTrack
    {
        get
        {
            // Goes through Instance, so reading it creates the editor if none exists.
            return Instance.BackingTrack;
        }
    }

    /// <summary>
    /// Does nothing when no editor is registered. Unlike Instance, it never creates one.
    /// </summary>
    public static void SetKeyboardInputEnabled(bool aEnabled)
    {
        if (instance != null)
        {
            instance.SetKeyboardInput(aEnabled);
        }
    }

    void Awake()
    {
        // The first instance wins. A second component awaking later does not replace it.
        if (instance == null)
        {
            instance = this;
        }

        // During creation through Instance, this lookup fails because the tab canvas is
        // instantiated afterwards. Start looks it up again.
        if (tabEditorCanvas == null && GameObject.Find("TabEditorCanvas") != null)
            tabEditorCanvas = GameObject.Find("TabEditorCanvas").GetComponent<TabEditorCanvas>();
        if (keyboardControls == null)
        {
            keyboardControls = GetComponent<EditorKeyboardControls>();
        }

        // An empty range until UpdatePlaybackRange runs in CreateTimeline or in a refresh.
        ExerciseRange = TimeRange.FromStartAndEnd(TimeSpan.Zero, TimeSpan.Zero);

        AudioTrack = gameObject.AddComponent<ExerciseAudioTrack>();

        // Subscribes to static edit events. RemoveEventTriggers undoes this in ExitEditor and
        // OnDestroy.
        AddEventTriggers();

        // The top bar gets callbacks instead of a reference to this class. Its button presses
        // arrive in HandleEditorAction, and it queries the analysis state and grid division
        // through these delegates.
        topBar.InjectDependencies(gameObject.GetComponent<Canvas>(), HandleEditorAction, AreAutomaticControlsActive, GetGridDivision, SetGridDivision);

        timeToPositionMapper = gameObject.AddComponent<PlaybackTimeTo3DPositionMapper>();
        // Awake dereferences notificationsManager without a check, so it must already be set. Only
        // DataNotification<SongProcessingData> items pass the filter, and AddTo(this) disposes the
        // subscription with this component.
        var d = notificationsManager.IncomingNotifications.OfType<Notification, DataNotification<SongProcessingData>>()
            .Subscribe(OnIncomingNotification);
        d.AddTo(this);
    }

    // Use this for initialization
    void Start()
    {

        // This second lookup throws if the tab canvas still does not exist.
        if (tabEditorCanvas == null)
            tabEditorCanvas = GameObject.Find("TabEditorCanvas").GetComponent<TabEditorCanvas>();

        tabEditorCanvas.PopupParentRectTransform = this.GetComponent<RectTransform>();
        TabCameraPositioner.ScrollChanged += HandleScrollChange;

        // When the editor is opened through ShowSong, LoadSong has already set ExerciseData before
        // Start runs, so the tab is built from the loaded score. Otherwise InitializeMusicScoreTab
        // falls back to an empty score.
        tabEditorCanvas.InitializeMusicScoreTab(InitializeMusicScoreTab());
        // The grid starts at 1/4 divisions. SetGridDivision pushes it to both the canvas and the
        // top bar.
        var grid = new GridDivision(1, 4);
        SetGridDivision(grid);

        SetSaveSongButtonText();

        // Builds the initial time-to-position mapping from the grid set in LoadSong and the
        // canvas's measure positions.
        InitializeTimeToPositionMapper(MusicScoreAlignmentUtility.TimeGrid, TabEditorCanvas.Instance.GetMeasureXPositions());

        CreateTimeline();
        // The timeline is created hidden and only activated after half a second. Pinch zoom is
        // registered at the same moment, and only on mobile.
        this.DelayedCall(0.5f, () =>
        {
            songTimeline.gameObject.SetActive(true);

            if (PlatformDefines.Mobile)
            {
                pinchRecognizer = new PinchRecognizer();
                TouchKit.addGestureRecognizer(pinchRecognizer);
                pinchRecognizer.gestureRecognizedEvent += HandleOnPinch;
                pinchRecognizer.gestureCompleteEvent += HandleOnPinchEnd;
            }
        });

        topBar.IsInBarsEditMode = false;

        topBar.SetSynthPlaybackActive(true, gameObject);
        AudioTrack.PlaybackStateChanged += HandlePlaybackStatusChange;

        var TabMusicScore = tabEditorCanvas.GetCurrentMusicScoreTab();
        // The synth is sized by the tab tuning's string count and starts with the top bar's synth
        // and click toggles. Start has just switched synth playback on.
        tabSynth = new Drasaren.MusicScoreMetronomePlayer(
            Drasaren.MusicScoreMetronomePlayer.ToMidiInstrument(TabMusicScore.MidiInstrument),
            TabMusicScore.Tuning.OpenStringMidiNotes.Length,
            topBar.IsSynthPlaybackActive,
            topBar.IsClickPlaybackActive);
    }

    public void Update()
    {
        // Runs only while playing. The synth follows the audio position at the current playback
        // speed, and the tab canvas scrolls its marker to the same position.
        if (IsPlaying())
        {
            var playbackPosition = AudioTrack.CurrentPlaybackPosition;
            tabSynth.SetPlaybackPosition(playbackPosition, AudioTrack.PlaybackSpeed);
            float xPosition = timeToPositionMapper.GetPosition(playbackPosition);
            tabEditorCanvas.ScrollAndMovePlaybackMarker(playbackPosition);
        }
    }

    public void OnDestroy()
    {
        // Releases the YouTube GUI positioner and the synth, then unhooks static events, gestures
        // and playback callbacks that would otherwise call into a destroyed object.
        Disposable.SafeDispose(ref ytGuiPositioner);
        Disposable.SafeDispose(ref tabSynth);
        RemoveEventTriggers();
        if (PlatformDefines.Mobile)
        {
            TouchKit.removeGestureRecognizer(pinchRecognizer);
        }
        // Hiding also re-enables the NGUI camera and hides DummyMenuPage, restoring the menu
        // state.
        HideEditor();
        TabCameraPositioner.ScrollChanged -= HandleScrollChange;
        AudioTrack.PlaybackStateChanged -= HandlePlaybackStatusChange;
    }

    #region Messaging

    public void OnExtractedAudioDataReadyNotification(SongProcessingData notificationData)
    {
        if (notificationData == null)
        {
            // A null payload is logged and ignored.
            Debug.LogWarning("Got null ExtractedAudioDataNotificationData notification");
            return;
        }

        Debug.Log("OnExtractedAudioDataReadyNotification: type = " + notificationData.Type + ", external id = " + notificationData.ExternalId + ", successful " + notificationData.IsSuccessful);

        // Only YouTube processing results are relevant here. Other types return right after
        // logging.
        if (notificationData.Type != "youtube")
            return;

        string notifExtId = notificationData.ExternalId;
        // The notification's external id must equal the video id extracted from the current audio
        // URL. Notifications for other videos are ignored.
        string ourExtId = MediaUrlProcessor.GetYouTubeVideoId(currentAudioLink.AudioURL);
        if (ourExtId == notifExtId)
        {
            if (notificationData.IsSuccessful)
            {
                Debug.Log("Start updating notified analysis data for id " + notifExtId);
                // On success, the analysis is fetched again through UpdateAudioAnalysisData so the
                // processed data can reach AudioAnalysisData.
                StartCoroutine(UpdateAudioAnalysisData());
            }
            else
            {
                // On failure, the "Processing audio..." status box is removed and an error popup
                // is shown instead.
                CloseStatusTextBox();
                GenericErrorPopup.Show("Failed to process video. Some SongCreator features are not available.");
            }
        }
    }

    #endregion

    private static void DestroyEditorUIsIfExist()
    {
        // The tab canvas is destroyed through the instance's own reference. It is not a child of
        // the editor, so it would survive destroying the editor alone.
        if (instance != null && instance.tabEditorCanvas != null)
        {
            Destroy(instance.tabEditorCanvas.gameObject);
        }

        if (instance != null)
        {
            Destroy(instance.gameObject);
        }
    }

    public static void ShowSong(SongUpload result)
    {
        // Instance may create the editor here. LoadSong must come first, because ShowEditor
        // redraws the tab canvas and Start reads ExerciseData.
        Instance.LoadSong(result);
        Instance.ShowEditor();
    }

    void LoadSong(SongUpload result)
    {
        // The upload's Song object is kept and mutated later by SetUpSongMetadataForSaving before
        // saving.
        originalSong = result.Song;
        currentAudioLink = result.Song.SongAudioLink;
        // Guitar Pro files are converted to a score. Any other exercise data
        // throws.
        ExerciseData = result.Exercise.Match((XmlExerciseData t) => t,
            (GpExerciseData guitarPro) => new XmlExerciseData(result.Song, MusicScore.GuitarProToMusicScoreConverter.ConvertGuitarProToMusicScore(guitarPro.GuitarProFile), null),
            (ExerciseScoreData _) =>
            {
                throw new NotImplementedException("Need to have all exercise data loaded");
            });

        // Releases any previously loaded track and takes a reference to the upload's track.
        ReferenceCounted.Assign(ref loadedBackingTrack, result.BackingTrack);
        // Sets the static grid that Start uses to build the time-to-position mapper.
        MusicScoreAlignmentUtility.TimeGrid = ExerciseData.CreateTimeGrid();

        // The top bar's backing-track state and the helper button are opposites. The helper shows
        // only while no track with positive duration is loaded.
        topBar.SetBackingTrackActive(IsBackingTrackPresent());
        backingTrackHelperButton.gameObject.SetActive(!IsBackingTrackPresent());

        // The cancel condition makes the coroutine wait until the tab canvas exists, which the
        // freshly created editor finds only in Start.
        StartCoroutine(UpdateAudioAnalysisData(() => tabEditorCanvas == null));
    }

    private void ShowEditor()
    {
        ShowEditor(true);
    }

    private void HideEditor()
    {
        ShowEditor(false);
    }

    private void ShowEditor(bool aVisible)
    {
        // One flag drives both canvases, keyboard input, the NGUI camera (inverted) and
        // DummyMenuPage. Hiding and showing therefore always move together.
        GetComponent<Canvas>().enabled = aVisible;
        SetKeyboardInputEnabled(aVisible);
        if (tabEditorCanvas != null)
        {
            tabEditorCanvas.GetComponent<Canvas>().enabled = aVisible;
            // Splitting multi-fret events and redrawing happen on every visibility change,
            // including when the editor is hidden.
            tabEditorCanvas.SplitNonChordTabEventsWithMultipleFrets();
            tabEditorCanvas.ReDraw();
        }

        // The grayed NGUI background is shown exactly when the editor is hidden.
        var grayedBackgroundVisible = !aVisible;

        PrivarenMenuManager.EnableNGUICamera(grayedBackgroundVisible);
        PrivarenMenuManager.EnableNGUICameraComponent(grayedBackgroundVisible);

        if (aVisible)
        {
            DummyMenuPage.Show();
        }
        else
        {
            DummyMenuPage.Hide();
        }
    }

    void SetKeyboardInput(bool aEnabled)
    {
        // Subscribes to the keyboard controls' event while enabled and unsubscribes while
        // disabled. ShowEditor switches this on and off.
        if (aEnabled)
        {
            keyboardControls.KeyboardEvent.AddListener(OnKeyboardEvent);
        }
        else
        {
            keyboardControls.KeyboardEvent.RemoveListener(OnKeyboardEvent);
        }
    }

    void OnKeyboardEvent(EditorAction aAction)
    {
        // Only pause toggling and skipping to the beginning are handled from the keyboard. Other
        // actions are ignored here.
        switch (aAction)
        {
            case EditorAction.TogglePause:
                TogglePause();
                break;
            case EditorAction.SkipToBeginning:
                SkipToBeginning();
                break;
            default:
                break;
        }
    }

    public void ExitEditorButtonPressed()
    {
        // Playback stops before the confirmation appears. In the callback, choice 0 is "Yes".
        if (AudioTrack.PlaybackState == PlaybackState.Playing)
        {
            StopPlayback();
        }

        GenericChoicePopup.Show("Are you sure you want to exit?", "Any unsaved changes will be lost.", new string[] { "Yes", "No" },
            (choice) => { if (choice == 0) ExitEditor(); }, false);
    }

    public void ExitEditor()
    {
        Disposable.SafeDispose(ref ytGuiPositioner);

        // Only a YouTube backing track is disposed here, together with the track's audio data and
        // the loader's caches. For other sources, the reference is not released in this method.
        if (loadedBackingTrack != null && loadedBackingTrack.Target is YouTubeMediaPlaybackSource)
        {
            Disposable.SafeDispose(ref loadedBackingTrack);
            AudioTrack.ClearAllAudioData();
            BackingTrackLoader.ClearAllCachedData();
        }

        RemoveEventTriggers();
        HideEditor();
        // Destroys both editor objects, so the next Instance access builds new ones.
        DestroyEditorUIsIfExist();
    }

    public static bool SetLoadingSpinnerProgress(float progress)
    {
        return true;
    }

    public float PositionForAudioTime(TimeSpan time)
    {
        // Maps audio time to a tab position through the mapper built in
        // InitializeTimeToPositionMapper.
        return timeToPositionMapper.GetPosition(time);
    }

    public bool HasMultipleTemposInTab()
    {
        // Reads the tab through TabEditorCanvas.Instance rather than this editor's field. A tab
        // with one tempo entry counts as a single tempo.
        MusicScore.MusicScoreTab tab = TabEditorCanvas.Instance.GetCurrentMusicScoreTab();
        return tab.TempoChanges.Count > 1;
    }

    public bool HasMultipleTemposInTabOrIsAligned()
    {
        // Any alignment metadata counts as aligned, whatever its contents.
        return HasMultipleTemposInTab() || ExerciseData.AlignmentMetaDataInfo != null;
    }

    public void TogglePause()
    {
        // Play and pause are ignored while any popup tracked by IsPopupOpen is open.
        if (IsPopupOpen())
        {
            return;
        }

        if (IsPlaying())
        {
            StopPlayback();

        }
        else
        {
            StartPlayback();

        }
    }

    public void SkipToBeginning()
    {
        // Seeks audio to zero and moves the tab canvas to its start, so both stay in step.
        SetPlaybackPositionToTime(TimeSpan.Zero);
        tabEditorCanvas.SkipToBeginning();
    }

    void HandleEditorAction(EditorAction aAction, GameObject aTarget)
    {
        // Dispatches top-bar actions. The tab canvas also calls this in bars edit mode, because
        // ToggleBarsEditMode passes it this method.
        switch (aAction)
        {
            case EditorAction.BarsEdit:
                ToggleBarsEditMode();
                break;

            case EditorAction.BarsFill:
                FillMeasures();
                break;

            case EditorAction.BarsTrim:
                TrimMeasures();
                break;

            case EditorAction.BarsInsert:
                tabEditorCanvas.InsertBar();
                break;

            case EditorAction.BarsRemove:
                tabEditorCanvas.RemoveSelectedMeasures();
                break;

            case EditorAction.ManualAlign:
                ToggleManualAlign();
                break;

            case EditorAction.AutoAlign:
                // Aligns without filling measures, and redraws the waveform afterwards.
                HandleAlignAutomatically(false, true);
                break;

            case EditorAction.EditBackingTrack:
                // With a current audio link, the backing track page opens prefilled with its URL.
                // Otherwise it opens empty.
                if (currentAudioLink != null)
                {
                    BackingTrackMenuPage.Show(currentAudioLink.AudioURL, MusicTyping.ChordContours.Undefined);
                }
                else
                {
                    SimpleMenuPage<BackingTrackMenuPage>.Show();
                }
                break;

            case EditorAction.SynthPlaybackOn:
                ToggleSynthPlayback(true, aTarget);
                break;

            case EditorAction.SynthPlaybackOff:
                ToggleSynthPlayback(false, aTarget);
                break;

            case EditorAction.ClickPlaybackOn:
                ToggleClickPlayback(true, aTarget);
                break;

            case EditorAction.ClickPlaybackOff:
                ToggleClickPlayback(false, aTarget);
                break;

            case EditorAction.Play:
                HandlePlayButtonOnClick();
                break;

            case EditorAction.SkipToBeginning:
                SkipToBeginning();
                break;

            case EditorAction.Transcribe:
                // Called from the button without autopilot, so the user is always asked before
                // existing notes are replaced.
                HandleBackingTrackTranscription(false);
                break;

            default:
                break;
        }
    }

    GridDivision GetGridDivision()
    {
        return tabEditorCanvas.GridDivision;
    }

    void SetGridDivision(GridDivision aGrid)
    {
        // The grid is stored on the canvas and mirrored to the top bar, whose grid control reads
        // it back through GetGridDivision.
        tabEditorCanvas.GridDivision = aGrid;
        tabEditorCanvas.UpdateGrid();
        topBar.GridDivision = aGrid;
    }

    void HandleOnOneFingerRotate(OneFingerRotationRecognizer target)
    {
        // The rotation delta from the gesture turns the tempo popup's dial.
        tempoPopup.RotateDial(target.deltaRotation, SetUITempoInBpm);
    }

    void HandleOnPinch(PinchRecognizer target)
    {
        // The EventSystem is disabled during a pinch so touches do not also reach UI elements.
        // Pending note edits are cancelled first.
        if (currentUIEventSystem == null)
        {
            currentUIEventSystem = UnityEngine.EventSystems.EventSystem.current;
        }
        currentUIEventSystem.enabled = false;

        tabEditorCanvas.CancelUnfinishedNewNotesAndEdits();

        // Zooming only happens while stopped. During playback the gesture just blocks UI input.
        if (!IsPlaying())
        {
            tabEditorCanvas.ZoomAndRedrawNotationObjects(target.deltaScale, target.GetDifferenceInCenterPosition());
        }
    }

    void HandleOnPinchEnd(PinchRecognizer target)
    {
        // Re-enables the EventSystem captured at pinch start and forgets it, so the next pinch
        // captures the current one.
        if (currentUIEventSystem != null)
        {
            currentUIEventSystem.enabled = true;
        }
        currentUIEventSystem = null;

        if (!IsPlaying())
        {
            tabEditorCanvas.HandleZoomingEnded();
        }
    }

    private void HandlePlayButtonOnClick()
    {
        if (IsPlaying())
        {
            StopPlayback();
        }
        else
        {
            StartPlayback();
        }
    }

    private void HandleBackingTrackTranscription(bool autoPilot = false)
    {
        // Autopilot skips the confirmation only when the score has no events and the grid has no
        // significant tempo changes. Any other case asks first, because existing notes will be
        // deleted.
        if (autoPilot && !tabEditorCanvas.HasScoreEvents() && !MusicScoreAlignmentUtility.TimeGrid.HasSignificantTempoChanges())
        {
            StartCoroutine(CreateChordsCoroutine());
            return;
        }
        // The wording switches to "bass notes" for bass and "chords" for every other instrument.
        var instrument = ProfileManager.CurrentInstrument == Instrument.Bass ? "bass notes" : "chords";
        GenericChoicePopup.Show(string.Format("Detect {0}", instrument),
            string.Format("Automatically fills the exercise with {0} from the backing track. All existing notes will be deleted.", instrument),
            new string[] { "Ok", "Cancel" },
            (choice) => {
                if (choice == 0)
                {
                    StartCoroutine(CreateChordsCoroutine());
                }
            }, true);
    }

    /// <summary>
    /// Popups close first. After the optional fill, the order matters: reset aligner parameters,
    /// rebuild the score from the tab, align it against the analysis, then refresh dependent data
    /// from the result. RegenerateAlignment does nothing without analysis data.
    /// </summary>
    public void HandleAlignAutomatically(bool shouldFillMeasures = false, bool redrawWaveform = true)
    {
        tabEditorCanvas.ClosePopups();

        if (shouldFillMeasures)
        {
            FillMeasures(redrawWaveform);
        }
        ScoreWithAudioAlignParameters.Reset();
        SyncScoreFromTabCanvas();
        RegenerateAlignment();
        RefreshScoreDependentData(false);

        // The tempo at audio time zero, taken from the new alignment, becomes the tab tempo.
        float tempo = MusicScoreAlignmentUtility.GetRoundedTempoForAudioTime(TimeSpan.Zero);
        tabEditorCanvas.TempoInBPM = tempo;
        Instance.SetUITempoInBpm(tempo);

        // A second fill pass is needed because alignment can change how long the score lasts in
        // audio. If bars were added, the score is aligned again. Otherwise any excess bars are
        // trimmed.
        if (shouldFillMeasures)
        {
            if (FillMeasures(redrawWaveform))
            {
                SyncScoreFromTabCanvas();
                RegenerateAlignment();
                RefreshScoreDependentData(false);
            }
            else
            {
                TrimMeasures(redrawWaveform);
            }
        }
        // CreateScoreFromChordEstimations passes false here, skipping the redraw before it
        // rewrites the score.
        if(redrawWaveform)
        {
            RedrawWaveform(MusicScoreAlignmentUtility.TimeGrid.HasSignificantTempoChanges());
        }
    }

    public void ToggleManualAlign()
    {
        ShowManualAlignControls(!isManualAlignEnabled);
    }

    public void ExitManualAlignMode()
    {
        ShowManualAlignControls(false);
    }

    private void ShowManualAlignControls(bool aVisible)
    {
        // One flag holds the mode, and both the top bar and the tab canvas are set from it, so
        // they cannot disagree.
        isManualAlignEnabled = aVisible;

        topBar.ShowManualAlignControls(isManualAlignEnabled);
        tabEditorCanvas.SetManualAlignEnabled(isManualAlignEnabled);
    }

    public void ManualMoveAudioAlign(TimeSpan time)
    {
        // The box has only "Yes". Any other choice value just redraws the waveform from the
        // current data, without moving audio.
        GenericChoiceBox.Show(string.Format("Move all audio by {0:0.000} seconds?", time.TotalSeconds), new string[] { "Yes" },
            (choice) => {
                if (choice == 0)
                {
                    MoveAudioInTime(time);
                }
                else
                {
                    RedrawWaveform(MusicScoreAlignmentUtility.TimeGrid.HasSignificantTempoChanges());
                }
            }, true);
    }

    public void SetAudioInfoTextMoveAmount(TimeSpan? time)
    {
        topBar.SetAudioInfoTextMoveAmount(time);
    }

    public void MoveSyncPointInTime(int lineIndex, TimeSpan oldTime, TimeSpan timeDiff, double? newTempoValue)
    {
        // A zero move with no tempo is reported as a tempo outside the 20 to 480 bpm range shown
        // in the message. Nothing is changed, and the waveform is redrawn.
        if (timeDiff == TimeSpan.Zero && !newTempoValue.HasValue)
        {
            GenericChoiceBox.Show(string.Format("The tempo values must be between {0:0} and {1:0} bpm",
                20f, 480f),
                new string[] { "OK" },
                (choice) => { RedrawWaveform(MusicScoreAlignmentUtility.TimeGrid.HasSignificantTempoChanges()); }, true);
        }
        else
        {
            if (newTempoValue.HasValue)
            {
                // With a resulting tempo, choice 0 moves only this sync point. Choice 1 sets the
                // tempo before the point instead, and any other choice redraws without changing
                // anything.
                GenericChoiceBox.Show(
                    string.Format("Move sync point by {0:0.000} seconds?\nResulting tempo {1:###.#} bpm",
                        timeDiff.TotalSeconds, newTempoValue.Value),
                    new string[] { "Move one", string.Format("Tempo to {0:###.#}", newTempoValue.Value) },
                    (choice) => {
                        if (choice == 0)
                        {
                            MoveSingleSyncPointInTime(lineIndex, oldTime);
                        }
                        else if (choice == 1)
                        {
                            MoveSyncPointAndMatchFollowingTempos(lineIndex, newTempoValue.Value);
                        }
                        else
                        {
                            RedrawWaveform(MusicScoreAlignmentUtility.TimeGrid.HasSignificantTempoChanges());
                        }
                    }, true);
            }
            else
            {
                GenericChoiceBox.Show(string.Format("Move sync point by {0:0.000} seconds?", timeDiff.TotalSeconds),
                    new string[] { "Yes, only this sync point" },
                    (choice) => {
                        if (choice == 0)
                        {
                            MoveSingleSyncPointInTime(lineIndex, oldTime);
                        }
                        else
                        {
                            RedrawWaveform(MusicScoreAlignmentUtility.TimeGrid.HasSignificantTempoChanges());
                        }
                    }, true);
            }
        }
    }

    public void LoadBackingTrack(string URL, bool transcribeAsRestAfter = false)
    {
        // ReAlignWithCurrentOffset runs as the callback after a successful load, keeping the first
        // measure's existing audio offset.
        StartCoroutine(LoadBackingTrackFromUrl(URL, transcribeAsRestAfter, ReAlignWithCurrentOffset));
    }

    public void HandleOnBackingTrackHelperClick()
    {
        HandleEditorAction(EditorAction.EditBackingTrack, gameObject);
    }

    void SaveEditorSongPressed()
    {
        // Playback stops and popups close before saving, so the saved data reflects a settled
        // score.
        if (AudioTrack.PlaybackState == PlaybackState.Playing)
        {
            StopPlayback();
        }

        TabEditorCanvas.Instance.ClosePopups();

        // Aligner parameters are set to an empty dictionary before the refresh.
        ScoreWithAudioAlignParameters.SetParameters(new Dictionary<string, string>());

        // Passing true joins tab events with equal timing before the score is rebuilt, which only
        // the save path does.
        RefreshScoreDependentData(true);
        SetUpSongMetadataForSaving();

        SongSavePage.ShowForSong(originalSong, ExerciseData);
    }

    #region notifications

    void HandleEditorTabEventModified(EditorTabEvent EditorTabEvent, EventArgs aArgs)
    {
        DoDelayedEventExport();
    }
    void HandleBarsModified(EventArgs aArgs)
    {
        DoDelayedEventExport();
    }

    #endregion

    /// <summary>
    /// Coalesces edits into one refresh after scoreExportDelay. For example, edits at 0.00, 0.05
    /// and 0.10 s schedule only one refresh, at 0.20 s. An edit after that refresh has started
    /// schedules a new one.
    /// </summary>
    void DoDelayedEventExport()
    {
        if (scoreExportPending) return;
        scoreExportPending = true;
        this.DelayedCall(scoreExportDelay, () =>
        {
            scoreExportPending = false;
            RefreshScoreDependentData(false);
        });
    }

    void AddEventTriggers()
    {
        // Exit and save react on pointer up. The helper button reacts on pointer click.
        EventTriggerHelper.AddEventTrigger(backToGameModeButton.gameObject, EventTriggerType.PointerUp, ExitEditorButtonPressed);
        EventTriggerHelper.AddEventTrigger(saveSongButton.gameObject, EventTriggerType.PointerUp, SaveEditorSongPressed);
        EventTriggerHelper.AddEventTrigger(backingTrackHelperButton.gameObject, EventTriggerType.PointerClick, HandleOnBackingTrackHelperClick);
        // These are static events, so every edit in any tab event or bar change reaches this
        // editor until RemoveEventTriggers.
        EditorTabEvent.EditorTabEventModified += HandleEditorTabEventModified;
        TabEditorCanvas.BarsModified += HandleBarsModified;
    }

    void RemoveEventTriggers()
    {
        // Unsubscribes from the static events so a hidden or destroyed editor stops refreshing on
        // edits.
        if (EditorTabEvent.EditorTabEventModified != null)
            EditorTabEvent.EditorTabEventModified -= HandleEditorTabEventModified;
        if (TabEditorCanvas.BarsModified != null) TabEditorCanvas.BarsModified -= HandleBarsModified;
    }

    public void HandleScrollChange()
    {
        // The left gradient is only toggled when its state changes. The right one is set on every
        // scroll.
        if (tabEditorCanvas.ShouldShowLeftGradient())
        {
            if (!leftGradient.activeSelf)
                leftGradient.SetActive(true);
        }
        else
        {
            if (leftGradient.activeSelf)
                leftGradient.SetActive(false);
        }

        if (tabEditorCanvas.ShouldShowRightGradient())
        {
            rightGradient.SetActive(true);
        }
        else
        {
            rightGradient.SetActive(false);
        }


        // Scrolling also moves the timeline slider, to the playback position while playing or to
        // the cursor start otherwise.
        UpdateTimelinePosition();
    }

    public void SetUITempoInBpm(float tempoValue)
    {

    }

    public void SetTunings(List<string> tuningArray)
    {
        // Passes the tuning labels straight to the tab canvas.
        tabEditorCanvas.SetStringTuningTexts(tuningArray);
    }

    public bool FillMeasures(bool aRedrawWaveform = true)
    {
        // Refreshes first so the tail length is measured against the current score. For example, a
        // 120 s track with the score starting at 2 s and lasting 100 s leaves an 18 s tail, for
        // which bars are added.
        RefreshScoreDependentData();

        float tailLength = GetAudioTailLength();
        // A tail of zero or less means the score already reaches the track end, so nothing is
        // added.
        if (tailLength <= 0)
        {
            topBar.ShowBarsNoteAndClose("No bars to add");
            return false;
        }

        int addedMeasureCount = tabEditorCanvas.AddScoreLength(tailLength, aRedrawWaveform);
        if (addedMeasureCount == 0)
        {
            topBar.ShowBarsNoteAndClose("No bars to add");
            return false;
        }

        string msg = string.Format("Added {0} {1}", addedMeasureCount, (addedMeasureCount == 1 ? "bar" : "bars"));
        topBar.ShowBarsNoteAndClose(msg);
        return true;
    }

    public bool TrimMeasures(bool aRedrawWaveform = true)
    {
        // Trimming needs a negative tail. For example, a 100 s track with a score from 2 s lasting
        // 110 s gives -12, and 12 s worth of empty bars are trimmed.
        RefreshScoreDependentData();

        float tailLength = GetAudioTailLength();
        if (tailLength >= 0)
        {
            topBar.ShowBarsNoteAndClose("No empty bars to trim");
            return false;
        }

        int trimmedMeasureCount = tabEditorCanvas.TrimScoreLength(-tailLength, aRedrawWaveform);
        if (trimmedMeasureCount == 0)
        {
            topBar.ShowBarsNoteAndClose("No empty bars to trim");
            return false;
        }

        string msg = string.Format("Removed {0} {1}", trimmedMeasureCount, (trimmedMeasureCount == 1 ? "bar" : "bars"));
        topBar.ShowBarsNoteAndClose(msg);
        return true;
    }

    void ToggleBarsEditMode()
    {
        // While in bars edit mode, marquee selection and the helper buttons are disabled. The
        // canvas routes bar actions back through HandleEditorAction.
        topBar.IsInBarsEditMode = !topBar.IsInBarsEditMode;

        tabEditorCanvas.SetMarqueeAllowed(!topBar.IsInBarsEditMode);
        tabEditorCanvas.SetBarsEditMode(topBar.IsInBarsEditMode, HandleEditorAction);

        ShowHelpers(!topBar.IsInBarsEditMode);
    }

    public void OpenTempoPopup(GameObject item, Vector2 pos, ExtensionMethods.CanvasCoordinateExtensions.Direction communicationAction, AudioSyncLine syncLine)
    {
        // Each call creates a new popup. The reference is replaced, and IsPopupOpen treats any
        // non-null reference as open.
        tempoPopup = Instantiate(tempoPopupPrefab);
        tempoPopup.name = tempoPopupPrefab.name;
        tempoPopup.SetTempo((float)syncLine.Tempo);
        tempoPopup.SetPopupPointerDirection(communicationAction);

        SetPopupParent(tempoPopup.transform, item.transform.parent, pos);

        oneFingerRotationRecognizer = new OneFingerRotationRecognizer();
        TouchKit.addGestureRecognizer(oneFingerRotationRecognizer);
        // The rotation gesture is centered on the popup's screen position, seen through this
        // canvas's child camera.
        oneFingerRotationRecognizer.targetPosition = (Vector2)gameObject.GetComponentInChildren<Camera>().WorldToScreenPoint(tempoPopup.transform.position);
        oneFingerRotationRecognizer.gestureRecognizedEvent += HandleOnOneFingerRotate;

        // CloseTempoPopup receives the chosen value and whether to apply it, then undoes the
        // recognizer and highlight.
        tempoPopup.InjectDependencies(syncLine, CloseTempoPopup);
        syncLine.SetTempoHighlight(true);
    }


    void OverrideTemposWithSingleValue(float tempo)
    {
        // Both callers set tabEditorCanvas.TempoInBPM first. The override is followed by a
        // refresh, a realignment at the existing first-measure offset, and a waveform redraw with
        // horizontal rescaling.
        tabEditorCanvas.OverrideTempoChangesWithSingleGlobalValue();
        RefreshScoreDependentData(false);
        ReAlignWithCurrentOffset();
        RedrawWaveform(true);
    }

    public void OpenTimeSignaturePopup(GameObject item, Vector2 pos, ExtensionMethods.CanvasCoordinateExtensions.Direction communicationAction, AudioSyncLine syncLine)
    {
        timeSignaturePopup = Instantiate(timeSignaturePopupPrefab);
        timeSignaturePopup.name = timeSignaturePopupPrefab.name;
        timeSignaturePopup.SetPopupPointerDirection(communicationAction);
        // UpdateTimeSignature is called when the popup finishes, with null values when nothing was
        // chosen.
        timeSignaturePopup.InjectDependencies(syncLine, UpdateTimeSignature);

        SetPopupParent(timeSignaturePopup.transform, item.transform.parent, pos);
        syncLine.SetTimeSignatureHighlight(true);
    }

    public void CloseBarsPopup()
    {
        topBar.CloseBarsPopup();
    }

    void CloseTempoPopup(float val, bool useChange, AudioSyncLine syncLine)
    {
        var newTempo = val;
        // The gesture and highlight are removed whatever the user chose. Only then is useChange
        // checked.
        oneFingerRotationRecognizer.gestureRecognizedEvent -= HandleOnOneFingerRotate;
        TouchKit.removeGestureRecognizer(oneFingerRotationRecognizer);
        syncLine.SetTempoHighlight(false);

        if (!useChange) return;

        // Only the master sync line applies the tempo. Other sync lines return without changes.
        if (syncLine.IsMasterSyncLine)
        {
            // With existing tempo changes, the user must confirm that they are replaced by one
            // value. Otherwise the value is applied directly.
            if (HasMultipleTemposInTab() || MusicScoreAlignmentUtility.TimeGrid.HasSignificantTempoChanges())
            {
                GenericChoicePopup.Show("Tempo changes detected", "The song has tempo changes. Override them with single value?",
                    new string[] { "Yes", "Cancel" },
                    (val2) =>
                    {
                        if (val2 == 0)
                        {
                            tabEditorCanvas.TempoInBPM = newTempo;
                            OverrideTemposWithSingleValue(newTempo);
                        }
                    }, false);
            }
            else
            {
                tabEditorCanvas.TempoInBPM = newTempo;
                OverrideTemposWithSingleValue(newTempo);
            }
        }
    }

    void UpdateTimeSignature(int? newBeats, int? newBeatType, AudioSyncLine syncLine)
    {
        // The highlight is removed first. The change applies only when both numerator and
        // denominator are given, only on the master line, and only after confirmation.
        syncLine.SetTimeSignatureHighlight(false);

        if (newBeats.HasValue && newBeatType.HasValue)
        {
            var timeSig = new MusicScore.TimeSignature(newBeats.Value, newBeatType.Value);

            if (syncLine.IsMasterSyncLine)
            {
                var oldTimeSigDescription = timeSig.Numerator.ToString() + "/" + timeSig.Denominator.ToString();
                GenericChoicePopup.Show("Time signature change", "Set the time signature of all measures to " + oldTimeSigDescription + "?",
                    new string[] { "Yes", "Cancel" },
                    (val2) =>
                    {
                        if (val2 == 0)
                        {
                            syncLine.TimeSignature = timeSig;
                            // Changes every measure, not only this sync line's.
                            tabEditorCanvas.ChangeTimeSignature(timeSig, true);
                        }
                    }, false);
            }
        }
    }

    private void OpenStatusTextBox(string text, float yOffset)
    {
        // One status box is reused. Only the text and vertical offset change on later calls.
        if (statusTextBox == null)
        {
            statusTextBox = (StatusTextBox)Instantiate(statusTextBoxPrefab);
            statusTextBox.transform.SetParent(transform, false);
        }

        RectTransform rt1 = statusTextBox.GetComponent<RectTransform>();
        rt1.localScale = Vector3.one;

        rt1.SetAnchoredPositionY(yOffset);
        statusTextBox.SetText(text);
    }

    private void CloseStatusTextBox()
    {
        // Safe to call when no box exists. The field is cleared so OpenStatusTextBox creates a new
        // box next time.
        if (statusTextBox == null)
        {
            return;
        }
        UnityEngine.Object.DestroyObject(statusTextBox.gameObject);
        statusTextBox = null;
    }

    public bool IsPlaying()
    {
        return AudioTrack.PlaybackState == PlaybackState.Playing;
    }

    public bool DoesEditedSongContainBackingTrack()
    {
        // Without a loaded song, this is false even if a track is present.
        if (originalSong == null)
        {
            return false;
        }
        return IsBackingTrackPresent();
    }

    private bool IsBackingTrackPresent()
    {
        // A track with zero duration counts as absent.
        return BackingTrack != null && BackingTrack.Duration > TimeSpan.Zero;
    }

    void CreateTimeline()
    {
        // The timeline is created only once per editor.
        if (songTimeline != null)
        {
            return;
        }
        songTimeline = (SongTimeline)Instantiate(timelinePrefab);
        songTimeline.InjectDependencies(() => AudioTrack, tabEditorCanvas.SetScrollPosition);

        songTimeline.transform.SetParent(transform, true);
        songTimeline.transform.localScale = Vector3.one;
        var rect = songTimeline.GetComponent<RectTransform>();
        rect.anchoredPosition = timelinePrefab.GetComponent<RectTransform>().anchoredPosition;
        // Placed just before the top bar among its siblings, so the top bar draws over it.
        songTimeline.transform.SetSiblingIndex(topBar.transform.GetSiblingIndex() - 1);

        // Stays hidden until the delayed call in Start activates it.
        ShowTimeline(false);

        UpdatePlaybackRange();
        UpdateScoreToTimeline();
    }

    void ShowTimeline(bool aVisible)
    {
        if (songTimeline != null)
        {
            songTimeline.gameObject.SetActive(aVisible);
        }
    }

    void UpdateScoreToTimeline()
    {
        songTimeline.RenderTabMarkers(tabEditorCanvas.GetCurrentMusicScoreTab(), MusicScoreAlignmentUtility.TimeGrid, ExerciseRange);
    }

    void UpdateTimelinePosition()
    {
        if (songTimeline == null)
        {
            return;
        }
        // While playing, the slider follows audio. When stopped, it shows where playback would
        // start from the cursor.
        if (IsPlaying())
        {
            songTimeline.SetSliderPosition(AudioTrack.CurrentPlaybackPosition);
        }
        else
        {
            var position = GetCurrentEditorPlaybackStartPositionInSeconds();
            songTimeline.SetSliderPosition(position);
        }
    }

    float GetAudioTailLength()
    {
        // Converts beat zero and the score's length in beats to audio times. This needs a loaded
        // backing track, because its duration is read without a check.
        TimeSpan score1Start = tabEditorCanvas.CoordsToAudioAndExerciseTimeConverter.BeatsToAudioTime(0);
        TimeSpan score1End = tabEditorCanvas.CoordsToAudioAndExerciseTimeConverter.BeatsToAudioTime(tabEditorCanvas.GetScoreLengthInBeats());

        TimeSpan scoreLength = score1End - score1Start;

        float durF = (float)(BackingTrack.Duration - score1Start).TotalSeconds;
        // Result is (track duration − score start) − score length, in seconds. A positive value is
        // audio past the score's end, a negative value is score past the audio.
        float trimAmountF = durF - (float)scoreLength.TotalSeconds;
        return trimAmountF;
    }

    void ShowPopupError(string message)
    {
        // A popup is created and shown only when none exists. A call while one is still open shows
        // nothing new.
        if (errorPopup == null)
        {
            errorPopup = (EditorErrorPopup)Instantiate(errorPopupPrefab);
            errorPopup.transform.SetParent(errorPopupPosition);
            errorPopup.transform.localScale = Vector3.one;
            errorPopup.transform.localPosition = Vector3.zero;

            errorPopup.ShowNotification(message);
        }
    }

    //
    // ==================== AUDIO AND TIME ====================
    //

    void StartPlayback()
    {
        // Playback first rebuilds score-dependent data and reconfigures the audio source and loop
        // from it. The range, mapper and synth then match the current edits before seeking.
        RefreshScoreDependentData();
        UpdateAudioTrack();

        // Playback starts from the tab cursor, mapped to audio time.
        TimeSpan playbackPosition = GetCurrentEditorPlaybackStartPositionInSeconds();

        SetPlaybackPositionToTime(playbackPosition);
        AudioTrack.Play(false);
    }

    void StopPlayback()
    {
        AudioTrack.Pause(false);

        // Pausing audio alone would leave synth notes sounding, so all synth notes are released.
        tabSynth.AllNotesOff();
    }

    void HandlePlaybackStatusChange(PlaybackState aNewState)
    {
        // Any state other than Playing is treated as stopped for the UI.
        switch (aNewState)
        {
            case PlaybackState.Playing:
                TransitionUIToPlayingState();
                break;
            default:
                TransitionUIToStoppedState();
                break;
        }
    }

    void TransitionUIToPlayingState()
    {
        topBar.SetPlayState(true);

        tabEditorCanvas.TransitionUIToPlayingState();
        // The YouTube positioner is created lazily on first playback, and only for YouTube tracks.
        InitYtGUIPositionerIfNecessary();
        if (ytGuiPositioner != null)
        {
            ytGuiPositioner.Show(true);
        }
    }

    void TransitionUIToStoppedState()
    {
        topBar.SetPlayState(false);

        TabEditorCanvas.Instance.TransitionUIToStoppedState();
        if (ytGuiPositioner != null)
        {
            ytGuiPositioner.Show(false);
        }
    }

    void InitYtGUIPositionerIfNecessary()
    {
        // Does nothing if a positioner exists or the track is not a YouTube source.
        if (ytGuiPositioner != null || !(BackingTrack is YouTubeMediaPlaybackSource))
        {
            return;
        }

        var ytTrack = (YouTubeMediaPlaybackSource)BackingTrack;
        ytGuiPositioner = ytTrack.PlaybackSource.GetGUIPositioner();
        if (ytGuiPositioner != null)
        {
            // Places the video GUI with a fixed size of 400 by 225 and an offset of -80
            // vertically.
            ytGuiPositioner.Position(new Vector2(400, 225), new Vector2(0, -80));
        }
    }

    void SetPlaybackPositionToTime(TimeSpan time)
    {
        AudioTrack.SeekPlaybackPosition(time, true, true);
    }

    TimeSpan GetCurrentEditorPlaybackStartPositionInSeconds()
    {
        // Maps the cursor's scroll position back to audio time. A negative result is clamped to
        // zero, so playback never starts before the audio.
        float timeInSong = tabEditorCanvas.GetScrollingPositionForCursorPlaybackStart();
        TimeSpan position = timeToPositionMapper.GetPlaybackTimeForPosition(timeInSong);
        return position.ClampToPositive();
    }

    private MusicScore.MusicScoreTab InitializeMusicScoreTab()
    {
        if (ExerciseData != null)
        {
            MusicScore.Score song = ExerciseData.MusicXmlScore;
            // The edited tab comes from the part selected by ExerciseTrackId.
            MusicScore.Part editedTab = song.Parts[ExerciseData.ExerciseTrackId];
            return MusicScore.MusicScoreTab.ConvertFromPart(editedTab);
        }

        var instrument = ProfileManager.CurrentInstrument;
        // Without exercise data, a default empty score for the current profile instrument is used.
        return MusicScore.MusicScoreTab.ConvertFromPart(MusicScore.Utilities.CreateDefaultEmptyScore(4, 96, instrument).Parts[0]);
    }

    private void SetSaveSongButtonText()
    {
        // Only the song's owner overwrites it. Everyone else saves a copy, and the label says so.
        if (originalSong != null && originalSong.CurrentUserIsOwner)
        {
            saveSongButton.GetComponentInChildren<UnityEngine.UI.Text>().text = "Save";
        }
        else
        {
            saveSongButton.GetComponentInChildren<UnityEngine.UI.Text>().text = "Save a copy";
        }
    }

    private void InitializeTimeToPositionMapper(MusicScoreTimeGrid aGrid, List<float> aYMeasurePositions)
    {
        // With no grid, the mapper keeps its previous arrays.
        if (aGrid == null)
        {
            return;
        }

        List<TimeSpan> AudioTimes = new List<TimeSpan>();
        // One audio time per measure, taken at that measure's first beat. It is paired by index
        // with the measure positions.
        for (int i = 0; i < aYMeasurePositions.Count; i++)
        {
            TimeSpan audioTime = aGrid.GetAudioTimeForMusicScoreTime(i, 0);
            AudioTimes.Add(audioTime);
        }

        timeToPositionMapper.playbackTimes = AudioTimes.ToArray();
        timeToPositionMapper.positions = aYMeasurePositions.ToArray();
        // Speeds are allocated to match the positions and recomputed from the new pairs.
        timeToPositionMapper.speeds = new double[timeToPositionMapper.positions.Length];
        timeToPositionMapper.RecalculateSpeeds();
    }

    void AlignWithConstantOffset(float offsetInSeconds)
    {
        // Rebuilds the score from the tab first, so the offset applies to the current edits. A
        // refresh afterwards propagates the shifted alignment.
        SyncScoreFromTabCanvas();
        MusicScoreAlignmentUtility.AdjustAudioScoreOffset(ExerciseData, offsetInSeconds, MusicScoreAlignmentUtility.TimeGrid);
        RefreshScoreDependentData();
    }

    void SyncScoreFromTabCanvas(bool join = false)
    {
        // The tab canvas is the source of truth. Exercise data is always rebuilt from it, never
        // the reverse.
        MusicScore.MusicScoreTab tmpTab = tabEditorCanvas.GetCurrentMusicScoreTab();

        if (join)
        {
            // Only the save path joins events with equal timing.
            tmpTab.JoinTabEventsWithEqualTiming();
        }

        var song = tmpTab.ConvertToScore();

        // The previous alignment is carried into the new exercise data, because the time grid
        // below is created from it.
        AlignmentMetaData ScoreAlignData = ExerciseData.AlignmentMetaDataInfo;
        ExerciseData = new XmlExerciseData(song, 0, StrummingDisplayMode.Off, ScoreAlignData);
        // MusicScoreAlignmentUtility.TimeGrid is static and shared. Every caller below reads the grid set
        // here.
        MusicScoreAlignmentUtility.TimeGrid = ExerciseData.CreateTimeGrid();
        // Alignment metadata is then regenerated from the new song and grid and replaces the
        // carried-over data.
        AlignmentMetaData alignmentDataInfo = MusicScoreAlignmentUtility.GenerateAlignmentMetaData(song, MusicScoreAlignmentUtility.TimeGrid);

        ExerciseData.SetAlignmentMetaData(alignmentDataInfo);
    }

    void RefreshScoreDependentData(bool joinEqTimeEvents = false)
    {
        // The cached data for the song is dropped before rebuilding.
        SongDataCache.Remove(originalSong);
        // Must come first: the mapper, range, timeline and synth below all read the grid this call
        // sets.
        SyncScoreFromTabCanvas(joinEqTimeEvents);

        InitializeTimeToPositionMapper(MusicScoreAlignmentUtility.TimeGrid, TabEditorCanvas.Instance.GetMeasureXPositions());
        UpdatePlaybackRange();
        UpdateScoreToTimeline();

        // The synth gets the current tab and a function that maps beat times to audio time through
        // the shared alignment.
        tabSynth.LoadScore(tabEditorCanvas.GetCurrentMusicScoreTab(), MusicScoreAlignmentUtility.GetAudioTimeFromRolledOutBeatTimes);
    }

    #region exporting

    void SetUpSongMetadataForSaving()
    {
        // The saved score has one part at index 0, because SyncScoreFromTabCanvas builds exercise
        // data with track 0.
        originalSong.ExerciseTrackId = 0;
        originalSong.EFType = Song.EditableFormatType.MXL;

        // As far as I understand, theoretically the IsTranscribed field could be true if
        // this is an unpublished original song that has been transcribed before. In this
        // case, we want to keep this flag as true. In other case the songnote says
        // this is a song created by the current user and not previously transcribed, so let's go with 'true'
        var beTranscribeFromStart = originalSong.SongMeta.IsTranscribed || (originalSong.SongId == null && transcribedEventCount > 0);

        var score = ExerciseData.MusicXmlScore;
        // SongMeta is replaced by a new object holding only tuning, capo and the transcribed flag.
        // Tuning and capo come from the score's first string tuning, with notes narrowed to sbyte.
        originalSong.SongMeta = new SongSongMeta
        {
            Tuning = score.GetStringTuning(0).OpenStringMidiNotes.Select(x => (sbyte)x).ToArray(),
            Capo = score.GetStringTuning(0).Capo,
            IsTranscribed = beTranscribeFromStart,
        };

        originalSong.SongAudioLink = currentAudioLink;
        // A link without a URL is marked unsupported, and UpdateAudioAnalysisData skips analysis
        // for such links.
        if (originalSong.SongAudioLink != null && originalSong.SongAudioLink.AudioURL == null)
        {
            originalSong.SongAudioLink.AudioUrlType = SongAudioLink.AudioLinkType.Unsupported;
        }

        // Only ever set to true here. It is not cleared when no track is loaded.
        if (BackingTrack != null)
        {
            originalSong.ContainsAudio = true;
        }

        if (ProfileManager.CurrentInstrument == Instrument.Piano)
        {
            // using the default algorithm for this is not all too neat since we don't
            // wan't to hard code the algorithm to server configuration, but it is the
            // only option since this specific editor implementation wasn't coded by
            // game designer (only the original song level is determined by designer)
            // The level is the floor of the computed difficulty, e.g. 3.8 → 3.
            originalSong.Level = Mathf.FloorToInt(ExerciseDifficulty.GetExerciseDifficulty(ExerciseData.MusicXmlScore, Instrument.Piano,
                ExerciseData.ExerciseTrackId, ExerciseData.AlignmentMetaDataInfo));
        }
    }


    #endregion

    void RegenerateAlignment()
    {
        // Without analysis data, the existing alignment is left untouched.
        if (AudioAnalysisData == null)
        {
            return;
        }

        // Get standard alignment meta-data.
        var scoreMetaData = new ScoreWithAudioAligner.ScoreMetaData(ExerciseData.ChromaSource, (int)SortOrderOfAlignedSegments.ascendingAudioTime);

        // The audio side comes from the analysis: onsets, chroma frames with their sample rate and
        // hop, and the analysis length. It reuses the score side's tempo data.
        var audioMetaData = new ScoreWithAudioAligner.AudioMetaData(
            AudioAnalysisData.Onsets,
            (int)AudioAnalysisData.ChromaData.Parameters.sampleRate,
            AudioAnalysisData.AnalysisLength,
            AudioAnalysisData.ChromaData.ChromaFrames,
            AudioAnalysisData.ChromaData.Parameters.frameHop,
            scoreMetaData.tempoData,
            null);

        int numOfSegments_out;
        int numOfGoodSegments_out;
        // Segments are sorted by ascending audio time. The single-segment flag decides whether the
        // whole score is aligned as one piece.
        var alignmentMetaData = ScoreWithAudioAligner.Align(scoreMetaData, audioMetaData, SortOrderOfAlignedSegments.ascendingAudioTime, alignEntireScoreAsSingleSegment, out numOfSegments_out, out numOfGoodSegments_out, 0, 0, null);

        ExerciseData.SetAlignmentMetaData(alignmentMetaData);
    }

    void UpdatePlaybackRange()
    {
        // The range always starts at zero and ends at the tab's length in audio time.
        ExerciseRange = TimeRange.FromStartAndEnd(TimeSpan.Zero,
            tabEditorCanvas.GetTabLengthInAudioTime());
    }

    void ToggleSynthPlayback(bool aToggle, GameObject aButtonGO)
    {
        // The top bar button and the synth flag change together.
        topBar.SetSynthPlaybackActive(aToggle, aButtonGO);
        tabSynth.PlayNotes = aToggle;
    }

    void ToggleClickPlayback(bool aToggle, GameObject aButtonGO)
    {
        topBar.SetClickPlaybackActive(aToggle, aButtonGO);
        tabSynth.PlayMetronome = aToggle;
    }

    void UpdateAudioTrack()
    {
        AudioTrack.SetAudioSource(loadedBackingTrack);
        // Playback loops over the whole exercise range. It is recomputed on every StartPlayback
        // after the range is refreshed.
        AudioTrack.Loop = true;
        AudioTrack.LoopStartTime = ExerciseRange.Start;
        AudioTrack.LoopEndTime = ExerciseRange.End;
    }

    public void ReAlignWithCurrentOffset()
    {
        float offsetInSec = 0.0f;
        var scoreAlign = ExerciseData.AlignmentMetaDataInfo;
        if (scoreAlign != null)
        {
            // The current offset is the first measure's audio start. For example, 1.5 s there
            // gives a realignment at 1.5 s. Without alignment data the offset is zero.
            if (scoreAlign.measureStartTimesInAudioSec != null && scoreAlign.measureStartTimesInAudioSec.Length > 0)
            {
                offsetInSec = scoreAlign.measureStartTimesInAudioSec[0];
            }

            // Make sure we erase the align data and force fresh align, otherwise
            // due to feature data caching it may not work, even though we
            // **should** ignore the existing alignment!
            ExerciseData.SetAlignmentMetaData(null);
        }
        AlignWithConstantOffset(offsetInSec);
    }

    void SetPopupParent(Transform popup, Transform parent, Vector2 pos)
    {
        // The popup is reparented to this canvas and moved to the anchor parent's world position.
        // Then pos is added to its anchored position. Scale is reset because reparenting keeps the
        // world transform.
        popup.SetParent(transform);
        popup.position = parent.position;
        popup.transform.GetComponent<RectTransform>().anchoredPosition = pos + (popup.transform as RectTransform).anchoredPosition;
        popup.localScale = Vector3.one;
    }

    //
    // ==================== SONG CREATION ====================
    //

    // call this when you want to set audio sync to specific amount due to manual move
    void MoveAudioInTime(TimeSpan time)
    {
        // Does nothing unless a song is loaded and a backing track with positive duration is
        // present.
        if (!DoesEditedSongContainBackingTrack())
        {
            return;
        }
        // Moving audio by +0.5 s becomes a score offset of -0.5 s.
        float timeAmountF = (float)-time.TotalSeconds;

        if (IsPlaying())
        {
            StopPlayback();
        }
        AlignWithConstantOffset(timeAmountF);

        RedrawWaveform(MusicScoreAlignmentUtility.TimeGrid.HasSignificantTempoChanges());
    }

    void MoveSingleSyncPointInTime(int pointIndex, TimeSpan pointTime)
    {
        // Rebuilds from the tab, then sets the chosen measure's audio time. A refresh and redraw
        // propagate the change.
        SyncScoreFromTabCanvas();
        MusicScoreAlignmentUtility.SetMeasureAudioTimingTo(ExerciseData, pointIndex, pointTime, MusicScoreAlignmentUtility.TimeGrid);

        RefreshScoreDependentData();
        RedrawWaveform(MusicScoreAlignmentUtility.TimeGrid.HasSignificantTempoChanges());
    }

    void MoveSyncPointAndFollowingOnesInTime(int pointIndex, TimeSpan pointTime)
    {
        SyncScoreFromTabCanvas();
        MusicScoreAlignmentUtility.SetMeasureAudioTimingAndAllConsecutiveIndexes(ExerciseData, pointIndex, pointTime, MusicScoreAlignmentUtility.TimeGrid);


        RefreshScoreDependentData();
        RedrawWaveform(MusicScoreAlignmentUtility.TimeGrid.HasSignificantTempoChanges());
    }

    void MoveSyncPointAndMatchFollowingTempos(int pointIndex, double newTempo)
    {
        SyncScoreFromTabCanvas();
        int hintMusicScoreTimeGridLineToMove = pointIndex;
        if (pointIndex > 0)
        { 
            hintMusicScoreTimeGridLineToMove--;
        }        
        double newTempoInBeatsPerSecond = newTempo / 60;
        MusicScoreAlignmentUtility.SetMeasureBeatsPerSecond(ExerciseData, hintMusicScoreTimeGridLineToMove, newTempoInBeatsPerSecond, MusicScoreAlignmentUtility.TimeGrid);

        RefreshScoreDependentData();
        RedrawWaveform(MusicScoreAlignmentUtility.TimeGrid.HasSignificantTempoChanges());
    }

    IEnumerator LoadBackingTrackFromUrl(string audioUrl, bool transcribeAsRestAfter, Action callback = null)
    {
        // A waiting screen covers the load. The old source and YouTube positioner are released
        // first, so old audio does not play while loading.
        GenericWaitingScreen.StartWaiting(gameObject, "Loading background track...", false, null);

        // Unset audio to avoid old audio from remaining
        AudioTrack.SetAudioSource(null);
        Disposable.SafeDispose(ref ytGuiPositioner);

        // This makes sure the rescaling of the music score tab song fits to the current length
        ExerciseData.SetAlignmentMetaData(null);

        SongAudioLink audioLink = SongAudioLink.FromUrl(audioUrl);
        var audioLoader = BackingTrackLoader.Load(audioLink, null, null, GenericWaitingScreen.FloatProgressListener)
            .ToYieldInstruction(false);

        yield return audioLoader;
        var newBackingTrack = audioLoader.Result;
        GenericWaitingScreen.StopWaiting(gameObject);

        // Runs before the result is checked, so even a failed load leaves the score aligned at
        // offset zero.
        this.AlignWithConstantOffset(0);

        if (newBackingTrack == null)
        {
            GenericErrorPopup.Show("Error loading background track.\nPlease check the submitted URL.");
            yield break;
        }
        // Tracks longer than GuiConstants.SongMaxLength are rejected, and the previous track stays
        // loaded.
        if (newBackingTrack.Target.Duration > GuiConstants.SongMaxLength)
        {
            GenericErrorPopup.Show(string.Format("Too long backing track. Maximum length {0} minutes.",
                GuiConstants.SongMaxLength.TotalMinutes));
            yield break;
        }

        // link the audio URL to the written score
        currentAudioLink = audioLink;
        // Analysis reruns only when the loaded target actually changes.
        bool hadNewRealBackingTrack = loadedBackingTrack == null || newBackingTrack == null ||
            loadedBackingTrack.Target != newBackingTrack.Target;

        ReferenceCounted.Assign(ref loadedBackingTrack, newBackingTrack);

        if (callback != null)
        {
            // The callback runs before the analysis update, so realignment uses whatever analysis
            // data is current.
            callback();
        }

        if (hadNewRealBackingTrack)
        {
            // The analysis enumerator is stepped inline so that it finishes before the top bar,
            // helper button and optional transcription are updated.
            var analysisUpdate = UpdateAudioAnalysisData();
            while (analysisUpdate.MoveNext())
            {
                yield return analysisUpdate.Current;
            }

            topBar.SetBackingTrackActive(IsBackingTrackPresent());
            backingTrackHelperButton.gameObject.SetActive(!IsBackingTrackPresent());

            if (transcribeAsRestAfter)
            {
                HandleBackingTrackTranscription(true);
            }
        }
    }

    IEnumerator UpdateAudioAnalysisData(Func<bool> aCancelCondition = null)
    {
        // The condition is a wait-while: the coroutine yields each frame until it turns false. No
        // condition means no wait.
        while (aCancelCondition != null && aCancelCondition())
        {
            yield return null;
        }

        CloseStatusTextBox();

        // Without a link, or with an unsupported one, no analysis is requested and the existing
        // data stays.
        if (currentAudioLink == null || currentAudioLink.AudioUrlType == SongAudioLink.AudioLinkType.Unsupported)
        {
            yield break;
        }

        // The coroutine ends right after subscribing. The response is handled later in the
        // callbacks, whose subscription lives as long as this component.
        BackingTrackAnalysisData.AnalyzeAsync(currentAudioLink).Subscribe(response =>
        {
            // Any response replaces the analysis data and triggers a waveform redraw with
            // horizontal rescaling.
            AudioAnalysisData = response.AnalysisData;

            RedrawWaveform(true);

            if (response.Status == BackingTrackAnalysisData.AnalysisStatus.Found)
            {
                // It's a previously extracted backing track
                if (response.MetaData != null)
                    currentAudioLink.ExtractedAudioDataId = response.MetaData.Id;
            }
            else if (response.Status == BackingTrackAnalysisData.AnalysisStatus.Queued)
            {
                // Mobile client has already requested the analysis - WaveformAnalyzerResult works correctly
                // Will receive message that sample is processed, or it might be already there (if the procesing is already done)
                OpenStatusTextBox("Processing audio...", -90.0f);
            }
        },
        e =>
        {
            Debug.LogWarning("Error loading audio analysis data: " + e);
            GenericErrorPopup.Show("Failed to analyze audio. Some of the SongCreator features are not available.");
        }).AddTo(this);
    }

    // copypasted from MeasureHelper
    public bool RedrawWaveform(bool rescaleX)
    {
        // A missing track gives zero duration and missing analysis gives a null waveform. The tab
        // canvas draws whatever it receives and returns its own result.
        Privaren.Analysis.RoughWaveform waveform = null;
        var duration = TimeSpan.Zero;
        if (BackingTrack != null)
        {
            duration = BackingTrack.Duration;
        }
        if (AudioAnalysisData != null)
        {
            waveform = AudioAnalysisData.RoughWaveform;
        }

        return tabEditorCanvas.ReDrawWaveform(waveform, duration, rescaleX);
    }

    void CreateScoreFromChordEstimations()
    {
        // Every exit path stops the waiting screen started by CreateChordsCoroutine.
        if (AudioAnalysisData == null)
        {
            GenericWaitingScreen.StopWaiting();
            Debug.LogError("no analysis data");
            return;
        }
        if (AudioAnalysisData.Chords == null || AudioAnalysisData.Chords.Count == 0)
        {
            GenericWaitingScreen.StopWaiting();
            GenericErrorPopup.Show(string.Format("No {0} detected in backing track", GuiConstants.ChordTranscriptionString));
            return;
        }

        // NOTE: this also rewrites the whole thing, adds a nice chunk of sec to the process, better options?
        HandleAlignAutomatically(true, false);

        CreateChordsFromEstimations();
        GenericWaitingScreen.StopWaiting();
    }

    private void CreateChordsFromEstimations()
    {
        // Resets the counter and clears existing score events, so the score holds only estimated
        // chords.
        transcribedEventCount = 0;
        tabEditorCanvas.RemoveScoreEvents(false);
        foreach (var chord in AudioAnalysisData.Chords)
        {
            // Only the last chord passes false as the final argument to
            // CreateChordOrNoteFromEstimation.
            bool isLast = chord == AudioAnalysisData.Chords.Last();

            // Can't use the Root in CMJChordEstimator.ChordEstimate as it can be "NA"
            // and we wanna enable fb drawing (=|)
            var root = chord.Harmony.GetSingleRoot();
            var kind = chord.Harmony.GetSingleKindValue();
            // Each chord's root becomes a pitch in octave 4 with the root's alteration.
            var pitch = new Pitch(root.RootStep.Value, 4, root.RootAlter.Value);
            tabEditorCanvas.CreateChordOrNoteFromEstimation(chord.Position.Start, chord.Position.End, pitch, kind, !isLast);

            transcribedEventCount++;
        }
        // Called once after all chords, so the canvas can finish the batch.
        tabEditorCanvas.FinalizeTranscriptionCreation();
    }

    IEnumerator CreateChordsCoroutine()
    {
        GenericWaitingScreen.StartWaiting(null, "Processing...", false, null);
        // A half-second pause, then a wait each frame until the canvas stops rendering and
        // analysis data has arrived.
        yield return new WaitForSeconds(0.5f);

        while (tabEditorCanvas.IsRendering || AudioAnalysisData == null)
        {
            yield return null;
        }

        CreateScoreFromChordEstimations();
    }

    bool AreAutomaticControlsActive()
    {
        // Automatic controls need chroma and onset data, which RegenerateAlignment reads.
        return AudioAnalysisData != null && AudioAnalysisData.ChromaData != null && AudioAnalysisData.Onsets != null;
    }

    bool IsPopupOpen()
    {
        // Any of the top bar's popups, a tempo popup, a time signature popup or an error popup
        // blocks play and pause toggling.
        return topBar.IsPopupOpen || tempoPopup != null || timeSignaturePopup != null || errorPopup != null;
    }

    private void ShowHelpers(bool doShow)
    {
        helperRootObject.gameObject.SetActive(doShow);
    }

    void OnIncomingNotification(DataNotification<SongProcessingData> notif)
    {
        // Unwraps the notification payload for OnExtractedAudioDataReadyNotification.
        OnExtractedAudioDataReadyNotification(notif.Data);
    }
}
