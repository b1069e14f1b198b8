/*
 * Renders a scrolling one- or two-staff sheet-music view for the loaded exercise, maps playback
 * time to horizontal pixel positions, and recolours notes as the evaluator reports results.
 * ShowScore builds everything for a part: it resets pooled graphics, sets up staves from the first
 * measure's clefs, fills three PlaybackTimeTo3DPositionMapper components (note positions, cursor,
 * camera), prepares the bouncing-ball paths and computes bar-line positions. Each Update then
 * reads the audio playback time, scrolls the camera, backgrounds and cursors, draws the measures
 * that enter a window around the view and releases those that leave it through the shared
 * NotationGraphicsCache. Evaluator, MIDI and notation-change callbacks feed colours, duration
 * fills and timing texts into graphics already drawn. loadedMeasureRange must be set before
 * ShowScore, and the mappers must be filled before anything reads positions from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;

using MusicXMLUtils.Structure;

using MusicScore;

using UnityEngine;
using UnityEngine.UI;
using UniRx;

using BeamAndStemHelpers = MusicScore.BeamAndStemHelpers;
using Note = MusicScore.Note;
using Tie = MusicScore.Tie;
using Fingering = MusicScore.Fingering;


public class SheetMusicStaffRenderer : MonoBehaviour
{
	#region Fields

    /// <summary>
    /// Speed passed to FadeToColor whenever an evaluated event's note graphics fade to their result
    /// colour, both in the plain fade and in the gradual-fill path of SetEventColor.
    /// </summary>
    private const float EvaluationColorFadeSpeed = 6f;
    private const string PianoSoloSongCategory = "Solo";
    /// <summary>
    /// Note-head width expressed in vertical pitch steps; StepsToPixels or the greatest step size
    /// turns it into pixels. With 10 px per step a normal head is 25 px, and a head of a whole note
    /// or longer (the 3.5 constant below) is 35 px.
    /// </summary>
    private const float NormalNoteHeadWidthPerPitchStep = 2.5f;
    private const float WholeNoteHeadWidthPerPitchStep = 3.5f;
    /// <summary>
    /// Extra horizontal room for an unbeamed upward flag, as a fraction of a note-head width: with
    /// a 25 px head a flag adds 17.5 px, both in the standard-notation spacing and when bar lines
    /// are placed.
    /// </summary>
    private const float FlagWidthPerNoteWidth = 0.7f;
    private const float QuarterNoteBeats = 1f;
    /// <summary>
    /// Height of the short vertical hook drawn where an octave-shift range stops; RenderOctaveShift
    /// also uses it to work out how much room an upward label needs.
    /// </summary>
    private const float OctaveShiftBracketEndLineHeightInSteps = 2f;

	/// <summary>
	/// Scene staff that becomes staves[0]; CreateStaves clones it for further staves, and
	/// CreateLedgerLine reads its centre line thickness.
	/// </summary>
	public Staff staffPrototype;
    public SheetMusicGraphicAssets sheetMusicGraphicAssets;
	public Transform sheetMusicCameraTransform;
	/// <summary>
	/// Shared colour for bar lines and ledger lines.
	/// </summary>
	public static readonly Color staffLineColor = new Color32( 62, 62, 62, 255 );
    public PianoTimingFeedbackRunner pianoTimingFeedbackRunner;
    public PitchCurve pitchCurve;
    public RectTransform targetFunnelRect; 
    
    /// <summary>
    /// Toggled by ToggleFunnels; DrawNoteBlock adds target funnels to note blocks only while it is
    /// set, and only for voice.
    /// </summary>
    private bool enableFunnels; 
    
	/// <summary>
	/// Holds the evaluator subscriptions made in ListenToSong; cleared on each new ListenToSong
	/// call and in OnDestroy so handlers from an earlier song are dropped.
	/// </summary>
	private CompositeDisposable subscriptions = new CompositeDisposable();

    private List<Staff> staves = new List<Staff>();
    /// <summary>
    /// Cached result of ShouldUseNoteFilling, refreshed at the end of HandleExerciseDataLoaded;
    /// while false, SetEventColor only fades colours and HandleExerciseDataLoaded does not attach
    /// HandleMidiEvent.
    /// </summary>
    private bool durationVisualisationEnabled;

    /// <summary>
    /// Pool shared by every draw call; measures that scroll out are released back into it rather
    /// than destroyed, and DestroyNotationObjects destroys all of its used objects before a new
    /// score is shown.
    /// </summary>
    private NotationGraphicsCache                graphicsPool = new NotationGraphicsCache();
    /// <summary>
    /// Half-open range of rolled-out measure indices for the loaded parts, set by
    /// UpdatePlayableMeasureRange; index 0 of measureLineXPositions corresponds to
    /// loadedMeasureRange.Start.
    /// </summary>
    private IntRange                        loadedMeasureRange = new IntRange( 0, 2 );
    /// <summary>
    /// Bar-line x positions in pixels, one per measure of loadedMeasureRange; the binary search in
    /// GetMeasureIndexFromPixelPosition needs them in ascending order.
    /// </summary>
    private List<float>                     measureLineXPositions = new List<float>();
    private bool                            usingStandardNotation;
    /// <summary>
    /// Three mappers from playback time to pixels: timeTopositionMapper places every note group,
    /// timeToCursorPositionMapper moves the cursor, and timeToCameraPositionMapper scrolls the
    /// view. In standard-notation spacing the cursor follows ball-hit points and the camera follows
    /// measure starts; the duration grid fills all three from the exercise song.
    /// </summary>
    private PlaybackTimeTo3DPositionMapper  timeTopositionMapper;
    private PlaybackTimeTo3DPositionMapper  timeToCursorPositionMapper;
    private PlaybackTimeTo3DPositionMapper  timeToCameraPositionMapper;
    private MusicScore.Part                 shownMusicXmlPart;
    private ExerciseSong                    exerciseSong;
    /// <summary>
    /// One ball path per staff, indexed like staves; filled in ShowScore and replaced with fresh
    /// empty interpolators by DestroyNotationObjects.
    /// </summary>
    private PositionInterpolator[]      ballPositionInterpolators;
    /// <summary>
    /// Single live renderer, assigned in ShowSheetMusic when the prefab is instantiated.
    /// </summary>
    private static SheetMusicStaffRenderer  instance;
    private ColorUpdater                    timeSignatureColorUpdater;
    /// <summary>
    /// Last measure index for which clef, key and time signature were applied; null makes the next
    /// ShowStaffBeginningProperties call apply them.
    /// </summary>
    private int?                            shownCurrentMeasureIndex;
    /// <summary>
    /// Rolled-out measure ranges drawn in the previous and current frame; comparing them lets
    /// Update clear and draw only the measures that changed. DestroyNotationObjects resets both to
    /// default.
    /// </summary>
    private IntRange                        previouslyRenderedMeasureRange;
    private IntRange                        currentlyRenderedMeasureRange;
    /// <summary>
    /// Delegates cached once in Awake so the per-frame range update in ShowMeasuresOnRange does not
    /// create a new delegate from a method group on every call.
    /// </summary>
    private Action<int>                     clearMeasureAction;
    private Action<int>                     drawMeasureAction;
    /// <summary>
    /// Number of staves in use for the shown part, taken from the clef count in PrepareStaves;
    /// staves past this index are kept inactive.
    /// </summary>
    private int                             activeStaffCount;
    /// <summary>How many staves the current part shows: one a clef.</summary>
    public int ActiveStaffCount { get { return activeStaffCount; } }
    /// <summary>
    /// Song level kept so the notation setter can reapply level-specific settings when the notation
    /// style changes.
    /// </summary>
    private int                             lastSetSongLevel;
    /// <summary>
    /// MIDI note numbers currently held down, maintained by HandleMidiEvent and checked when a
    /// successful event decides whether its pitches match.
    /// </summary>
    private List<byte>                      midiNotes;
    /// <summary>
    /// Event count refreshed when the evaluator resets all events; SetEventColor compares against
    /// it to flag the last event for note filling.
    /// </summary>
    private int                             eventCount;
    /// <summary>
    /// Cursor x in pixels for the current frame, set at the start of Update and read by
    /// GetBallOffsetX.
    /// </summary>
    private float                           cursorPositionInPixels;
    /// <summary>
    /// Scratch maximum for DrawRehearsalMark; static because the static MaxNotationGraphicY
    /// callback writes it.
    /// </summary>
    private static float                    _measureMaxY = 0;
    /// <summary>
    /// Ball x on the first staff in the previous frame and its change since then; ballSpeedX is
    /// thus pixels per frame and is passed to note fillers.
    /// </summary>
    private float                           previousBallPositionX = 0;
    private float                           ballSpeedX = 0;
    

    /// <summary>
    /// Shared scratch lists. tempNoteList is refilled by measure.GetElements during spacing and
    /// rendering and is also returned empty by GetNotesForEventIndex, so a returned reference must
    /// not be kept across those calls. tempEventIdList holds ids of successful events that matched
    /// a held MIDI note until that note is released.
    /// </summary>
    private static List<Note> tempNoteList = new List<Note>(32);
    private static List<int> tempEventIdList = new List<int>(10);

	#endregion

	#region Properties
	
    /// <summary>
    /// Display flags that UsingStandardNotation sets together; the drawing methods read them to
    /// decide which graphics to create.
    /// </summary>
    public bool DrawStems { get; private set; }

    public bool VisualizeNoteLengths { get; private set; }

    public bool DrawNoteHeads { get; private set; }

    public bool ShowNoteNames { get; private set; }

    public bool ShowTimeSignature { get; set; }

    private bool ShowFingerColorsOnNoteHeads { get; set; }

    /// <summary>
    /// Set from outside; ShouldUseNoteFilling needs it together with the user setting and the
    /// feature toggle.
    /// </summary>
    public static bool IsNoteDurationVisualisationEnabledOnTask { private get; set; }

    /// <summary>
    /// Setting this switches between standard notation (note heads and stems, time signature shown)
    /// and the block view (duration blocks and note names), reapplies level settings, and redraws
    /// the loaded score if one was already shown.
    /// </summary>
    private bool UsingStandardNotation
	{
		get
		{
			return usingStandardNotation;
		}
		set
		{
			usingStandardNotation = value;
		    
            if ( usingStandardNotation )
            {
                DrawStems = true;
                VisualizeNoteLengths = false;
                DrawNoteHeads = true;
                ShowNoteNames = false;
                ShowTimeSignature = true;
            }
            else
            {
                DrawStems = false;
                VisualizeNoteLengths = true;
                DrawNoteHeads = false;
                ShowNoteNames = true;
            }
		    // Level settings must follow the branch above, because in block view they decide
		    // ShowTimeSignature by song level and they also reset the key-signature accidental
		    // alpha.
		    ApplySongLevelSpecificSettings( lastSetSongLevel );
		    // Redraws only when a part has already been shown; before the first ShowScore there is
		    // nothing to rebuild.
		    if ( shownMusicXmlPart != null )
		    {
		        var music = MainGameplayController.Instance.LoadedExerciseData;
		        if ( music != null )
		        {
		            ShowScore( music );
		        }
		    }
		}
	}
	
    public static SheetMusicStaffRenderer Instance
	{
		get
		{ 
			return instance; 
		}
	}
	#endregion

	#region Methods
	
	/// <summary>
	/// Lazily creates the one renderer from the prefab on first show; hiding only disables its
	/// canvas, so the instance and its drawn state survive until DestroySheetMusicStaff.
	/// </summary>
	public static void ShowSheetMusic( bool visible )
	{
		if( visible )
        {
            if( instance == null )
            {
                // only create one	Instance
				GameObject go = UnityEngine.Object.Instantiate<GameObject> (SingletonBehaviour<PrefabLinks>.Instance.sheetMusicPrefab);
                instance = go.GetComponent<SheetMusicStaffRenderer>();
            }
            instance.SetVisible( true );
		}
        else if( instance != null )
		{
			instance.SetVisible( false );
        }
    }

    public static void DestroySheetMusicStaff()
   	{
   		if( instance != null )
   		{
			// Destroys the whole object; instance keeps the reference, but Unity's overloaded null
			// comparison reports a destroyed object as null, so a later ShowSheetMusic(true)
			// instantiates a new one.
			UnityEngine.Object.Destroy( instance.gameObject );
   		}
   	}
   
    public void SetVisible(bool visible)
    {
		// Visibility is toggled on the Canvas only, so the game object and its Update keep running
		// while hidden.
		Canvas canvasComponent = gameObject.GetComponent<Canvas>();
		canvasComponent.enabled = visible;

		if( visible )
		{
            // On showing, staves are re-laid out, the ball is hidden for guitar-like instruments,
            // and the loaded score, if any, is rebuilt from scratch.
            PlaceStaves();
			bool isBallVisible = !NotationManager.GuitarLikeInstrument;
            foreach( Staff staff in staves )
            {
                staff.SetBallVisible( isBallVisible );
            }

            var music = MainGameplayController.Instance.LoadedExerciseData;
            if ( music != null )
            {
                ShowScore( music );
            }
        }
    }

    /// <summary>
    /// Ball and cursor line are switched together on every staff, including inactive ones;
    /// AnnotationProcessor.BallVisible drives this through the subscription made in Awake.
    /// </summary>
    public void SetBallVisible(bool visible)
    {
        foreach( Staff staff in staves )
        {
            staff.SetBallVisible(visible);
            staff.SetCursorLineVisible(visible);
        }
    }

    /// <summary>
    /// Creates two staves up front so a grand staff can be shown; PrepareStaves later hides the
    /// second when a part has one clef.
    /// </summary>
    private void Awake()
    {
        clearMeasureAction = ClearDrawnMeasure;
        drawMeasureAction = DrawMeasure;
        
        var staffCount = 2; // For now use grand staff view by default during rendering.
        
        CreateStaves( staffCount );

        // Moves the timing-feedback object last among its siblings so it is drawn over the staves.
        pianoTimingFeedbackRunner.transform.SetAsLastSibling();
        // Must run after CreateStaves, since it collects the time-signature texts of every staff.
        SetupTimeSignatureShower();
        
        // The three mappers are separate components on this object; ShowScore fills them later.
        timeTopositionMapper = gameObject.AddComponent<PlaybackTimeTo3DPositionMapper>();
        timeToCursorPositionMapper = gameObject.AddComponent<PlaybackTimeTo3DPositionMapper>();
        timeToCameraPositionMapper = gameObject.AddComponent<PlaybackTimeTo3DPositionMapper>();

        // exerciseSong is read once here; GetEventEndTime, GetEventStartPosition and the
        // ball-point methods index events in it.
        exerciseSong = LanleTor.Instance.GetExerciseSong();

        // Voice uses staff 0 for the pitch-curve particles, both here and in Update.
        if (ProfileManager.CurrentInstrument == Instrument.Voice)
        {
            pitchCurve.InitParticleSystem(staves[0]);
        }

        // ListenToSong is called with the song and evaluator once they exist, which may be now or
        // later.
        ExerciseSong.DoWithSongAndEvaluatorWhenInitialized(ListenToSong);

        NotationManager.OnNotationChanged += NotationManager_OnNotationChanged;
		
        midiNotes = new List<byte>();
        // AddTo(this) ties the subscription to this component so it ends when the component is
        // destroyed.
        AnnotationProcessor.BallVisible.Subscribe(SetBallVisible).AddTo(this);
    }

    private void Start()
    {
        // Data loaded before Start is handled immediately, then later loads arrive through the
        // event; OnDestroy removes the handler.
        if ( MainGameplayController.Instance != null )
        {
            HandleExerciseDataLoaded( MainGameplayController.Instance.LoadedSongData,  MainGameplayController.Instance.LoadedExerciseData );  
        }

        MainGameplayController.OnExerciseDataLoaded += HandleExerciseDataLoaded;
    }
	
	/// <summary>
	/// Per-frame scroll: nothing happens until an audio track exists and a part has been shown.
	/// </summary>
	private void Update()
	{
		var audioTrack = LanleTor.Instance.GetExerciseAudioTrack();
		if (audioTrack == null)
		{
			return;
		}

		if(shownMusicXmlPart == null)
		{
			return;
		}

		// CurrentPlaybackPositionInAir drives every position below, so cursor, camera and ball
		// follow the same time.
		var timeNow = audioTrack.CurrentPlaybackPositionInAir;

		cursorPositionInPixels = GetCursorPositionInPixelsForPlaybackTime( timeNow );

		// cameraOffset is the content x that should sit at the staff's target cursor offset on
		// screen. Example: the camera mapper gives 1500 px and the target offset is 300 px, so
		// content is shifted by 1200 px and measures around x 1200 are drawn.
		var renderingOffsetFromCanvasZeroPoint = staves[0].TargetCursorOffsetPixels;
		var cameraPosition = GetCameraPositionInPixelsForPlaybackTime( timeNow );
		var cameraOffset = cameraPosition - renderingOffsetFromCanvasZeroPoint;
		
		// Update 2D rendering position
		UpdateNotationRendering( cameraOffset );
		// Update 3D rendering position
		UIRectTransformUtility.SetLocalPositionX( sheetMusicCameraTransform, cameraOffset );
		
        // Update notation background position
        for( var i = 0; i < activeStaffCount; ++i )
		{
            // Backgrounds scroll by the camera offset while each cursor is placed at its own
            // mapped position relative to it. With the duration grid both mappers hold the same
            // values, so the cursor stays at the target offset; with standard spacing it moves
            // between ball hits within the view.
            staves[i].SeekStaffBackgroundInPixels( cameraOffset );
            staves[i].SeekCursorPositionInPixels( cursorPositionInPixels - cameraOffset );
		}
        
        if (ProfileManager.CurrentInstrument == Instrument.Voice)
        {
            // Particle speed is the cursor mapper's speed at this time times the playback speed,
            // divided by screen width to give a fraction of the screen.
            pitchCurve.ModifyParticleProperties(
                (float)timeToCursorPositionMapper.GetSpeed(timeNow) *
                (float)LanleTor.Instance.GetExerciseAudioTrack().PlaybackSpeed / Screen.width);

            var audioTrack2 = LanleTor.Instance.GetExerciseAudioTrack();
            pitchCurve.UpdateParticles(staves[0], audioTrack2.PlaybackState == PlaybackState.Playing);
        }
                
        // Ball bouncing runs after scrolling and also records ballSpeedX for note filling.
        UpdateBallBouncing( timeNow );

        // The index found here is relative to loadedMeasureRange.Start, so Start is added back
        // before the clef, key and time-signature lookup.
        var newMeasureIndex = GetMeasureIndexFromPixelPosition( cursorPositionInPixels );
        ShowStaffBeginningProperties( newMeasureIndex + loadedMeasureRange.Start );
    }

    /// <summary>
    /// Removes static event handlers so they do not keep calling a destroyed renderer, and drops
    /// evaluator subscriptions.
    /// </summary>
    void OnDestroy()
    {
        MainGameplayController.OnExerciseDataLoaded -= HandleExerciseDataLoaded;
		NotationManager.OnNotationChanged -= NotationManager_OnNotationChanged;
        
        if (MidiInputFeeder.Instance != null)
        {
            MidiInputFeeder.Instance.NewMidiEvent -= HandleMidiEvent;
        }

        subscriptions.Clear();
    }
    
    /// <summary>
    /// Both values are re-read from NotationManager; assigning UsingStandardNotation may redraw the
    /// whole score.
    /// </summary>
    private void NotationManager_OnNotationChanged()
	{
        UsingStandardNotation = NotationManager.SheetUsesStandardNotation;
        ShowFingerColorsOnNoteHeads = NotationManager.SheetShowsColorHeads;
	}
	
    /// <summary>
    /// Replaces any earlier evaluator subscriptions: each evaluated event recolours its notes, a
    /// full reset restores every event's default colour, and for voice the pitch curve follows the
    /// evaluation state. The voice check uses the instrument at subscription time.
    /// </summary>
    public void ListenToSong( ExerciseSong exSong, Drasaren.WelEvaluator.WelEvaluator evaluator )
    {
        subscriptions.Clear();
		
		subscriptions.Add(evaluator.EventEvaluated.Subscribe(HandleExerciseEventEvaluationsChanged));
		subscriptions.Add(evaluator.AllEventsReset.Subscribe(ev =>
		{
			eventCount = exSong.GetExerciseEventCount();
			for ( var i = 0; i < eventCount; ++i )
			{
				RestoreOriginalColor(i);
			}
		}));
        if (ProfileManager.CurrentInstrument == Instrument.Voice)
        {
            subscriptions.Add(evaluator.VoiceEvaluationUpdated.Subscribe(HandleVoiceEvaluationChanged));
        }
	}

    public void ToggleFunnels()
    {
        enableFunnels = !enableFunnels;
    }
    
    /// <summary>
    /// Applies settings that depend on song level. In block view the time signature shows only
    /// above level 0; key-signature accidentals are drawn at alpha 0.5 at level 1 and up or in
    /// standard notation, otherwise at 0.2. Example: level 0 in block view gives alpha 0.2 and no
    /// time signature.
    /// </summary>
    private void ApplySongLevelSpecificSettings( int level )
    {
        lastSetSongLevel = level;
		if ( !usingStandardNotation )
		{
            ShowTimeSignature = lastSetSongLevel > 0;
		}
        ShowNoteNames = !usingStandardNotation;

        float accidentalAlpha = lastSetSongLevel > 0 || usingStandardNotation ? 0.5f : 0.2f;
        for ( int i = 0; i < staves.Count; ++i )
        {
            staves[i].KeySignatureAccidentalAlpha = accidentalAlpha;
        }
    }

    /// <summary>
    /// Order matters: the measure range must be set before ShowScore, since spacing, ball points
    /// and bar lines all iterate loadedMeasureRange, and the song category and level settings are
    /// applied before drawing so the score is built with them.
    /// </summary>
    private void HandleExerciseDataLoaded( [NotNull] Song song, [NotNull] ExerciseScoreData exerciseData )
    {
        // Null data ends handling without touching the current view.
        if ( exerciseData == null )
        {
            return;
        }
        
        UpdatePlayableMeasureRange( exerciseData );

        NotationManager.SetSongCategoryFromPlayedSong( song );
        
        ApplySongLevelSpecificSettings( song.Level );

        // Removing before adding keeps a single HandleMidiEvent subscription across repeated
        // loads.
        if ( MidiInputFeeder.Instance != null && durationVisualisationEnabled)
        {
            MidiInputFeeder.Instance.NewMidiEvent -= HandleMidiEvent;
            MidiInputFeeder.Instance.NewMidiEvent += HandleMidiEvent;
        }

        ShowScore( exerciseData );

        durationVisualisationEnabled = ShouldUseNoteFilling();

        // Ids queued for the previous song are dropped.
        tempEventIdList.Clear();
    }

    private bool ShouldUseNoteFilling()
    {
        // Duration filling needs all three switches: the user setting, the feature toggle and the
        // task-level flag.
        return PrivarenSettings.CurrentNoteDurationVisualization && FeatureToggles.NoteDurationVisualisationOnPiano.IsEnabled && IsNoteDurationVisualisationEnabledOnTask;
    }

    /// <summary>
    /// Spans from the first measure of the first loaded part to the last measure of the last one,
    /// half-open. Example: time sections 4..7 and 8..11 give the range [4, 12).
    /// </summary>
    private void UpdatePlayableMeasureRange( ExerciseScoreData exerciseData )
    {
        var ids = MainGameplayController.Instance.LoadedPartIds;
        var timeSections = exerciseData.TimeSections;
        var firstPlayablePartId = ids[0];
        var lastPlayablePartId = ids[ids.Length-1];
        loadedMeasureRange = new IntRange(timeSections[firstPlayablePartId].FirstMeasureIndex, timeSections[lastPlayablePartId].LastMeasureIndex + 1);
    }

    /// <summary>
    /// Gives every staff a fresh empty interpolator, discarding points from an earlier score.
    /// </summary>
    private void ResetBallPositionInterpolators()
    {
        for ( int i = 0; i < ballPositionInterpolators.Length; ++i )
        {
            var interpolator = new PositionInterpolator();
            ballPositionInterpolators[i] = interpolator;
        }
    }

    /// <summary>
    /// The prototype itself becomes staff 0, and clones are added under the same parent until
    /// staffCount is reached. Clones get unit scale and zero offsets so their rect edges sit on
    /// their anchors. A count of 1 adds no clone.
    /// </summary>
    private void CreateStaves(int staffCount)
    {
		staves.Add( staffPrototype );
        ballPositionInterpolators = new PositionInterpolator[staffCount];
        ResetBallPositionInterpolators();
        
        // Add more instances if asked
        while(staves.Count < staffCount)
        {
            var go = UnityEngine.Object.Instantiate(staffPrototype.gameObject) as GameObject;
            go.transform.SetParent(staffPrototype.transform.parent);
            go.transform.localScale = Vector3.one;
            var rect = go.GetComponent<RectTransform>();
            rect.offsetMax = Vector3.zero;
            rect.offsetMin = Vector3.zero;
            staves.Add(go.GetComponent<Staff>());
        }
    }
    
    /// <summary>
    /// True when no single staff index is loaded, that is when both staves are played and one
    /// cursor should reach across them.
    /// </summary>
    [Pure] [NotNull]
    private bool ShouldSpanCursorAcrossStaves()
    {
        var staffIndex = GetLoadedStaffIndexIfAny();
        var shouldDrawLongCursor = !staffIndex.HasValue;
        return shouldDrawLongCursor;
    }

    private int? GetLoadedStaffIndexIfAny()
    {
        return MainGameplayController.Instance.LoadedStaffIndex;
    }

    /// <summary>
    /// Converts a centre and height, both as fractions of the screen, into bottom and top edges.
    /// Example: height 0.14 around 0.56 gives 0.49 to 0.63; the top and bottom limits are passed on
    /// with them.
    /// </summary>
    private static void SetStaffPositionAndSize(Staff staff, float staffHeightRatio, float staffCenterPosition, float minimumTopRatio, [NotNull] float maximumBottomRatio)
    {
        float staffMinYPosition = staffCenterPosition - 0.5f * staffHeightRatio;
        float staffMaxYPosition = staffCenterPosition + 0.5f * staffHeightRatio;

        staff.SetStaffHeightRatioToScreen(staffMinYPosition, staffMaxYPosition, minimumTopRatio, maximumBottomRatio);
    }

    /// <summary>
    /// Sets up as many staves as the part has clefs in its first measure. activeStaffCount must be
    /// set before PlaceStaves, which reads it; more than two clefs only logs an error.
    /// </summary>
    private void PrepareStaves( [NotNull] List<Clef> clefList)
    {
        activeStaffCount = clefList.Count;
        
        if(activeStaffCount > 2)
        {
            Debug.LogError("Currently not supporting more than 2 staves");
        }
        
        PlaceStaves();

        // Piano staves are labelled by the hand DetermineHandsForStavesBasedOnClefs gives: id 0 is
        // left, any other id right; other instruments get an empty label.
        var handIds = MusicScore.Utilities.DetermineHandsForStavesBasedOnClefs( clefList );
        for (int index = 0; index < activeStaffCount; index++)
        {
            var clef = clefList[index];
            staves[index].SetClef( clef );
            if ( ProfileManager.CurrentInstrument == Instrument.Piano )
            {
                staves[index].SetStaffNameLabel( handIds[index] == 0 ? "LEFT HAND" : "RIGHT HAND" );
            }
            else
            {
                staves[index].SetStaffNameLabel( string.Empty );
            }
            
            staves[index].gameObject.SetActive(true);
        }

        // Staves past the clef count are hidden.
        for (int index = activeStaffCount; index < staves.Count; index++)
        {
            staves[index].gameObject.SetActive(false);
        }

        // Timing texts use the first staff's note-name font size.
        pianoTimingFeedbackRunner.SetFontSize(staves.First().NoteNameFontSize);
    }
    
    /// <summary>
    /// Lays out staves as screen fractions. One staff: 0.14 high around 0.56, 0.28 high for voice,
    /// or 0.1 high around 0.76 when a tab or fretboard shares the screen. Two staves: each 0.1
    /// high, the lower centred at 0.49 and the upper 0.2625 higher at 0.7525, split at their
    /// midpoint 0.62125; staff 0 is the upper one. Other counts change nothing.
    /// </summary>
    private void PlaceStaves()
    {
        if (activeStaffCount == 1)
        {
            float staffHeightRatio = 0.14f;
		  	float staffCenter      = 0.56f;
            if (ProfileManager.CurrentInstrument == Instrument.Voice)
            {
                staffHeightRatio = 0.28f;
            }
            else if (NotationManager.Instance.CurrentVisibleNotations == NotationManager.VisibleNotations.TabAndStaff
                || (NotationManager.GuitarLikeInstrument && NotationManager.Instance.CurrentGuitarNotation == NotationManager.GuitarNotation.SheetAndFretboard)  )
            {
                staffHeightRatio = 0.1f;
                staffCenter = 0.76f;
            }

            SetStaffPositionAndSize(staves[0], staffHeightRatio, staffCenter, 0f, 1f);
        }
        else if (activeStaffCount == 2)
        {
            float staffHeightRatio = 0.1f;
            float staffCenter0 = 0.49f;
            float staffOffset = staffHeightRatio*2.625f;
            float staffCenter1 = staffCenter0 + staffOffset;
            float staveBorderLine = 0.5f*(staffCenter1+staffCenter0);
            SetStaffPositionAndSize(staves[0], staffHeightRatio, staffCenter1, staveBorderLine, 1f);
            SetStaffPositionAndSize(staves[1], staffHeightRatio, staffCenter0, 0f, staveBorderLine);
            
            // A long cursor is needed only when no single staff is loaded.
            if ( ShouldSpanCursorAcrossStaves() )
            {
                ResizeGrandStaffCursors();
            }
        }
    }

    /// <summary>
    /// Stretches the two cursor lines toward each other across the gap. Each is one clef height (8
    /// steps) plus half the remaining gap plus 2 px long, offset outward by half a clef height plus
    /// 1 px; the upper hangs down from its top, the lower rises from its bottom. Example: 10 px
    /// steps and anchors 262 px apart give clefHeight 80, a gap of 182, length 173 and offset 41.
    /// </summary>
    private void ResizeGrandStaffCursors()
    {
        if ( staves.Count != 2 )
        {
            return;
        }
        
        var upperStaffRect = staves[0].GetComponent<RectTransform>();
        var lowerStaffRect = staves[staves.Count - 1].GetComponent<RectTransform>();
        
        var cursorLine = staves[0].cursorLine;

        var clefHeight = 8f * staves[0].VerticalPixelsPerStep;
        var cursorDistanceOnInactiveStaff = Math.Abs( lowerStaffRect.anchoredPosition.y - upperStaffRect.anchoredPosition.y );
        cursorDistanceOnInactiveStaff -= clefHeight;
        var length = 0.5f * cursorDistanceOnInactiveStaff + clefHeight + 2;
        var offset = 0.5f * clefHeight + 1;
        cursorLine.pivot = new Vector2( 0.5f, 1f );
        cursorLine.anchoredPosition = new Vector2( 0f, offset );
        TransformExtentions.SetHeight( cursorLine, length );

        var secondCursorLine = staves[1].cursorLine;
        secondCursorLine.pivot = new Vector2( 0.5f, 0f );
        secondCursorLine.anchoredPosition = new Vector2( 0f, -offset );
        TransformExtentions.SetHeight( secondCursorLine, length );
    }

    private float GetCursorPositionInPixelsForPlaybackTime(TimeSpan timeNow)
    {
        float position = timeToCursorPositionMapper.GetPosition( timeNow );

        return position;
    }

    private float GetCameraPositionInPixelsForPlaybackTime(TimeSpan timeNow)
    {
        float position = timeToCameraPositionMapper.GetPosition( timeNow );

        return position;
    }

    /// <summary>
    /// Inclusive clamp; when max is below min, a value under min still returns min.
    /// </summary>
    [Pure]
    private static int Clamp( int value, int min, int max )
    {
        if (value < min) return min;
        if (value > max) return max;
        return value;
    }

    /// <summary>
    /// <para>
    /// Returns the measureIndex at the given pixel position. Notice that the measureIndex is relative to
    /// full part i.e. relative to loadedMeasureRange.Start.
    /// </para>
    /// <para>
    /// In combination with DetermineVisibleRolledOutMeasureIndices however the returned index is relative to
    /// the current rendering range.
    /// </para>
    /// </summary>
    /// <param name="pixelPosition">Position from which to search the measure index, starting from the zero position of the screen (not center of screen).</param>
    /// <returns>Index of the measure at the cursor position.</returns>
    [Pure]
    private int GetMeasureIndexFromPixelPosition( float pixelPosition )
    {
        // A miss returns the bitwise complement of the insertion point, so ~index - 1 is the last
        // bar line at or left of the position. Example: lines [0, 100, 250] and pixel 120 give ~2,
        // so index 1; pixel 100 hits index 1 exactly; pixel -5 gives -1, clamped to 0. An empty
        // list also yields 0.
        int index = measureLineXPositions.BinarySearch(pixelPosition);
        if (index < 0)
            index = ~index - 1;

        int upperLimit = this.measureLineXPositions.Count - 1;

        index = Clamp(index, 0, upperLimit);

        return index;
    }

    /// <summary>
    /// Chooses the measures to draw around x: walks left until a bar line lies at or before 0.6
    /// screen widths earlier, right until one lies at or beyond 0.5 widths later, then shifts to
    /// rolled-out indices and returns a half-open range that includes the end measure. Example:
    /// screen 1000 px, x 2000, lines every 400 px from 0: begin stops at 3 (1200 ≤ 1400), end at 7
    /// (2800 ≥ 2500), giving [Start+3, Start+8).
    /// </summary>
    [Pure]
    private IntRange DetermineVisibleRolledOutMeasureIndices(float staveLeftMostPosition)
    {
		int cursorMeasureIndex = GetMeasureIndexFromPixelPosition( staveLeftMostPosition );

		// We know the index for the measure where the cursor at position 'staveLeftMostPosition' is.
		// We wish to show a bit of notation before the current position
		// and the rest from the current position.

        int begin = cursorMeasureIndex;
		float beginPosition = staveLeftMostPosition - Screen.width * 0.6f; 
		while (begin > 0 && measureLineXPositions[ begin ] > beginPosition)
		{
			begin--;
		}

		int end = cursorMeasureIndex;
		float endPosition = staveLeftMostPosition + Screen.width * 0.5f;
		while( end < measureLineXPositions.Count-1 && measureLineXPositions[ end ] < endPosition )
		{
			end++;
		}

		begin += loadedMeasureRange.Start;
		end += loadedMeasureRange.Start;

		return new IntRange(begin, end+1);
    }

    /// <summary>
    /// Called every frame with the camera offset; only measures whose membership changed are
    /// cleared or drawn, and the new range is remembered for the next frame.
    /// </summary>
    private void UpdateNotationRendering( float staveLeftMostPosition )
    {
        currentlyRenderedMeasureRange = DetermineVisibleRolledOutMeasureIndices( staveLeftMostPosition );
        ShowMeasuresOnRange( previouslyRenderedMeasureRange, currentlyRenderedMeasureRange );

        previouslyRenderedMeasureRange = currentlyRenderedMeasureRange;
    }

    /// <summary>
    /// Clearing runs before drawing so graphics released by leaving measures can be picked up again
    /// by entering ones in the same frame.
    /// </summary>
    private void ShowMeasuresOnRange( IntRange oldRange, IntRange newRange )
    {
        oldRange.ForEachInRangeExcept( newRange, clearMeasureAction);
        newRange.ForEachInRangeExcept( oldRange, drawMeasureAction);
    }

    /// <summary>
    /// Updates the staff-start key signature, clefs and time signature only when the measure under
    /// the cursor changes. The index is clamped into loadedMeasureRange first, so before the
    /// playable part starts the first playable measure's values are shown. The key comes from the
    /// first start key for all staves.
    /// </summary>
    private void ShowStaffBeginningProperties(int measureIndex)
    {
        bool showTimeSignature = false;

        if (shownCurrentMeasureIndex == null || measureIndex != shownCurrentMeasureIndex.Value)
        {
            var currentIndexInsidePart = Clamp( measureIndex, loadedMeasureRange.Start, loadedMeasureRange.End );
            var measure = shownMusicXmlPart.Measures[currentIndexInsidePart];

            for (var i = 0; i < activeStaffCount; i++)
            {
                staves[i].SetKeySignature(measure.StartKeys[0].Fifths);
            }

            for (var i = 0; i < activeStaffCount; i++)
            {
                staves[i].SetClef(measure.StartClefs[i]);
            }

            // Before the playable range the time signature quickly settles at half alpha; on the
            // first playable measure, or when the staff reports its time signature was set, it
            // fades slowly in from transparent. showTimeSignature keeps only the last active
            // staff's result.
            if (ShowTimeSignature)
            {
                var numerator = measure.Numerator;
                var denominator = measure.Denominator;

                for (var i = 0; i < activeStaffCount; i++)
                {
                    showTimeSignature = staves[i].SetTimeSignature(numerator, denominator);
                }

                if (measureIndex < loadedMeasureRange.Start)
                {
                    timeSignatureColorUpdater.speed = 2;
                    timeSignatureColorUpdater.UpdateColors(new Color(0, 0, 0, 0.5f));
                }
                else if (showTimeSignature || measureIndex == loadedMeasureRange.Start)
                {
                    timeSignatureColorUpdater.speed = 0.2f;
                    // Show the time signature with the fade animation (only for the first one per song)
                    timeSignatureColorUpdater.UpdateColors(new Color(0, 0, 0, 0), new Color(0, 0, 0, 0.5f));
                }
            }
            else
            {
                for (var i = 0; i < activeStaffCount; i++)
                {
                    staves[i].ShowNoTimeSignature();
                }
            }

            shownCurrentMeasureIndex = measureIndex;
        }
    }

    /// <summary>
    /// Creates a single ColorUpdater for all staves' time-signature numerators and denominators,
    /// once, so ShowStaffBeginningProperties can fade them together.
    /// </summary>
    private void SetupTimeSignatureShower()
    {
        if ( timeSignatureColorUpdater == null )
        {
            timeSignatureColorUpdater = gameObject.AddComponent<ColorUpdater>();
            timeSignatureColorUpdater.speed = 0.2f;
            for ( var i = 0; i < staves.Count; ++i )
            {
                timeSignatureColorUpdater.colorSettables.Add(new ColorableUIGraphic(staves[i].timeSignatureNumerator));
                timeSignatureColorUpdater.colorSettables.Add(new ColorableUIGraphic(staves[i].timeSignatureDenominator));
            }
        }
    }
    
    /// <summary>
    /// Gentle wording is used exactly when timing texts are switched off in gameplay.
    /// </summary>
    private bool ShouldShowGentleMessagesOnTiming()
    {
        return ! MainGameplayController.Instance.IsTimingTextsEnabled();
    }
    
    /// <summary>
    /// Reacts to one evaluated event, ignored for guitar-like instruments and when no feedback is
    /// given. A successful event counts as a MIDI match if any of its note pitches is held; its id
    /// is then queued once per matching note so SetEventMidiOff can end filling on release.
    /// Graphics take the colour from KeyboardFingerColor.ChordBlockColor, and outside
    /// playingRecording mode a timing text is shown near the event.
    /// </summary>
    private void HandleExerciseEventEvaluationsChanged(Drasaren.WelEvaluator.EventSuccessAndTiming result)
    {
        if (NotationManager.GuitarLikeInstrument)
        {
            return;
        }

        if (AdLessonController.Instance.NoFeedbackToUser)
        {
            return;
        }

        bool midiMatch = false;

        //Check if the given midi note values and the actual note values match.
        if (result.Success)
        {
            var notesForEvent = GetNotesForEventIndex(result.EventId);
            foreach (var note in notesForEvent)
            {
                if (midiNotes.Contains((Byte)note.NotePitch.GetMidiPitch()))
                {
                    midiMatch = true;
                    tempEventIdList.Add(result.EventId);
                }
            }
        }

        SetEventColor(result.EventId, KeyboardFingerColor.ChordBlockColor(result), result.Success, midiMatch);

        // Only generate timing texts for non-automatic events
        if (result.EvaluationMode == Drasaren.WelEvaluator.EvaluationMode.playingRecording)
        {
            return;
        }

        var gentleFeedback = ShouldShowGentleMessagesOnTiming();
        // A null or empty text means no message for this timing offset, so nothing is shown.
        var timingText = NoteTimingTextsRunner.GetTimingText( exerciseSong, result.TimingOffset, result.Event.Type, gentleFeedback, false);

        if ( !string.IsNullOrEmpty( timingText ) )
        {
            var textPosition = GetTimingTextPositionForEventIndex( result.EventId );
            pianoTimingFeedbackRunner.ShowTimingText(timingText, textPosition);
        }
    }
    
    /// <summary>
    /// Treats each message as a toggle on the held-note list: a message for a note already held
    /// releases it and ends filling for its events, while one for a note not held is added only
    /// with positive velocity. Example: note-on 60 adds 60; the next message for 60, whatever its
    /// velocity, removes it.
    /// </summary>
    private void HandleMidiEvent( NativeMidiEvent msg )
    {
        if (midiNotes.Contains(msg.MidiNote))
        {
            midiNotes.Remove(msg.MidiNote);
            SetEventMidiOff( msg.MidiNote );
        }
        else if (msg.Velocity > 0)
        {
            midiNotes.Add(msg.MidiNote);
        }
    }
    
    /// <summary>
    /// Event end is its start plus the longest of the per-note durations and the event's own
    /// duration. Example: start 2.0 s, note durations 0.5 and 0.8 s and event duration 0.6 s give
    /// 2.8 s. With no per-note durations the event duration alone is used.
    /// </summary>
    private TimeSpan GetEventEndTime(int eventId)
    {
        var exerciseEvent = exerciseSong[ eventId ];
        var eventDuration = TimeSpan.Zero;
        for ( var i = 0; i < exerciseEvent.DurationsPerNote.Length; ++i )
        {
            eventDuration = eventDuration.Max(exerciseEvent.DurationsPerNote[i]);
        }
        eventDuration = eventDuration.Max( exerciseEvent.Time.Duration );
        return exerciseEvent.Time.Start + eventDuration;
    }

    [Pure]
    private float GetTimeToEvendEndTime( double timeNow, float positionAtTheEndOfEvent )
    {
        var timeToTheEndOfEvent = positionAtTheEndOfEvent - (float)timeNow;
        return timeToTheEndOfEvent;
    }
    
    /// <summary>
    /// Pixel x of an event's start on the note mapper, the same mapper that places note heads.
    /// </summary>
    private float GetEventStartPosition(int eventIndex)
    {
        var beginningTimeFromSongModel = exerciseSong[eventIndex].Time.Start;
        var cursorOffsetInPixels = timeTopositionMapper.GetPosition(beginningTimeFromSongModel);
        return cursorOffsetInPixels;
    }

    /// <summary>
    /// Events ending less than 300 ms from now are coloured at once instead of filled gradually.
    /// </summary>
    [Pure]
    private static bool EnoughTimeForGradualFill(TimeSpan timeToTheEndOfEvent)
    {
        return timeToTheEndOfEvent >= TimeSpan.FromMilliseconds(300);
    }

    /// <summary>
    /// How far the cursor is past the event start, in pixels, or zero once the event has ended.
    /// Example: cursor at 1250, start at 1200 and 400 ms left give 50.
    /// </summary>
    [Pure]
    private float GetBallOffsetX( float eventStartPosition, TimeSpan timeToTheEndOfEvent )
    {
        float ballOffsetX = 0;
        if(timeToTheEndOfEvent > TimeSpan.Zero)
        {
            ballOffsetX = cursorPositionInPixels - eventStartPosition;
        }
        return ballOffsetX;
    }
    
    private void HandleVoiceEvaluationChanged(Drasaren.WelEvaluator.VoiceEvaluationState state)
    {
        pitchCurve.UpdateVoiceEvaluationState(state);
    }
    
    /// <summary>
    /// Adds a ball landing point for every event on every staff that has notes in it, at the event
    /// start time, so each staff's ball hops between that staff's notes. Runs after the spacing
    /// grids are built because hit positions come from timeTopositionMapper.
    /// </summary>
    private void PrepareBallPositionInterpolators()
    {
        var eventCount = exerciseSong.GetExerciseEventCount();

        for (var i = 0; i < eventCount; ++i)
        {
            var startTimeFromSongModel = exerciseSong[i].Time.Start;

            for(var j = 0; j < staves.Count; ++j)
            {
                var positionNullable = GetBallHitPositionForEventIndex(i, j);
                if (!positionNullable.HasValue)
                {
                    // Can't compute new blanked out position, so skip
                    continue;
                }

                var position = positionNullable.Value;
                ballPositionInterpolators[j].AddPoint( new PositionInterpolator.PositionPoint(startTimeFromSongModel, position));
            }
        }
    }

    /// <summary>
    /// Ball landing point for one event on one staff: x is the event start on the note mapper, y
    /// the greatest note-head height among the event's notes on that staff, so the ball lands on
    /// the top note of a chord. Null when the staff has no note in the event.
    /// </summary>
    [Pure]
    private Vector3? GetBallHitPositionForEventIndex( int eventIndex, int staffIndex )
    {
        var positionAtAudioOnset = timeTopositionMapper.GetPosition(exerciseSong[eventIndex].Time.Start);
        var allNotes = GetNotesForEventIndex( eventIndex );
        var notesOnStaff = MusicScore.Utilities.SelectBelongingToStaff( allNotes, staffIndex ).ToList();
        if ( notesOnStaff.Any() )
        {
            var verticalPosition = notesOnStaff.Max(note => GetStaff( note ).GetNoteHeadVerticalPosition( note ));
            return new Vector3(positionAtAudioOnset, verticalPosition);
        }
        return null;
    }
    
    /// <summary>
    /// Places a timing text over the event's top note, preferring staff 0 and falling back to staff
    /// 1; with notes on neither it returns the zero vector. The point is moved 3 steps right and
    /// 1.5 steps up, and the staff's own local y is added so the staff's offset is included.
    /// </summary>
    [Pure]
    private Vector3 GetTimingTextPositionForEventIndex(int eventIndex)
    {
        var staff = staves[0];
        
        var position = GetBallHitPositionForEventIndex( eventIndex, 0 );
        if ( ! position.HasValue )
        {
            staff = staves[1];
            position = GetBallHitPositionForEventIndex( eventIndex, 1 );
        }

        if(!position.HasValue)
        {
            return Vector3.zero;
        }

        var result = position.Value;
        result.x += staff.StepsToPixels(3);
        result.y += staff.transform.localPosition.y + staff.StepsToPixels(1.5f);
        return result;
    }
    
    /// <summary>
    /// Notes of an event come from the loaded per-event list; without that list the shared
    /// tempNoteList is cleared and returned, so callers get an empty list.
    /// </summary>
    [Pure]
    private List<Note> GetNotesForEventIndex( int eventIndex )
    {
        var partExerciseEventNotes = MainGameplayController.Instance.LoadedMusicXmlNotes;
        if (partExerciseEventNotes == null)
        {
            tempNoteList.Clear();
            return tempNoteList;
        }

        var result = partExerciseEventNotes[eventIndex];
        return result;
    }

    /// <summary>
    /// Ends filling for each queued event that contains the released pitch: every note graphic of
    /// that event gets SetMidiNoteOff and its id leaves the queue. i is stepped back after removal
    /// so the next id is not skipped, and break leaves the note loop for that event.
    /// </summary>
    private void SetEventMidiOff( int givenMidiValue )
    {
        for (int i = 0; i < tempEventIdList.Count; i++)
        {
            var relatedNotes = GetNotesForEventIndex( tempEventIdList[i] );
            for ( int j = 0; j < relatedNotes.Count; j++ )
            {
                var note = relatedNotes[j];
                if ( givenMidiValue == note.NotePitch.GetMidiPitch() )
                {
                    ForEachNoteInGraphicsPool( relatedNotes, graphicsPool, graphic => graphic.SetMidiNoteOff());
                    tempEventIdList.RemoveAt(i);
                    i--;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// A null colour leaves graphics unchanged. Plain fades are used when filling is off, the event
    /// failed or standard notation is shown. Otherwise notes fade and, if at least 300 ms of the
    /// event remain, also get fill parameters: ball speed, cursor offset past the event start,
    /// whether it is the last event, the note mapper and the MIDI match flag. Example: 1.2 s left
    /// with the cursor 50 px past the start passes ballOffsetX 50.
    /// </summary>
    private void SetEventColor(int eventIndex, Color? color, bool evalStatus, bool midiMatch)
    {
		if (color == null)
			return;
		
		var notesForEvent = GetNotesForEventIndex( eventIndex );

        if(!durationVisualisationEnabled || !evalStatus || usingStandardNotation)
        {
            ForEachNoteInGraphicsPool(notesForEvent, graphicsPool, g => g.FadeToColor(color.Value, EvaluationColorFadeSpeed));
            return;
        }
        
        if (durationVisualisationEnabled)
        {
            // Currently in playback time
            var currentExerciseTime = LanleTor.Instance.GetExerciseAudioTrack().CurrentPlaybackPositionInAir;

            var timeToTheEndOfEvent = GetEventEndTime(eventIndex) - currentExerciseTime;

            var eventStartPosition = GetEventStartPosition( eventIndex );
            var advancedFillingEnabled = LanleTor.Instance.GetExerciseSong().InputType == UserInputType.Audio;

            if ( !EnoughTimeForGradualFill(timeToTheEndOfEvent) )
            {
                ForEachNoteInGraphicsPool(notesForEvent, graphicsPool, g => g.FadeToColor(color.Value, EvaluationColorFadeSpeed));
                return;
            }

            var ballOffsetX = GetBallOffsetX( eventStartPosition, timeToTheEndOfEvent );
            var isLastEvent = eventIndex == this.eventCount-1;

            // Fade to color and fill gradually
            ForEachNoteInGraphicsPool(notesForEvent, graphicsPool, g => {
                                                                            g.FadeToColor(color.Value, EvaluationColorFadeSpeed);
                                                                            g.SetNoteFillerParameters(ballSpeedX, ballOffsetX, isLastEvent, timeTopositionMapper, midiMatch);
                                                                        });
        }
    }

	/// <summary>
	/// Used on a full evaluator reset to return an event's graphics to their default colour.
	/// </summary>
	private void RestoreOriginalColor(int eventIndex)
	{
		var notesForEvent = GetNotesForEventIndex( eventIndex );
        ForEachNoteInGraphicsPool( notesForEvent, graphicsPool, (g => g.SetToDefaultColor()) );
	}

    /// <summary>
    /// Hands each note to the pool, which decides whether a graphic for it receives the action.
    /// </summary>
    private static void ForEachNoteInGraphicsPool([NotNull] IList<Note> notesForEvent, [NotNull] NotationGraphicsCache graphicsPool, [NotNull] Action<NotationGraphic> action)
    {
        var noteCount = notesForEvent.Count;
        for ( var noteIndex = 0; noteIndex < noteCount; ++noteIndex )
        {
            graphicsPool.PerformActionIfGraphicCoveringIsUpcoming(notesForEvent[noteIndex], action);
        }
    }


    /// <summary>
    /// Staff 0 alone measures horizontal ball speed, as the change of its path x since the previous
    /// frame (500 then 512 px gives 12). Every ball is then set with x forced to 0, so only the
    /// height of its path moves it.
    /// </summary>
    private void UpdateBallBouncing(TimeSpan time)
    {        
        for(var i = 0; i < staves.Count; ++i)
        {
            if (i == 0)
            {
                var absoluteX1 = GetBallTrajectoryPositionAtTime(ballPositionInterpolators[i], time, staves[i]).x;
                ballSpeedX = absoluteX1 - previousBallPositionX;
                previousBallPositionX = absoluteX1;
            }

            var pos = GetBallTrajectoryPositionAtTime(ballPositionInterpolators[i], time, staves[i]);
            
            pos.x = 0;

            staves[i].SetBallPosition(pos);
        }
    }

    /// <summary>
    /// Finds the two path points around the time with GetLeadingPointIndex, using the returned
    /// index as the start and the out index as the end, and returns the zero vector if either lies
    /// outside the points. An arc is added to the linear position between them: TabBlocks gives its
    /// shape from the progress and a height factor from the time gap, scaled to the staff's step
    /// size in pixels.
    /// </summary>
    [Pure]
    private static Vector3 GetBallTrajectoryPositionAtTime( [NotNull] PositionInterpolator positionInterpolator, TimeSpan time, [NotNull] Staff staff )
    {
        int lowerBoundIndex = 0;
        var lowerBoundIndexInArrayBounds = positionInterpolator.GetLeadingPointIndex(time, out lowerBoundIndex);

        var positionCount = positionInterpolator.points.Count;
        if (lowerBoundIndexInArrayBounds < 0 || lowerBoundIndexInArrayBounds >= positionCount || lowerBoundIndex < 0 || lowerBoundIndex >= positionCount)
        {
            return Vector3.zero;
        }

        var points = positionInterpolator.points;
        var amountBetweenTwoPositions = PositionInterpolator.GetProgress( time, points[ lowerBoundIndexInArrayBounds ].time, points[ lowerBoundIndex ].time );
        var trajectoryPosition = PositionInterpolator.Interpolate( points[ lowerBoundIndexInArrayBounds ].position, points[ lowerBoundIndex ].position, amountBetweenTwoPositions );

        var trajectoryHeight = TabBlocks.GetTrajectoryHeight(amountBetweenTwoPositions);

        var timeBetweenTabNotes = points[ lowerBoundIndex ].time - points[ lowerBoundIndexInArrayBounds ].time;
        var heightMultiplier = TabBlocks.GetBallHeightMultiplier(timeBetweenTabNotes);
        heightMultiplier *= staff.VerticalPixelsPerStep;
        var height = trajectoryHeight * heightMultiplier;

        trajectoryPosition.y += height;
        return trajectoryPosition;
    }

    /// <summary>
    /// Duration-based grid: each mapper is built from the exercise song, every speed is scaled by
    /// the greatest step size times 5 when tab and staff are shown together, else 4, and positions
    /// are recomputed. Example: 10 px per step gives a factor of 40, or 50 with tab. All three
    /// mappers get the same values, so cursor and camera move together.
    /// </summary>
    private void PrepareSpacingGridByDuration()
    {
        timeTopositionMapper.CreateMappingFromExerciseSong(LanleTor.Instance.GetExerciseSong());
        timeToCursorPositionMapper.CreateMappingFromExerciseSong(LanleTor.Instance.GetExerciseSong());
        timeToCameraPositionMapper.CreateMappingFromExerciseSong(LanleTor.Instance.GetExerciseSong());
        
        var maxVerticalPixelsPerStep = GetGreatestVerticalPixelsPerStepFromActiveStaves();

        var speed = maxVerticalPixelsPerStep;
        {
            speed *= NotationManager.Instance.CurrentVisibleNotations == NotationManager.VisibleNotations.TabAndStaff ? 5 : 4;
        }

        for (int i = 0; i < timeTopositionMapper.speeds.Length; i++)
        {
            timeTopositionMapper.speeds[i] *= speed;
            timeToCursorPositionMapper.speeds[i] *= speed;
            timeToCameraPositionMapper.speeds[i] *= speed;
        }

        timeTopositionMapper.RecalculatePositions();
        timeToCursorPositionMapper.RecalculatePositions();
        timeToCameraPositionMapper.RecalculatePositions();
    }

    /// <summary>
    /// Starts from staff 0 and compares the other active staves, so staff 0 counts even when it is
    /// the only staff.
    /// </summary>
    [Pure]
    private float GetGreatestVerticalPixelsPerStepFromActiveStaves()
    {
        var maxVerticalPixelsPerStep = staves[0].VerticalPixelsPerStep;

        for (int j = 1; j < activeStaffCount; j++)
        {
            if (staves[j].VerticalPixelsPerStep > maxVerticalPixelsPerStep)
            {
                maxVerticalPixelsPerStep = staves[j].VerticalPixelsPerStep;
            }
        }
        return maxVerticalPixelsPerStep;
    }

    /// <summary>
    /// Base spacing unit for standard notation: 1 beat, or 0.5 as soon as any mapped measure of the
    /// loaded range has a note with positive duration shorter than two quarters. Example: 480 ticks
    /// per quarter sets the limit at 960 ticks, so a single quarter note (480) switches the whole
    /// score to 0.5.
    /// </summary>
    [Pure]
    private float GetDefaultSpacingOverMeasuresInBeats( MusicScoreTimeGrid timeGrid, IList<Measure> measures)
    {
        var spacing = 1.0f;
        for (int j = loadedMeasureRange.Start; j < loadedMeasureRange.End; j++ )
        {
            var measureIndex = timeGrid.GetScoreMeasureIdForRolloutMeasureId(j);
            if ( measureIndex < 0 )
            {
                continue;
            }
            
            var measure = measures[measureIndex];
            var notesForMeasure = measure.Notes;

            var shortnoteLimit = measure.TicksPerQuarter * 2;
            var stopAddData = notesForMeasure.Any(note => note.Duration > 0 && note.Duration < shortnoteLimit);
            if (stopAddData)
            {
                spacing = 0.5f;
                break;
            }
        }
        return spacing;
    }

    /// <summary>
    /// True when at least one staff in the group has an unbeamed upward flag; the group is split by
    /// staff so a beamed note on one staff does not hide a flag on another.
    /// </summary>
    [Pure]
    private static bool HasNoteGroupGraphicallyExtendingFlags([NotNull] IEnumerable<Note> noteGroup)
    {
        var staves = noteGroup.Select(n => n.Staff);
        var staffIndices = new HashSet<int>(staves);
        foreach ( var staffIndex in staffIndices )
        {
            var noteGroupBelongingToStaff = noteGroup.Where(n => n.Staff == staffIndex);
            if ( HasNoteGroupGraphicallyExtendingFlagsOnSingleStaff( noteGroupBelongingToStaff ) )
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// An upward stem whose GraphicNoteType is at or below Eighth in enum order, with no pitched
    /// note in the group carrying beams, counts as a flag sticking out to the right.
    /// </summary>
    [Pure]
    private static bool HasNoteGroupGraphicallyExtendingFlagsOnSingleStaff( [NotNull] IEnumerable<Note> noteGroup )
    {
        var hasUpwardsStemWithFlag = noteGroup.Any(note => note.NotePitch != null && note.NoteStem == StemValue.Up && note.GraphicDuration.GraphicNoteType <= NoteTypeValue.Eighth);
        var hasBeams = noteGroup.Any(note => note.NotePitch != null && note.Beams != null);
        return hasUpwardsStemWithFlag && !hasBeams;
    }

    /// <summary>
    /// Rests are ignored; only pitched notes with an accidental count.
    /// </summary>
    [Pure]
    private static bool HasNoteGroupAccidentals([NotNull] IEnumerable<Note> noteGroup)
    {
        return noteGroup.Any(note => note.NotePitch != null && note.NoteAccidental != null);
    }
    
    /// <summary>
    /// Shortest positive duration as quarter-note beats, or the default 0.25 when nothing has a
    /// positive duration. Example: a shortest item of 240 ticks at 480 per quarter gives 0.5.
    /// </summary>
    [Pure]
    private static float GetMinimumDurationInBeatsForMeasureTickables( [NotNull] IEnumerable<MeasureTickable> items, int ticksPerQuarter, float defalutValue = 0.25f)
	{
		var durationTicks = items.Where(item => item.Duration > 0);
        if ( durationTicks.Any() )
        {
            var ticks = durationTicks.Min(item => item.Duration);
            return ((float)ticks / (float)ticksPerQuarter);   
        }
        return defalutValue;
    }
    
    /// <summary>
    /// Builds the standard-notation spacing. Walking loaded measures group by group, it advances
    /// staffPositionX by 2.1 note-head widths times a factor from the gap to the next group, adds
    /// room for flags and clef changes, and records one x per distinct audio onset. The note mapper
    /// gets all of them, the cursor mapper the ball-hit indices and the camera mapper the measure
    /// starts, so the view scrolls measure by measure while the cursor moves between hits.
    /// </summary>
    private void PrepareSpacingForStandardNotationChangingSpeeds( MusicScoreTimeGrid timeGrid, IList<Measure> measures )
    {
        const float widthFromBeginningOfMeasureToFirstNoteInRelationToNoteheadWidth = 2.1f;
        
        var minLengthFactor = GetDefaultSpacingOverMeasuresInBeats(timeGrid, measures);
        
        var staffCursorPixelPositions = new List<float>();
        var audioOnsetTimes = new List<TimeSpan>();
        var ballHitPixelPositions = new List<int>();
        var measureStartPixelPositionIndices = new List<int>();

        // One note-head width in pixels, from the tallest active staff. Example: 10 px per step
        // gives 25 px, so a spacing factor of 1 advances 52.5 px.
        var offsetPerPitchStepInNotheadWidths = NormalNoteHeadWidthPerPitchStep * GetGreatestVerticalPixelsPerStepFromActiveStaves();
        
        // State carried from the previous note group, across measure borders too, to decide
        // whether a flag needs extra room before the next group.
        bool previousNoteGroupExtendsFlags = false;
        bool widthModifierIncreasedForPreviousNoteGroup = false;

        var staffPositionX = 0f;
        
        var clefChangeList = new List<MusicChangeEvent<Clef>>();
        for ( int i = loadedMeasureRange.Start; i < loadedMeasureRange.End; i++ )
        {
            var measureIndex = timeGrid.GetScoreMeasureIdForRolloutMeasureId(i);
            if ( measureIndex < 0 )
            {
                continue;
            }
            
            var measure = measures[measureIndex];
            // tempNoteList is refilled per measure; emitsSound is false for a measure of rests
            // only.
            measure.GetElements( tempNoteList );
            var emitsSound = tempNoteList.Any(note => note.NotePitch != null);
            measure.GetElements( clefChangeList );
            var noteGroups = MusicScore.Utilities.GroupWithSameOnsetTicks( tempNoteList );
            
            for ( var j = 0; j < noteGroups.Count; j++ )
            {
                var noteGroup = noteGroups[ j ];
                var isFirstNoteGroup = j == 0;
                // A flag on a tightly spaced previous group (width factor below 1.1) gets 0.7 head
                // widths more when the next group starts a measure or carries accidentals.
                // Example: 25 px heads add 17.5 px.
                if ( widthModifierIncreasedForPreviousNoteGroup && previousNoteGroupExtendsFlags )
                {
                    if ( isFirstNoteGroup || HasNoteGroupAccidentals( noteGroup ) )
                    {
                        staffPositionX += FlagWidthPerNoteWidth * offsetPerPitchStepInNotheadWidths;
                    }
                }

                // A clef change at this group's onset tick adds 1.5 head widths, except for a
                // measure's first group.
                if ( !isFirstNoteGroup )
                {
                    var clefChanged = clefChangeList.Any( changeEvent => changeEvent.OnsetTick == noteGroup.First().OnsetTick );
                    if ( clefChanged )
                    {
                        staffPositionX += 1.5f * offsetPerPitchStepInNotheadWidths;
                    }
                }

                // Ball hits are marked for groups that start a sounding note; tied continuations
                // and rests are skipped. Indices point at the position about to be added below,
                // and consecutive repeats are dropped.
                var hasBallHits = noteGroup.Any(note => note.NotePitch != null && note.IsOnsettingNoteByTies());
                if (hasBallHits)
                {
                    AddToListIfNotTheSameAsTheLast( ballHitPixelPositions, staffCursorPixelPositions.Count );
                }

                // Each measure start is indexed for the camera; a measure of rests also becomes a
                // ball hit so the ball keeps landing on silent measures.
                if ( isFirstNoteGroup )
                {
                    AddToListIfNotTheSameAsTheLast( measureStartPixelPositionIndices, staffCursorPixelPositions.Count );
                    if (!emitsSound)
                    {
                        AddToListIfNotTheSameAsTheLast( ballHitPixelPositions, staffCursorPixelPositions.Count );
                    }
                }

                // Groups sharing an audio onset share one position, so positions and times stay
                // one-to-one.
                var audioOnset = noteGroup[0].AudioOnset;
                if (audioOnsetTimes.Count == 0 || audioOnset != audioOnsetTimes.Last())
                {
                    audioOnsetTimes.Add( audioOnset );
                    staffCursorPixelPositions.Add( staffPositionX );
                }
            
                // Gap to the next group in ticks, or to the measure end for the last group,
                // converted to beats. Example: onsets 0 and 480 at 480 ticks per quarter give 1
                // beat.
                var measureDurationTicks = measure.DurationInTicks - noteGroup.First().OnsetTick;
                if ( j + 1 < noteGroups.Count )
                {
                    measureDurationTicks = noteGroups[j + 1].First().OnsetTick - noteGroup.First().OnsetTick;
                }
                var beatsPerMeasure = measure.TicksToBeats( measureDurationTicks );

                float widthFactor;
                // widthFactor comes back through out and marks tight groups for the flag rule
                // above.
                float newMinLengthFactor = GetSpacingForNoteGroup( noteGroup, beatsPerMeasure, measure, minLengthFactor, out widthFactor );

                staffPositionX += widthFromBeginningOfMeasureToFirstNoteInRelationToNoteheadWidth * offsetPerPitchStepInNotheadWidths * newMinLengthFactor;
                
                previousNoteGroupExtendsFlags = HasNoteGroupGraphicallyExtendingFlags( noteGroup );
                widthModifierIncreasedForPreviousNoteGroup = widthFactor < 1.1f; // e.g. eighth notes together
            }
            
            // A clef change at the very end of a measure adds 2 head widths before the next
            // measure.
            var hasClefChanges = clefChangeList.Any( changeEvent => changeEvent.OnsetTick == measure.DurationInTicks );
            if ( hasClefChanges )
            {
                staffPositionX += 2f * offsetPerPitchStepInNotheadWidths;
            }
        }

        // Convert notePositions as pixels from start of part to an array Unity can understand.
        timeTopositionMapper.positions = staffCursorPixelPositions.ToArray();
        // The note mapper gets every position and time, then its speeds are derived from them.
        timeTopositionMapper.playbackTimes = audioOnsetTimes.ToArray();
        timeTopositionMapper.speeds = new double[audioOnsetTimes.Count];
        timeTopositionMapper.RecalculateSpeeds();

        // Without any ball hit every position is used, so the cursor mapper gets the full set.
        if (ballHitPixelPositions.Count == 0)
        {
            ballHitPixelPositions.AddRange(System.Linq.Enumerable.Range(0, timeTopositionMapper.positions.Length));
        }
        // Cursor and camera mappers are subsets of the note mapper chosen by index; their speeds
        // are recomputed after copying because the copy leaves them zero.
        CopyPositionsAndTimesWithIndices(ballHitPixelPositions, timeTopositionMapper, timeToCursorPositionMapper);
        
        timeToCursorPositionMapper.RecalculateSpeeds();
        CopyPositionsAndTimesWithIndices(measureStartPixelPositionIndices, timeTopositionMapper, timeToCameraPositionMapper);
        timeToCameraPositionMapper.RecalculateSpeeds();

        // The camera mapper gets an extra point 10 seconds before its first one at the cursor's
        // first speed, so the view is already moving when playback reaches the first measure.
        var firstMappingCursorSpeed = timeToCursorPositionMapper.speeds.First();
        InsertSpeedAsFirst(timeToCameraPositionMapper, ( float ) firstMappingCursorSpeed, 10);
    }

    /// <summary>
    /// Keeps index lists free of consecutive duplicates, since one group can be marked more than
    /// once at the same index.
    /// </summary>
    private static void AddToListIfNotTheSameAsTheLast(List<int> list, int newValue)
    {
        if(list.Count == 0 || list.Last() != newValue)
        {
            list.Add(newValue);
        }
    }
    
    /// <summary>
    /// Turns the beat gap to the next group into a spacing factor relative to minLengthFactor, on a
    /// log2 curve so longer notes get less than proportional room. Gaps of a beat or more give
    /// beats × log2(2 / min); shorter gaps log2(2 × gap / min), with gaps below min counted as min.
    /// Example with min 0.5: half note 2 × log2(4) = 4, quarter 2, eighth 1, sixteenth 1.
    /// widthFactor is 1 / min, gap / min, or 1 in those cases.
    /// </summary>
    private float GetSpacingForNoteGroup(List<Note> noteGroup, float beatsPerMeasure, Measure measure, float minLengthFactor, out float widthFactor)
    {
        
        float beatLengthFactor;
        float noteValueFactor;
        if(beatsPerMeasure >= 1)
        {
            beatLengthFactor = beatsPerMeasure;
            beatsPerMeasure = 1.0f;
            noteValueFactor = minLengthFactor;
        }
        else if(beatsPerMeasure >= minLengthFactor)
        {
            beatLengthFactor = 1.0f;
            noteValueFactor = minLengthFactor;
        }
        else
        {
            beatLengthFactor = 1.0f;
            noteValueFactor = beatsPerMeasure;
            if(noteValueFactor > minLengthFactor)
            {
                noteValueFactor = minLengthFactor;
            }
        }

        widthFactor = (beatsPerMeasure / noteValueFactor);
        if (beatsPerMeasure < minLengthFactor && widthFactor > 1.2f)
        {
            widthFactor = 1.2f;
        }
        var newMinLengthFactor = beatLengthFactor * ((float) Math.Log(2 * widthFactor, 2));
        return newMinLengthFactor;
    }

    /// <summary>
    /// Prepends a point timeDistance seconds earlier and timeDistance × speed pixels to the left,
    /// so the first segment runs at the given speed.
    /// </summary>
    private static void InsertSpeedAsFirst(PlaybackTimeTo3DPositionMapper mapping, float speed, float timeDistance)
    {
        mapping.speeds = Prepend<double>(mapping.speeds, speed);
        mapping.playbackTimes = Prepend(mapping.playbackTimes, mapping.playbackTimes.First() - TimeExtensions.SecondsToTimeSpan(timeDistance));
        mapping.positions = Prepend(mapping.positions, mapping.positions.First() - timeDistance * speed);
    }

    /// <summary>
    /// Returns a new array with the element in front; the input array is left unchanged.
    /// </summary>
    private static T[] Prepend<T>([NotNull] T[] array, [NotNull] T element)
    {
        var prepended = array.ToList();
        prepended.Insert(0, element);
        return prepended.ToArray();
    }

    /// <summary>
    /// Copies measure position (pixels when cursor is in time) and a time to be played when the cursor is there
    /// by copying some positions from a source object to destination object.
    /// </summary>
    /// <param name="indices">Indices that should be copied.</param>
    /// <param name="source">Object from which to copy the position and time.</param>
    /// <param name="destination">Object to which copy the position and time.</param>
    private static void CopyPositionsAndTimesWithIndices(
        [NotNull] List<int> indices,
        [NotNull] PlaybackTimeTo3DPositionMapper source,
        [NotNull] PlaybackTimeTo3DPositionMapper destination)
    {
        // Speeds are allocated but left zero, so callers recompute them. Every index must be valid
        // in the source arrays.
        int size = indices.Count;

        destination.positions = new float[size];
        destination.playbackTimes = new TimeSpan[size];
        destination.speeds = new double[size];
        for (int i = 0; i < size; i++)
        {
            destination.positions[i] = source.positions[ indices[i] ];
            destination.playbackTimes[i] = source.playbackTimes[ indices[i] ];
        }
    }
    
    private void PrepareSpacingGrids(MusicScoreTimeGrid timeGrid, IList<Measure> measures)
    {
        // The duration grid is used for block view and whenever tab and staff are shown together;
        // standard notation alone gets the variable-speed spacing.
        bool fullstaffMusicImplemented = NotationManager.Instance.CurrentVisibleNotations == NotationManager.VisibleNotations.TabAndStaff || !usingStandardNotation;
        if (fullstaffMusicImplemented)
        {
            PrepareSpacingGridByDuration();
        }
        else
        {
            PrepareSpacingForStandardNotationChangingSpeeds( timeGrid, measures );
        }
    }

    /// <summary>
    /// Adds resting points 5 steps above the centre line at x 0, 10 s before the loaded range
    /// starts and 20 s after it ends, so each active staff's ball path has points outside the
    /// playable part.
    /// </summary>
    private void AddBeginningAndEndBallHitPositions( MusicScoreTimeGrid timeGrid )
    {
        for ( int i = 0; i < activeStaffCount; i++ )
        {
            var pos = new Vector3(0, staves[i].VerticalPixelsPerStep * 5);

            var audioOnset = timeGrid.GetAudioTimeForMusicScoreTime( loadedMeasureRange.Start, 0 ) - TimeSpan.FromSeconds( 10 );

            // Hardcoded start position interpolation
            var pointA = new PositionInterpolator.PositionPoint( audioOnset, pos );
            ballPositionInterpolators[i].AddPoint(pointA);
            // Hardcoded end position interpolation
            var audioEnd = timeGrid.GetAudioTimeForMusicScoreTime(loadedMeasureRange.End, 0) + TimeSpan.FromSeconds(20);
            var pointB = new PositionInterpolator.PositionPoint( audioEnd, pos );
            ballPositionInterpolators[i].AddPoint(pointB);
        }
    }

    /// <summary>
    /// When one staff is loaded it fades to full opacity and the others to 0.1; otherwise every
    /// staff fades to full opacity. Both cases use fade speed 4.
    /// </summary>
    private void HighlightActiveStaves()
    {
        var staffIndex = GetLoadedStaffIndexIfAny();

        var targetStaffFadeValue = 4;
        var rejectedStaffFadeValue = 4;
        for (int i = 0; i < staves.Count; i++)
        {
            var canvasGroup = staves[i].GetComponent(typeof(CanvasGroup)) as CanvasGroup;
            if( staffIndex != null )
            {
                var targetOpacity = ( i == staffIndex && staffIndex != null ) ? 1 : 0.1f;
                FadeCanvasGroup(canvasGroup, targetOpacity, targetStaffFadeValue );
            }
            else
            {
                FadeCanvasGroup(canvasGroup, 1, rejectedStaffFadeValue );
            }
        }
    }

    /// <summary>
    /// Fades a canvas group from its current alpha to the target, reusing the object's ColorUpdater
    /// if it already has one.
    /// </summary>
    private void FadeCanvasGroup( CanvasGroup canvasGroup, float targetOpacity, float fadeSpeed)
    {
        var canvasColorUpdater = canvasGroup.gameObject.GetComponent<ColorUpdater>();
        if (canvasColorUpdater == null)
        {
            canvasColorUpdater = canvasGroup.gameObject.AddComponent<ColorUpdater>();
        }
        canvasColorUpdater.colorSettables.Add(new ColorableCanvasGroup(canvasGroup));
        canvasColorUpdater.speed = fadeSpeed;
        canvasColorUpdater.UpdateColors(new Color(0, 0, 0, targetOpacity), new Color(0, 0, 0, canvasGroup.alpha));
    }
    
    /// <summary>
    /// Finds one bar-line x per loaded measure from its start time. In block view that is the
    /// mapper position. In standard notation the line goes halfway between the end of earlier
    /// content (last onset plus a head, plus flag room) and a point 0.1 heads, or 0.9 with
    /// first-group accidentals, before the measure start, but no further left than 1.5 heads before
    /// it. Example: 25 px heads, start 1000, content ending 900: midpoint 948.75, limit 962.5, so
    /// the line sits at 962.5.
    /// </summary>
    private void CalculateMeasureLinePositions(MusicScoreTimeGrid timeGrid, IList<Measure> measures)
    {
        measureLineXPositions.Clear();

        // Starts far left so the first measure's line normally falls back on the 1.5-head limit.
        float maxWidth = -1000;

		float stepSizePixels = GetGreatestVerticalPixelsPerStepFromActiveStaves();
        float noteheadWidthPixels = NormalNoteHeadWidthPerPitchStep * stepSizePixels;

        for ( int i = loadedMeasureRange.Start; i < loadedMeasureRange.End; i++ )
        {
            var measureStartTime = timeGrid.GetAudioTimeForMusicScoreTime(i, 0);
            var xPosition = timeTopositionMapper.GetPosition(measureStartTime);
            
            if ( UsingStandardNotation )
            {
                var extraOffsetBetweenMeasures = xPosition - 0.1f * noteheadWidthPixels;
                // Captured before this measure updates maxWidth, so the line is placed after the
                // previous measures' content.
                var lastMeasureWidth = maxWidth;

                var measureIndex = timeGrid.GetScoreMeasureIdForRolloutMeasureId(i);
                if ( measureIndex >= 0 )
                {
                    var measure = measures[ measureIndex ];
                    var noteGroups = MusicScore.Utilities.GroupWithSameOnsetTicks(measure.Notes);
                    // Here the variable holds whether the first group has accidentals; further
                    // down it is reused for the last group's flags.
                    var noteGroupExtendsFlags = HasNoteGroupAccidentals( noteGroups[ 0 ] );
                    if ( noteGroupExtendsFlags )
                    {
                        extraOffsetBetweenMeasures = xPosition - 0.9f * noteheadWidthPixels;
                    }
                    
                    var lastNoteAudioOnset = measure.Notes.Max(note => note.AudioOnset);
                    var newMaxWidth = timeTopositionMapper.GetPosition(lastNoteAudioOnset) + noteheadWidthPixels;
                    noteGroupExtendsFlags = HasNoteGroupGraphicallyExtendingFlags( noteGroups.Last() );
                    if ( noteGroupExtendsFlags )
                    {
                        newMaxWidth += FlagWidthPerNoteWidth * noteheadWidthPixels;
                    }
                    
                    if ( newMaxWidth > maxWidth )
                    {
                        maxWidth = newMaxWidth;
                    }
                }

                const float defaultMeasureWidth = 1.5f;
                var minimumMeasureWidth = xPosition - defaultMeasureWidth * noteheadWidthPixels; // Must be positive; otherwise measures overlap

                var positionBetweenMeasures = 0.5f * (lastMeasureWidth + extraOffsetBetweenMeasures);
                xPosition = Math.Max(positionBetweenMeasures, minimumMeasureWidth);
            }

            measureLineXPositions.Add(xPosition);
        }
    }

    /// <summary>
    /// Converts a rolled-out index to a list index; an index outside the loaded range throws from
    /// the List indexer.
    /// </summary>
    [Pure]
    private float GetMeasureLinePositionForRolledOutMeasureIndex(int rolledOutMeasureIndex)
    {
        var position = measureLineXPositions[ rolledOutMeasureIndex - loadedMeasureRange.Start ];
        return position;
    }

    /// <summary>
    /// Bounds-checked variant: returns false with position 0 when the measure is outside the loaded
    /// range.
    /// </summary>
    private bool TryGetMeasureLinePositionForRolledOutMeasureIndex(int rolledOutMeasureIndex, out float position)
    {
        position = 0;
        int indexInPixelList = rolledOutMeasureIndex - loadedMeasureRange.Start;
        if (0 <= indexInPixelList && indexInPixelList < measureLineXPositions.Count)
        {
            position = measureLineXPositions[ indexInPixelList ];
            return true;
        }
        return false;
    }

    [Pure]
    private MusicScoreTimeGrid GetTimeGrid()
    {
        return MainGameplayController.Instance.TimeGrid;
    }

    /// <summary>
    /// Draws one rolled-out measure: bar lines, mid-measure clef changes, then each active staff's
    /// content. Unmapped measures (negative score id) draw nothing. The rehearsal mark follows
    /// staff 0's content because it is placed above the highest graphic drawn for the measure so
    /// far.
    /// </summary>
    private void DrawMeasure(int rolledOutMeasureIndex)
	{
        var timeGrid = GetTimeGrid();
        var measureIndex = timeGrid.GetScoreMeasureIdForRolloutMeasureId( rolledOutMeasureIndex );
        if ( measureIndex < 0 )
        {
            return;
        }

        var measureLinePositionX = GetMeasureLinePositionForRolledOutMeasureIndex( rolledOutMeasureIndex );
        
        var measure = shownMusicXmlPart.Measures[ measureIndex ];
        DrawMeasureLines( measureLinePositionX, measure );

        var clefEvents = measure.MeasureElements.OfType<MusicScore.MusicChangeEvent<MusicXMLUtils.Structure.Clef>>();
        foreach ( var clefEvent in clefEvents )
        {
            DrawClefChangeEvent(clefEvent, rolledOutMeasureIndex);
        }

        for ( var staffIndex = 0; staffIndex < activeStaffCount; ++staffIndex )
        {
            RenderMeasureContent( measure, staffIndex );
            if ( staffIndex == 0 )
            {
                DrawRehearsalMark(measure, measureLinePositionX);
            }
        }
    }

    /*
     * Does a temporary graphic clearing. Due to the way the graphicsPool and its Queue works
     * any invisible graphic will simply be taken later into use back and be cleared and thunked in then.
     */
    private void ClearDrawnMeasure(int rolledOutMeasureIndex)
    {
        // Unmapped measures are skipped, matching DrawMeasure, so clearing and drawing cover the
        // same measures.
        var timeGrid = GetTimeGrid();
        var measureIndex = timeGrid.GetScoreMeasureIdForRolloutMeasureId(rolledOutMeasureIndex);
        if (measureIndex < 0)
        {
            return;
        }

        var measure = shownMusicXmlPart.Measures[measureIndex];
        ForEachMeasureGraphic(measure, ReleaseGraphicForReuse);
    }
    
    /// <summary>
    /// Visits each element of the measure and then the measure itself, which is the rendered object
    /// of bar lines and rehearsal marks.
    /// </summary>
    private void ForEachMeasureGraphic( [NotNull] Measure measure, [NotNull] Action<NotationGraphic> drawingAction )
    {
        var measureElements = measure.MeasureElements;
        var elementCount = measureElements.Count;
        for ( var i = 0; i < elementCount; ++i )
        {
            var tickable = measureElements[i];
            graphicsPool.PerformActionIfGraphicCoveringIsUpcoming(tickable, drawingAction);
        }
        graphicsPool.PerformActionIfGraphicCoveringIsUpcoming(measure, drawingAction);
    }


    /// <summary>
    /// Rebuilds everything for the exercise's part. The score comes from MusicXML data directly or
    /// from converted Guitar Pro data; any other data type throws. Staves and their step sizes come
    /// first, the spacing grids fill the mappers that ball points and bar lines read, and
    /// shownMusicXmlPart is set last because Update does nothing while it is null.
    /// </summary>
    private void ShowScore([NotNull] ExerciseScoreData exerciseData)
    {
        DestroyNotationObjects();

        var timeGrid = exerciseData.CreateTimeGrid();

        Score score = null;
        TypeHelpers.Match<ExerciseScoreData, XmlExerciseData, GpExerciseData>( 
            exerciseData,
            music =>
            {
                score = music.MusicXmlScore;
            }, 
            gpMusic =>
            {
                // Guitar Pro data is converted to the same score model, and its tickable times are
                // computed from the converted score's time grid, because the conversion itself
                // provides none.
                score = GuitarProToMusicScoreConverter.ConvertGuitarProToMusicScore(gpMusic.GuitarProFile);
                MusicScore.Utilities.CalculateMeasureTickableTimesInSeconds(score, score.CreateTimeGrid(exerciseData.AlignmentMetaDataInfo));
            },
            ( raw ) => { throw new InvalidProgramException("Unknown ExerciseData type!");});

        // ExerciseTrackId selects the part; its first measure's start clefs decide how many staves
        // are shown.
        int partIdx = exerciseData.ExerciseTrackId;
        var part = score.Parts[partIdx];

        PrepareStaves( part.Measures[0].StartClefs );

        HighlightActiveStaves();
        PrepareSpacingGrids( timeGrid, part.Measures );
        
        PrepareBallPositionInterpolators();
        AddBeginningAndEndBallHitPositions( timeGrid );

        CalculateMeasureLinePositions( timeGrid, part.Measures );

        shownMusicXmlPart = part;
    }

    /// <summary>
    /// Octave-shift label in the special font at full size, in fixed black.
    /// </summary>
    private void DrawOctaveShiftLabel( [NotNull] MusicChangeEvent<OctaveShift> Change, float x, float y )
    {
        var octaveShiftText = MusicalScoreGlyphs.GetOctaveShiftGlyph(Change.Item);
        var octaveShiftGraphic = GetMusicFontGraphic(Change, octaveShiftText, false, 1f, sheetMusicGraphicAssets.norfolkSpecialIIStd);
        SetStaticColor(octaveShiftGraphic, UnityEngine.Color.black);
        octaveShiftGraphic.SetX( x );
        octaveShiftGraphic.SetY( y );
    }

    /// <summary>
    /// Chord text at twice the note-name font size, tagged with the harmony event so it is released
    /// when its measure's elements are.
    /// </summary>
    private void DrawChordLabel([NotNull] HarmonyEvent harmonyEvent, [NotNull] Staff staff, float x, float y, Color color)
    {
        var graphic = graphicsPool.GetText(staff.ScrollingStaffContentTransform, sheetMusicGraphicAssets.noteNameFont, (int)(staff.NoteNameFontSize*2) );
        graphic.SetX(x);
        graphic.SetY(y);

        var chordText = harmonyEvent.Item.GetDisplayString();
        graphic.SetText( chordText );
        graphic.RenderedObject = harmonyEvent;
        SetStaticColor(graphic, color);
    }

    /// <summary>
    /// Places a rehearsal mark above everything drawn for the measure: 3 steps over the highest
    /// graphic y and at least 7 steps above the centre line, in half-transparent white. Example: 10
    /// px steps and a top graphic at 50 px give 80 px.
    /// </summary>
    private void DrawRehearsalMark([NotNull] Measure measure, float x)
    {
        var rehearsalMarkText = measure.RehearsalMark;
        if (string.IsNullOrEmpty(rehearsalMarkText))
        {
            return;
        }
        
        // Reset before scanning because the maximum is static and would otherwise carry over from
        // another measure.
        _measureMaxY = 0;
        ForEachMeasureGraphic(measure, MaxNotationGraphicY);

        var staff = staves[0];
        var y = _measureMaxY + staff.StepsToPixels(3);
        var harmonyMinHeightPosition = staff.StepsToPixels(7);
        y = Mathf.Max(y, harmonyMinHeightPosition);
        
        var graphic = graphicsPool.GetText(staff.ScrollingStaffContentTransform, sheetMusicGraphicAssets.noteNameFont, staff.NoteNameFontSize );
        graphic.SetX(x);
        graphic.SetY(y);

        var translucentColor = new Color(1f, 1f, 1f, 0.5f);
        SetStaticColor(graphic, translucentColor);
        
        graphic.SetText( rehearsalMarkText );
        graphic.RenderedObject = measure;
    }

    /// <summary>
    /// One bar line per active staff at the same x.
    /// </summary>
    private void DrawMeasureLines( float x, [NotNull] Measure measure )
    {
        for (var staffIndex = 0; staffIndex < activeStaffCount; ++staffIndex)
        {
            RenderMeasureLine( staves[staffIndex], measure, x );
        }
    }

    /// <summary>
    /// A bar line spans 8 steps, the height of five staff lines, is 0.2 steps wide but at least 1
    /// px, and is moved behind its siblings.
    /// </summary>
    private void RenderMeasureLine([NotNull] Staff staff, [NotNull] Measure measure, float x)
    {
        var measureLineGraphic = GetLine(staff.ScrollingStaffContentTransform);
        SetStaticColor(measureLineGraphic, staffLineColor);
        
        float measureHeight = staff.StepsToPixels(8);
        measureLineGraphic.SetHeight(measureHeight);
        float measureLineWidth = staff.StepsToPixels(0.2f);
        if (measureLineWidth < 1)
            measureLineWidth = 1;
        measureLineGraphic.SetWidth(measureLineWidth);
        measureLineGraphic.rectTransform.SetAsFirstSibling();
        measureLineGraphic.RenderedObject = measure;

        measureLineGraphic.SetPosition( x, 0 );
        measureLineGraphic.DefineAsNoteBlock( false );
    }
    
    /// <summary>
    /// Destroys every pooled object in use, forgets which measures are drawn, gives each staff a
    /// new scrolling content root and empties the ball paths, ready for ShowScore to fill them
    /// again.
    /// </summary>
    private void DestroyNotationObjects()
    {
        graphicsPool.DestroyAllUsedUnityGameObjects();
        previouslyRenderedMeasureRange = default(IntRange);
        currentlyRenderedMeasureRange = default(IntRange);

        for (var i = 0; i < staves.Count; i++)
        {
            staves[i].CreateScrollingContentRoot();
        }
        
        ResetBallPositionInterpolators();
    }

    /// <summary>
    /// The note's staff number indexes staves directly.
    /// </summary>
    [Pure]
    private Staff GetStaff([NotNull] IStaffIndexable indexable)
    {
        return staves[indexable.Staff];
    }

    /// <summary>
    /// Negative finger values and a missing fingering map to finger 0; alpha is set to 1 whatever
    /// KeyboardFingerColor returns.
    /// </summary>
    [Pure]
    private Color GetColorForPianoFinger([CanBeNull] Fingering? fingering)
    {
        sbyte finger = 0;
        if (fingering != null)
        {
            finger = (sbyte)fingering.Value;

            if (finger < 0)
            {
                finger = 0;
            }
        }

        var noteColor = KeyboardFingerColor.FingeredPianoNoteColor(finger);
        noteColor.a = 1f;
        return noteColor;
    }

    /// <summary>
    /// Beams of the first note that has any; null when no note in the group is beamed.
    /// </summary>
    [Pure]
    [CanBeNull]
    private static Beam[] GetNoteGroupBeams([NotNull] List<Note> noteGroup)
    {
        for ( int noteIndex = 0; noteIndex < noteGroup.Count; ++noteIndex )
        {
            if ( noteGroup[noteIndex].Beams != null )
            {
                return noteGroup[noteIndex].Beams;
            }
        }
        return null;
    }

    /// <summary>
    /// Ties go on the stem-up side unless the note's stem is down, or it has a double stem and the
    /// tied note's stem is down.
    /// </summary>
    [Pure]
    private static bool ShouldUseStemUpTie([NotNull] Note note, [NotNull] Tie tie)
    {
        bool useStemUpTie = true;
        if (note.NoteStem == StemValue.Down)
        {
            useStemUpTie = false;
        }
        else if (note.NoteStem == StemValue.Double && tie.TiedNote.NoteStem == StemValue.Down)
        {
            useStemUpTie = false;
        }

        return useStemUpTie;
    }

    /// <summary>
    /// Tuplet number position relative to the note: for pitched notes, the larger of the stem
    /// height and the default plus 1.5 steps above an up stem (moved one head width right) or below
    /// otherwise; for rests, half a head right and 2.5 steps up.
    /// </summary>
    [Pure]
    private Vector2 GetTimeModificatorPosition(Note note, float stemHeightInSteps, float noteYpos)
    {
        Vector2 modifierPosition = Vector2.zero;
        var staff = GetStaff( note );

        if (note.NotePitch != null)
        {
            var stepCount = stemHeightInSteps;
            if (stepCount < BeamAndStemHelpers.DefaultStemHeightSteps)
            {
                stepCount = BeamAndStemHelpers.DefaultStemHeightSteps;
            }
            var verticalPaddingForModifier = staff.StepsToPixels(stepCount + 1.5f);

            modifierPosition.y = noteYpos + verticalPaddingForModifier;

            if (note.NoteStem == StemValue.Up)
            {
                modifierPosition.x = GetNoteHeadWidthInPixels(note);
            }
            else
            {
                modifierPosition.y = noteYpos - verticalPaddingForModifier;
            }
        }
        else
        {
            modifierPosition.x = GetNoteHeadWidthInPixels(note) * 0.5f;
            modifierPosition.y = noteYpos + staff.StepsToPixels(NormalNoteHeadWidthPerPitchStep);
        }

        return modifierPosition;
    }
    
    /// <summary>
    /// Black unless finger colours are on and the note is pitched; voice uses its own colour, other
    /// instruments the finger colour.
    /// </summary>
    [Pure]
    private Color GetNoteHeadColor([NotNull] Note note)
    {
        if (!ShowFingerColorsOnNoteHeads)
        {
            return Color.black;
        }
        
        if (note.NotePitch == null)
        {
            return Color.black;
        }

        if ( ProfileManager.CurrentInstrument == Instrument.Voice )
        {
            return KeyboardFingerColor.VoiceNoteColor();
        }
        
        return GetColorForPianoFinger(note.Finger);
    }
    
    /// <summary>
    /// Draws one staff of a measure. Notes of that staff are grouped by onset tick, stem heights
    /// are worked out across all groups, and each group gets its stem or beams before its notes'
    /// heads, tuplet numbers, ties, blocks, accidentals, dots and names. Ledger lines are drawn per
    /// group from its outermost steps. Harmony events of the staff, sorted by onset, are taken in
    /// order and advance only when a group's first note shares their onset tick.
    /// </summary>
    private void RenderMeasureContent( [NotNull] Measure measure, int stuffIndex )
    {
        measure.GetElements(tempNoteList);
        var notesInTargetStaff = MusicScore.Utilities.SelectBelongingToStaff( tempNoteList, stuffIndex ).ToList();

        var noteGroupsInMeasure = MusicScore.Utilities.GroupWithSameOnsetTicks(notesInTargetStaff);

        var harmonyEvents = measure.MeasureElements.OfType<HarmonyEvent>().ToList();
    
        var harmonyEventsInBlock = MusicScore.Utilities.SelectBelongingToStaff( harmonyEvents, stuffIndex ).ToList();
        harmonyEventsInBlock.SortByOnsetTick();

        int harmonyIndex = 0;
    
        DrawOctaveShiftsForMeasure( measure, stuffIndex );
        
        var currentStaff = staves[stuffIndex];
        
        var stemHeightsInGroups = BeamAndStemHelpers.CalculateStemHeightSteps(noteGroupsInMeasure);
        
        for (int groupIndex = 0; groupIndex < noteGroupsInMeasure.Count; groupIndex++)
        {
            var noteGroup = noteGroupsInMeasure[groupIndex];
            
            var stemHeightInSteps = stemHeightsInGroups[groupIndex];
            
            int furthestStepFromCenterLineAbove;
            int furthestStepFromCenterLineBelow;
            
            var doNotesNeedRedrawnStems = MusicScore.BeamAndStemHelpers.DoNotesNeedRedrawnStems(noteGroup, out furthestStepFromCenterLineBelow, out furthestStepFromCenterLineAbove);
            DrawStemsAndFlagsForNoteGroup(doNotesNeedRedrawnStems, noteGroupsInMeasure, groupIndex, currentStaff, stemHeightInSteps, furthestStepFromCenterLineBelow, furthestStepFromCenterLineAbove);
            
            for (int noteInGroupIndex = 0; noteInGroupIndex < noteGroup.Count; noteInGroupIndex++)
            {
                var note = noteGroup[noteInGroupIndex];

                // A separately drawn group stem, or stems switched off, means heads use the
                // stemless glyph so no stem is drawn twice.
                var drawStemsMonopolically = doNotesNeedRedrawnStems || !DrawStems;
                DrawNoteHead(note, drawStemsMonopolically);

                DrawTimeModifier(note, stemHeightInSteps);
                DrawTies(note, noteGroupsInMeasure, groupIndex);
                DrawNoteBlock(note);
                DrawAccidental(note);
                DrawDots(note);
                DrawNoteName(note);
            }

            var jointNoteForGroup = GetJointNoteForGroup(noteGroup);

            DrawLedgerLines(jointNoteForGroup, furthestStepFromCenterLineBelow, furthestStepFromCenterLineAbove);

            // Try to draw the mid-measure harmony
            if (harmonyIndex < harmonyEventsInBlock.Count)
            {
                var harmony = harmonyEventsInBlock[harmonyIndex];
                if (jointNoteForGroup.OnsetTick == harmony.OnsetTick)
                {
                    var stemUp = jointNoteForGroup.NoteStem != null && jointNoteForGroup.NoteStem == StemValue.Up;
                    RenderHarmonyEvent(harmony, furthestStepFromCenterLineBelow, furthestStepFromCenterLineAbove, stemUp, stemHeightInSteps, currentStaff);
                    harmonyIndex++;
                }
            }
        }
    }

    /// <summary>
    /// Note x on the note mapper, optionally moved by a number of steps on the note's staff.
    /// </summary>
    [Pure]
    private float GetNoteXPosition([NotNull] Note note, float additionalOffsetInSteps = 0)
    {
        float x = GetMeasureTickableXPosition( note );

        if (additionalOffsetInSteps != 0)
        {
            Staff staff = GetStaff( note );
            var offset = staff.StepsToPixels(additionalOffsetInSteps);
            x += offset;
        }

        return x;
    }

    private float GetMeasureTickableXPosition( [NotNull] MeasureTickable measureTickable )
    {
        var positionInPixels = timeTopositionMapper.GetPosition( measureTickable.AudioOnset );
        return positionInPixels;
    }

    /// <summary>
    /// Draws a clef change inside a measure. A change at tick 0 is skipped since the staff-start
    /// clef covers it. A change at the measure end moves to the next measure's bar line when that
    /// line is known. The glyph is drawn at 0.8 size, right-aligned half a step left of x.
    /// </summary>
    private void DrawClefChangeEvent( [NotNull] MusicChangeEvent<Clef> ChangeEvent, int rolledOutMeasureIndex )
    {
        if ( ChangeEvent.OnsetTick == 0 )
        {
            // Don't draw a clef change event when ir existing clef just after the first tick.
            return;
        }

        var x = GetMeasureTickableXPosition( ChangeEvent );
        if ( ChangeEvent.OnsetTick == ChangeEvent.ParentMeasure.DurationInTicks && rolledOutMeasureIndex < loadedMeasureRange.End )
        {
            // Draw clef at the beginning of the next measure since clef change event is at the end of the measure.
            var nextMeasureStartPosition = 0f;
            var foundPosition = TryGetMeasureLinePositionForRolledOutMeasureIndex(rolledOutMeasureIndex+1, out nextMeasureStartPosition);

            if(foundPosition)
            {
                x = nextMeasureStartPosition;
            }
        }

        var glyphName = MusicalScoreGlyphs.GetClefWithOctaveChangeGlyph(ChangeEvent.Item);
        var clefGraphic = GetMusicFontGraphic(ChangeEvent, glyphName, false, 0.8f, sheetMusicGraphicAssets.norfolkSpecialIIStd);
        SetStaticColor(clefGraphic, UnityEngine.Color.black);

        var staff = GetStaff( ChangeEvent );
        clefGraphic.GetComponent<Text>().alignment = TextAnchor.MiddleRight;
        clefGraphic.SetX(x - staff.StepsToPixels(0.5f));
        clefGraphic.SetY(staff.GetClefYOnStaff(ChangeEvent.Item, 0.4f));
    }

    /// <summary>
    /// Chord label height in steps: one above the top note, or at the stem tip for up stems with
    /// note heads shown, not below the top staff line, then raised 2.5 more steps.
    /// </summary>
    private void RenderHarmonyEvent( 
        [NotNull] HarmonyEvent update, 
        int bottomStepCount, 
        int topStepCount,
        bool stemsAreUp,
        float stemHeightInSteps,
        [NotNull] Staff staff )
    {
        float verticalStepPosition = topStepCount + 1;

        if ( stemsAreUp && DrawNoteHeads )
        {
            verticalStepPosition = GetStemTipPositionInSteps(stemsAreUp, stemHeightInSteps, bottomStepCount, topStepCount);
        }

        verticalStepPosition = Math.Max(verticalStepPosition, (float) BeamAndStemHelpers.StepCountFromStaffCenterLineToLastLine);
        
        float y = staff.StepsToPixels(verticalStepPosition + NormalNoteHeadWidthPerPitchStep);

        var x = timeTopositionMapper.GetPosition(update.AudioOnset);

        DrawChordLabel(update, staff, x, y, Color.white);
    }

    /// <summary>
    /// Upward shifts sit at the default stem height above the centre line, downward ones 3 steps
    /// further below its negative, and other types at 0.
    /// </summary>
    [Pure]
    private static float GetOctaveShiftVerticalPositionInSteps( OctaveShift octaveShift )
    {
        if (octaveShift.Type == UpDownStopContinue.Up)
        {
            return BeamAndStemHelpers.DefaultStemHeightSteps;
        }

        if (octaveShift.Type == UpDownStopContinue.Down)
        {
            return - BeamAndStemHelpers.DefaultStemHeightSteps - 3; // 3 steps to make sure there is place for the label
        }

        return 0f;
    }

    /// <summary>
    /// Draws the octave-shift events of this staff in the measure. When there are none but a shift
    /// is already active at tick 0, a bracket spans the whole measure from its earliest onset to
    /// its latest end.
    /// </summary>
    private void DrawOctaveShiftsForMeasure(Measure measure, int staffIndex)
    {
        var octaveShiftsInMeasure = measure.MeasureElements.OfType<MusicChangeEvent<OctaveShift>>().ToList();
        var octaveShiftInBlock = MusicScore.Utilities.SelectBelongingToStaff( octaveShiftsInMeasure, staffIndex );

        foreach ( var octaveShift in octaveShiftInBlock )
        {
            RenderOctaveShift( octaveShift );
        }

        var currentStaff = staves[staffIndex];
        if ( ! octaveShiftInBlock.Any() )
        {
            var shiftAvailableForWholeMeasure = measure.GetActiveOctaveShiftAtTick(0, staffIndex);

            if ( shiftAvailableForWholeMeasure != null )
            {
                var pos = GetOctaveShiftVerticalPositionInSteps( shiftAvailableForWholeMeasure );

                TimeSpan beginningTimeFromSongModel = measure.MeasureElements.Min(t => t.AudioOnset);
                float x1 = timeTopositionMapper.GetPosition( beginningTimeFromSongModel );

                TimeSpan endTimeFromSongModel = measure.MeasureElements.Max(t => t.AudioEnd);
                float x2 = timeTopositionMapper.GetPosition( endTimeFromSongModel );

                float bracketPos = GetOctaveShiftBracketVerticalPositionInSteps( pos );

                float lineWidth = GetStemLineWidth(currentStaff.VerticalPixelsPerStep);
                DrawOctaveShiftRangeBracket( x1, x2, currentStaff.StepsToPixels( bracketPos ), lineWidth, currentStaff, measure );
            }
        }
    }

    [Pure]
    private static float GetOctaveShiftEventVerticalPositionInSteps(MusicChangeEvent<OctaveShift> octaveShiftEvent)
    {
        float pos = GetOctaveShiftVerticalPositionInSteps( octaveShiftEvent.Item );
        bool isOctaveShiftEndEvent = octaveShiftEvent.Item.Type == UpDownStopContinue.Stop;
        if (isOctaveShiftEndEvent)
        {
            // The octave shift event marking the end does not have direction explicitly.
            // We must infer it from the previous octave shift event
            var octaveShiftHavingTheCurrentRangeActive = octaveShiftEvent.ParentMeasure.GetActiveOctaveShiftAtTick(
                octaveShiftEvent.OnsetTick - 1, octaveShiftEvent.Staff);

            pos = GetOctaveShiftVerticalPositionInSteps( octaveShiftHavingTheCurrentRangeActive );
        }
        return pos;
    }

    /// <summary>
    /// Brackets above the staff sit 2 steps higher than their label position; brackets below stay
    /// at it. Example: a label at 7 steps puts the bracket at 9.
    /// </summary>
    [Pure]
    private static float GetOctaveShiftBracketVerticalPositionInSteps(float octaveShiftVerticalPositionInSteps)
    {
        float pos = ( octaveShiftVerticalPositionInSteps > 0 ? 2f : 0f );
        pos += octaveShiftVerticalPositionInSteps;
        return pos;
    }

    /// <summary>
    /// Handles rendering of an octave shift event, since it
    /// may be an env of range, change of a range
    /// or the beginning of a new octave shift range.
    /// </summary>
    private void RenderOctaveShift([NotNull] MusicChangeEvent<OctaveShift> Change)
    {
        // A stop draws a short vertical hook at its x; if no shift started earlier in the same
        // measure, a bracket is drawn from the measure's first onset to the stop. A start draws
        // the label and a bracket from just after the label to the next stop on the same staff in
        // this measure, or to the measure's latest end.
        var octaveShiftVerticalPositionInSteps = GetOctaveShiftEventVerticalPositionInSteps(Change);
        var staff = GetStaff( Change );
        float y = staff.StepsToPixels(octaveShiftVerticalPositionInSteps);
        float x = timeTopositionMapper.GetPosition( Change.AudioOnset );

        var bracketPosInSteps = GetOctaveShiftBracketVerticalPositionInSteps(octaveShiftVerticalPositionInSteps);
        var octaveShiftBracketVerticalPosition = staff.StepsToPixels(bracketPosInSteps);
        float lineWidth = GetStemLineWidth(staff.VerticalPixelsPerStep);

        var rangeIsTurnedOff = Change.Item.Type == UpDownStopContinue.Stop;
        if ( rangeIsTurnedOff )
        {
            var verticalBracketLineGraphic = GetLine(staff.ScrollingStaffContentTransform);
            SetStaticColor( verticalBracketLineGraphic, UnityEngine.Color.black );
            verticalBracketLineGraphic.RenderedObject = Change;
            verticalBracketLineGraphic.SetHeight( staff.StepsToPixels( OctaveShiftBracketEndLineHeightInSteps ) );
            verticalBracketLineGraphic.SetWidth( lineWidth );
            verticalBracketLineGraphic.SetPivotY( 0 );
            verticalBracketLineGraphic.SetX( x );
            verticalBracketLineGraphic.SetY( y );

            var gotRangeInActivation = ((Measure)Change.ParentMeasure).GetLatestChangeEventAtTick<OctaveShift>(Change.OnsetTick - 1, Change.Staff);

            if(gotRangeInActivation == null)
            {
                // octaveShiftStopMeasure not yet rolled out in renderer but
                // continued from the previous measure.
                // Render the octave shift from the beginning of the measure, where it is active.
                

                TimeSpan beginningTimeFromSongModel = Change.ParentMeasure.MeasureElements.Min(t => t.AudioOnset);
                float x1 = timeTopositionMapper.GetPosition( beginningTimeFromSongModel );

                DrawOctaveShiftRangeBracket( x1, x, octaveShiftBracketVerticalPosition, lineWidth, staff, Change );
            }
        }
        else
        {
            DrawOctaveShiftLabel( Change, x, y);

            var eventsInMeasure = ((Measure)Change.ParentMeasure).MeasureElements.OfType<MusicChangeEvent<OctaveShift>>();
            var cancelEvent = eventsInMeasure.FirstOrDefault(cea => cea.OnsetTick > Change.OnsetTick && cea.Staff == Change.Staff && cea.Item.Type == UpDownStopContinue.Stop);
            var x2 = TimeSpan.Zero;
            if ( cancelEvent != null )
            {
                x2 = cancelEvent.AudioOnset;
            }
            else
            {
                x2 = Change.ParentMeasure.MeasureElements.Max(t => t.AudioEnd);
            }

            var xPosition = timeTopositionMapper.GetPosition( x2 );

            // Room left for the label before the bracket starts: 3 steps below the staff, 7 above,
            // plus 3 for a 15 label. Example: 10 px steps and an upward 15 shift start the bracket
            // 100 px after x.
            var yOffsetInSteps = (octaveShiftVerticalPositionInSteps < 0) ? 3 : OctaveShiftBracketEndLineHeightInSteps + 5;

            if ( Change.Item.Size == "15" )
            {
                yOffsetInSteps += 3;
            }

            var labelWidth = GetStaff( Change ).StepsToPixels( yOffsetInSteps );
            var vLabelLinePosition = x + labelWidth;
            
            DrawOctaveShiftRangeBracket( vLabelLinePosition, xPosition, octaveShiftBracketVerticalPosition, lineWidth, staff, Change );
        }
    }

    /// <summary>
    /// Horizontal bracket with its pivot at the left end, from x1 to x2 plus half a line width so
    /// it reaches over a vertical hook at x2.
    /// </summary>
    private void DrawOctaveShiftRangeBracket(float x1, float x2, float octaveShiftBracketVerticalPosition, float lineWidth, [NotNull] Staff staff, [NotNull] object renderedObject)
    {
        var horizontalBracketLineGraphic = GetLine(staff.ScrollingStaffContentTransform);
        SetStaticColor( horizontalBracketLineGraphic, UnityEngine.Color.black );
        horizontalBracketLineGraphic.RenderedObject = renderedObject;
        horizontalBracketLineGraphic.SetX( x1 );
        horizontalBracketLineGraphic.SetY( octaveShiftBracketVerticalPosition );
        horizontalBracketLineGraphic.SetPivotX( 0 );
        horizontalBracketLineGraphic.SetWidth( x2 - x1 + 0.5f * lineWidth);
        horizontalBracketLineGraphic.SetHeight( lineWidth );
    }

    /// <summary>
    /// Stem tip in steps from the centre line: start at the outermost note opposite the stem and
    /// add the height upward or downward. Example: up stem, lowest note at -3, height 7 gives 4.
    /// </summary>
    [Pure]
    private static float GetStemTipPositionInSteps(bool stemsAreUp, float stemHeightInSteps, int furthestStepFromCenterLineBelow, int furthestStepFromCenterLineAbove)
    {
        var stemStartY = GetStemStartPositionInSteps(stemsAreUp, furthestStepFromCenterLineBelow, furthestStepFromCenterLineAbove);

        var stemHeightWithDirection = stemsAreUp ? stemHeightInSteps : -stemHeightInSteps;

        return stemStartY + stemHeightWithDirection;
    }

    [Pure]
    private static int GetStemStartPositionInSteps(bool stemsAreUp, int furthestStepFromCenterLineBelow, int furthestStepFromCenterLineAbove)
    {
        return stemsAreUp ? furthestStepFromCenterLineBelow : furthestStepFromCenterLineAbove;
    }

    /// <summary>
    /// Draws the group's shared stem and its flag or beams, only when the group needs its own stem,
    /// stems and heads are both shown, and the group has a pitched joint note. Without beams a flag
    /// glyph goes at the stem tip; with beams each beam level spans from the previous pitched
    /// group's onset to this note.
    /// </summary>
    private void DrawStemsAndFlagsForNoteGroup( 
        bool stemIsDrawnForGroup, 
        [NotNull] List<List<Note>> noteGroups, 
        int noteGroupIndex, 
        [NotNull] Staff staff, 
        float stemHeightInSteps, 
        int furthestStepFromCenterLineBelow, 
        int furthestStepFromCenterLineAbove)
    {
        var noteGroup = noteGroups[noteGroupIndex];
        
        var jointNoteForGroup = BeamAndStemHelpers.GetPitchedJointNoteForGroup( noteGroup );

        if ( !(stemIsDrawnForGroup && DrawStems && DrawNoteHeads && jointNoteForGroup != null) )
        {
            return;
        }
        
        var stemsAreUp = jointNoteForGroup.NoteStem != null && jointNoteForGroup.NoteStem == StemValue.Up;

        // Create start point of stem based on just the first note
        var stemLine = DrawStemLine(jointNoteForGroup);
        
        // Set vertical stem starting relative to current staff.
        stemLine.SetY( staff.StepsToPixels( GetStemStartPositionInSteps(stemsAreUp, furthestStepFromCenterLineBelow, furthestStepFromCenterLineAbove) ) );
        // Extend stem above/below center line to account for note heads for other notes.
        var stemHeight = staff.StepsToPixels(stemHeightInSteps);
        stemLine.SetHeight( stemHeight );
        
        var beams = GetNoteGroupBeams(noteGroup);
        if (beams == null)
        {
            var flagGlyph = MusicalScoreGlyphs.GetFlagGlyph(jointNoteForGroup);
            if (!string.IsNullOrEmpty(flagGlyph))
            {
                var flag = GetMusicFontGraphic(jointNoteForGroup, flagGlyph, false);
                SetStaticColor(flag, Color.black);
                flag.rectTransform.pivot = new Vector2(0, 0.5f);
                // Flag offset from the stem tip: 0.9 steps down for up stems, 1.8 steps up for
                // down stems, with its left edge half a stem width left of the stem line.
                Vector2 flagPosition = stemLine.rectTransform.localPosition;
                flagPosition.y += stemsAreUp ? stemHeight : -stemHeight;
                flagPosition.y += staff.StepsToPixels(stemsAreUp ? -0.9f : 1.8f);
                flagPosition.x = stemLine.GetX() - 0.5f * GetStemLineWidth(staff.VerticalPixelsPerStep);
                flag.SetPosition(flagPosition);
            }
        }
        else
        {
            // Create a beam. Measurements for the beam length are calculated from the first to last note, disregarding notes in between.
            float endY = stemLine.GetY() + (stemsAreUp ? stemHeight : -stemHeight);
            // Beam length is the distance from the previous pitched group's onset to this note, or
            // zero when there is no such group.
            var xPositionFirst = GetNoteXPosition( jointNoteForGroup );
            var previousNoteGroupIndex = BeamAndStemHelpers.FindPreviousNoteGroupWithPitches( noteGroups, noteGroupIndex - 1 );
            if ( previousNoteGroupIndex != null )
            {
                var previousNote = noteGroups[previousNoteGroupIndex.Value].First();
                xPositionFirst = timeTopositionMapper.GetPosition(previousNote.AudioOnset);
            }

            var borderLength = (GetNoteXPosition(jointNoteForGroup) - xPositionFirst);
            // For each available beam for the note, create a beam
            
            for (var i = 0; i < beams.Length; i++)
            {
                var beam = beams[i];
                CreateBeam( jointNoteForGroup, beam, i + 1, stemsAreUp, endY, borderLength);
            }
        }
    }

    /// <summary>
    /// The first note stands for the group in ledger lines and harmony matching.
    /// </summary>
    [Pure]
    private static Note GetJointNoteForGroup([NotNull] IEnumerable<Note> noteGroup)
    {
        return noteGroup.First();
    }

    /// <summary>
    /// Glyph with or without a stem as the caller decides; x comes from the note mapper and y from
    /// the staff, using the rest height for rests.
    /// </summary>
    private void DrawNoteHead(Note note, bool useStemlessGlyph )
    {
        if ( !DrawNoteHeads )
        {
            return;
        }

        var glyphName = useStemlessGlyph ? MusicalScoreGlyphs.GetNoteHeadOrRestGlyph(note) : MusicalScoreGlyphs.GetNoteOrRestGlyph(note);
        var noteHeadGraphic = GetMusicFontGraphic(note, glyphName);

        noteHeadGraphic.SetX( GetNoteXPosition(note) );

        float y = GetNoteHeadVerticalPosition(note);

        noteHeadGraphic.SetY( y );
        noteHeadGraphic.DefineAsNoteBlock( false );
    }

    /// <summary>
    /// Accidental is moved by its glyph-specific step offset from the note x and drawn at the
    /// head's height.
    /// </summary>
    private void DrawAccidental( Note note )
    {
        if ( !DrawNoteHeads || note.NotePitch == null || note.NoteAccidental == null )
        {
            return;
        }

        var glyphName = MusicalScoreGlyphs.GetAccidentalGlyph(note.NoteAccidental.Value);
        var accidentalGraphic = GetMusicFontGraphic(note, glyphName);

        accidentalGraphic.SetX( GetNoteXPosition(note, MusicalScoreGlyphs.GetAccidentalOffset(note.NoteAccidental.Value) ));
        accidentalGraphic.SetY( GetStaff(note).GetNoteHeadVerticalPosition(note) );
        accidentalGraphic.DefineAsNoteBlock( false );
    }

    /// <summary>
    /// Dots sit 2.8 steps right of the note. A head an even number of steps from the centre line
    /// (on a line) moves them up half a step; an odd count moves them down half a step. Rests count
    /// as step 0.
    /// </summary>
    private void DrawDots( Note note )
    {
        if ( !DrawNoteHeads || note.GraphicDuration.DotCount == 0 )
        {
            return;
        }

        var dotGlyph = GetDotString(note.GraphicDuration.DotCount);
        var dotsGraphic = GetMusicFontGraphic(note, dotGlyph);

        dotsGraphic.SetX( GetNoteXPosition(note, 2.8f ));

        var staff = GetStaff( note );
        var steps = note.Rest ? 0 : note.NotePitch.StepDifferenceTo( staff.CenterStaffLinePitch );
        var even = steps % 2 == 0;
        var fix = staff.StepsToPixels(even ? 0.5f : -0.5f);
        var vertical = note.Rest ? staff.GetRestVerticalPosition() : staff.GetNoteHeadVerticalPosition(note);
        dotsGraphic.SetY( vertical + fix );
        dotsGraphic.DefineAsNoteBlock( false );
    }

    /// <summary>
    /// Tuplet number, shown as the actual-notes count at 0.4 size; skipped for notes marked Chord
    /// so a chord shows it once.
    /// </summary>
    private void DrawTimeModifier( Note note, float stemHeightInSteps)
    {
        if ( !DrawNoteHeads )
        {
            return;
        }

        if ( note.GraphicDuration.TimeModifier == null ||  note.Chord)
        {
            return;
        }

        var modifierText = note.GraphicDuration.TimeModifier.ActualNotes.ToString();
        var modifierGraphic = GetMusicFontGraphic(note, modifierText, false, 0.4f);
        var textComponent = modifierGraphic.GetGraphic<Text>();
        textComponent.alignment = TextAnchor.MiddleCenter;
        SetStaticColor(modifierGraphic, Color.black);

        var verticalNotePosition = GetNoteHeadVerticalPosition(note);
        var modifierPosition = GetTimeModificatorPosition(note, stemHeightInSteps, verticalNotePosition);
        modifierPosition.x += GetNoteXPosition(note);
        
        modifierGraphic.SetPosition(modifierPosition);
        modifierGraphic.DefineAsNoteBlock( false );
    }

    /// <summary>
    /// Creates a stem line at the note's stem x with y 0; the caller sets y and height. The pivot
    /// at the bottom for up stems and at the top for down stems makes the height grow away from the
    /// heads.
    /// </summary>
    [Pure]
    private NotationGraphic DrawStemLine(Note note)
    {
        var staff = GetStaff( note );
        
        var stemLine = GetLine(staff.ScrollingStaffContentTransform);
        SetStaticColor(stemLine, Color.black);
        var stemsAreUp = note.NoteStem != null && note.NoteStem == StemValue.Up;
        stemLine.RenderedObject = note;

        float lineWidth = GetStemLineWidth(staff.VerticalPixelsPerStep);
        stemLine.SetWidth( lineWidth );
        stemLine.SetX(GetNoteXPosition(note) + GetStemLineXPositionOffset(note));
        // Note that the stem height is set after calculating stemHeightInSteps
        stemLine.SetY(0);
        stemLine.rectTransform.pivot = new Vector2(0.5f, stemsAreUp ? 0 : 1);
        stemLine.rectTransform.SetAsFirstSibling();
        return stemLine;
    }
    
    /// <summary>
    /// Draws each starting tie whose tied note is known. A tied note whose onset tick is not after
    /// this note's ends the tie at the end of the measure's last group; otherwise the tie ends at
    /// the next group's onset.
    /// </summary>
    private void DrawTies(Note note, [NotNull] List<List<Note>> noteGroups, int noteGroupIndex)
    {
        if (!DrawNoteHeads || note.Ties == null)
        {
            return;
        }
        
        var staff = GetStaff( note );
        
        var baseYPosition = GetNoteHeadVerticalPosition(note);
		
        foreach (var tie in note.Ties)
        {
            if (tie.Type != StartStop.Start)
            {
                continue;
            }

            if ( tie.TiedNote == null )
            {
                // Tied notes is not included in the same measure, so the measure doesn't yet contain this information.
                continue;
            }
            
            bool stemUp = ShouldUseStemUpTie(note, tie);

            float position = baseYPosition;
            if (stemUp)
            {
                position -= staff.StepsToPixels(1.8f);
            }
            
            var tiedNoteIsInPast = tie.TiedNote.OnsetTick <= note.OnsetTick;
            float endPosition = GetNoteXPosition(note);
            if ( tiedNoteIsInPast )
            {
                endPosition = timeTopositionMapper.GetPosition(noteGroups.Last()[ 0 ].AudioEnd);
            }
            else if ( noteGroupIndex + 1 < noteGroups.Count )
            {
                endPosition = timeTopositionMapper.GetPosition(noteGroups[noteGroupIndex + 1][0].AudioOnset);
            }

            DrawTie( note, stemUp, position, endPosition );
        }
    }

    /// <summary>
    /// Tie image from the right edge of the note head to endPosition. Stem-up ties are rotated 180°
    /// about a right-edge pivot, so the flipped arc still extends to the right; its colour follows
    /// the note-head colour and can fade.
    /// </summary>
    [Pure]
    private NotationGraphic DrawTie(Note note, bool stemUp, float verticalPosition, float endPosition)
    {
        var staff = GetStaff( note );

        var tieGraphic = graphicsPool.GetImage(staff.ScrollingStaffContentTransform, sheetMusicGraphicAssets.tieSprite, UnityEngine.UI.Image.Type.Simple);
        tieGraphic.RenderedObject = note;
        
        var x = timeTopositionMapper.GetPosition(note.AudioOnset) + GetNoteHeadWidthInPixels(note);
        tieGraphic.SetX(x);
        tieGraphic.SetY(verticalPosition);
        tieGraphic.rectTransform.localEulerAngles = new Vector3( 0, 0, stemUp ? 180 : 0 );
        tieGraphic.rectTransform.pivot = new Vector2(stemUp ? 1 : 0, 0);
        var width = endPosition - x;
        tieGraphic.SetWidth( width );
        tieGraphic.SetHeight(staff.VerticalPixelsPerStep);

        SetupFadeColoring( tieGraphic, GetNoteHeadColor( note ) );
        tieGraphic.DefineAsNoteBlock( false );
        return tieGraphic;
    }

    /// <summary>
    /// Name label only for pitched notes that start a sound, not tied continuations, placed 0.8
    /// steps right and 1 px above the pitch height.
    /// </summary>
    private void DrawNoteName(Note note)
    {
        if ( !ShowNoteNames || note.NotePitch == null)
        {
            return;
        }
        
        var onsettingNoteByTies = note.IsOnsettingNoteByTies();
        if (!onsettingNoteByTies)
        {
            return;
        }
        
        var staff = GetStaff( note );
        var noteNameGraphic = graphicsPool.GetText(staff.ScrollingStaffContentTransform,
                                                                    sheetMusicGraphicAssets.noteNameFont,
                                                                    staff.NoteNameFontSize);

        string noteName = note.NotePitch.GetNoteName();
        noteNameGraphic.SetText(noteName);

        SetStaticColor(noteNameGraphic, Color.white);
        noteNameGraphic.RenderedObject = note;

        // Note label vertically centered and to right of actual note
        var height = staff.GetPitchVerticalPosition( note ) + 1;
        noteNameGraphic.SetY( height );
        noteNameGraphic.SetX( GetNoteXPosition( note, 0.8f ) );
        noteNameGraphic.DefineAsNoteBlock( false );
    }

    /// <summary>
    /// Block-view rectangle from note onset to the end of its last tied note, 2 steps high, behind
    /// other graphics. For voice with funnels on and evaluator data present, a target funnel sized
    /// to the block is added as its child. Colour is the voice colour or the finger colour and can
    /// fade.
    /// </summary>
    private void DrawNoteBlock(Note note)
    {
        if ( !VisualizeNoteLengths )
        {
            return;
        }
        
        if (note.NotePitch == null)
        {
            return;
        }

        var staff = GetStaff( note );
        var noteBlockGraphic = graphicsPool.GetImage(staff.ScrollingStaffContentTransform, sheetMusicGraphicAssets.GetNoteBlockSprite(staff.VerticalPixelsPerStep), UnityEngine.UI.Image.Type.Sliced);
        noteBlockGraphic.rectTransform.SetAsFirstSibling();

        var startCoordinate = timeTopositionMapper.GetPosition(note.AudioOnset);
        noteBlockGraphic.SetX(startCoordinate);
        noteBlockGraphic.rectTransform.pivot = new Vector2( 0f, 0.5f ); 
        noteBlockGraphic.SetY(staff.GetPitchVerticalPosition(note));

        var lastTied = MusicScore.Utilities.FindLastTiedNote(note, true);
        var endCoordinate = timeTopositionMapper.GetPosition(lastTied.AudioEnd);
        noteBlockGraphic.SetWidth(endCoordinate - startCoordinate);
        noteBlockGraphic.SetHeight(staff.StepsToPixels(2));
        noteBlockGraphic.RenderedObject = note;
        
        if (ProfileManager.CurrentInstrument == Instrument.Voice && enableFunnels && note.EvaluatorData != null)
        {
            var funnel = Instantiate(targetFunnelRect, noteBlockGraphic.rectTransform.position, Quaternion.identity) as RectTransform;
            funnel.SetParent(noteBlockGraphic.rectTransform);
            funnel.localPosition = new Vector3(0f, 0f, 0f);
            funnel.localScale = new Vector3(1f, 1f, 1f);

            float noteBlockWidth = TransformExtentions.GetWidth(noteBlockGraphic.rectTransform);
            var evalData = note.EvaluatorData as List<Drasaren.WelEvaluator.FunnelPoint>;
            funnel.GetComponent<TargetFunnel>().CalculateMesh(noteBlockWidth, evalData, staff.StepsToPixels(1));
            funnel.GetComponent<TargetFunnel>().SetVisible(true);
            
        }
        
        var noteColor = ProfileManager.CurrentInstrument == Instrument.Voice ? KeyboardFingerColor.VoiceNoteColor() : GetColorForPianoFinger(note.Finger);

        SetupFadeColoring( noteBlockGraphic, noteColor );
        noteBlockGraphic.DefineAsNoteBlock( true );
    }

    /// <summary>
    /// Ledger line thickness copies the prototype staff's centre line.
    /// </summary>
    private NotationGraphic CreateLedgerLine(Transform parentTransform, float width)
    {
        var ledgerLineGraphic = GetLine(parentTransform);
        SetStaticColor( ledgerLineGraphic, staffLineColor );
        float lineWidth = staffPrototype.centerStaffLine.GetComponent<RectTransform>().sizeDelta.y;
        ledgerLineGraphic.SetHeight(lineWidth);

        ledgerLineGraphic.SetWidth( width );
        ledgerLineGraphic.rectTransform.SetAsFirstSibling();
        return ledgerLineGraphic;
    }

    /// <summary>
    /// Ledger lines every 2 steps starting at ±6, out to the outermost note on each side. Example:
    /// a top note 9 steps up gives lines at 6 and 8, a bottom note at -6 gives one at -6, and notes
    /// within ±5 get none.
    /// </summary>
    private void DrawLedgerLines( [NotNull] Note jointNote, int bottomStepCount, int topStepCount )
    {
        var noteHeadWidthInPixels = GetNoteHeadWidthInPixels(jointNote);
        float ledgerLength = 1.5f * noteHeadWidthInPixels;
        var xOffsetFromGroupBeginning = 0.5f * noteHeadWidthInPixels - 1;
        xOffsetFromGroupBeginning += GetNoteXPosition( jointNote );
        
        var staff = GetStaff( jointNote );
        for (int i = 6; i <= topStepCount; i += 2)
        {
            var ledgerLineGraphic = CreateLedgerLine(staff.ScrollingStaffContentTransform, ledgerLength);
            float verticalPosition = staff.StepsToPixels(i);

            ledgerLineGraphic.SetPosition( xOffsetFromGroupBeginning, verticalPosition );
            ledgerLineGraphic.RenderedObject = jointNote;
            ledgerLineGraphic.DefineAsNoteBlock( false );
        }

        for (int i = -6; i >= bottomStepCount; i -= 2)
        {
            var ledgerLineGraphic = CreateLedgerLine(staff.ScrollingStaffContentTransform, ledgerLength);
            float verticalPosition = staff.StepsToPixels(i);

            ledgerLineGraphic.SetPosition( xOffsetFromGroupBeginning, verticalPosition );
            ledgerLineGraphic.RenderedObject = jointNote;
            ledgerLineGraphic.DefineAsNoteBlock( false );
        }
    }

    /// <summary>
    /// Draws one beam level. Level n sits (n - 1) × 1.5 steps minus 1 px from the stem tip, toward
    /// the note heads. Full beams span the border length plus a stem width and end at the stem; a
    /// backward hook has the same anchor but a fixed 2-step length; a forward hook starts at the
    /// stem and runs right. Example: 10 px steps, level 2 gives an offset of 14 px.
    /// </summary>
    private void CreateBeam(Note note, Beam beamData, int beamNumber, bool stemUp, float upperY, float lowerX)
    {
        if (beamData.Value == BeamValue.NONE)
        {
            return;
        }

        var staff = GetStaff(note);
        var beamGraphic = GetLine(staff.ScrollingStaffContentTransform);
        SetStaticColor( beamGraphic, UnityEngine.Color.black );
        beamGraphic.RenderedObject = note;
        RectTransform beamRect = beamGraphic.rectTransform;

        // Space continuation beams in accordance with note type.
        var noteTypeDependentPositionOffset = staff.StepsToPixels( (beamNumber - 1) * 1.5f ) - 1;

        var stemOffsetWithinNoteGroup = GetStemLineXPositionOffset( note );
        
        if (stemUp)
        {
            noteTypeDependentPositionOffset = -noteTypeDependentPositionOffset;
        }

        var beamStartY = upperY + noteTypeDependentPositionOffset;

        beamRect.pivot = new Vector2(0, (stemUp ? 1f : 0));
        var stemWidth = GetStemLineWidth(staff.VerticalPixelsPerStep);
        float beamingLength = lowerX + stemWidth;
        // Hooks only get a short fixed length
        if (beamData.Value == BeamValue.BackwardHook || beamData.Value == BeamValue.ForwardHook)
        {
            beamingLength = staff.StepsToPixels(2);
        }

        var beamPosition = (Vector2)new Vector3(0, beamStartY);
        
        if (beamData.Value == BeamValue.ForwardHook)
        {
            // Beams heading towards the note need to be moved left by the stemWidth. (forward hook)
            beamPosition.x = stemOffsetWithinNoteGroup - 0.5f * stemWidth;
        }
        else if (beamData.Value == BeamValue.Begin || beamData.Value == BeamValue.Continue ||
                 beamData.Value == BeamValue.BackwardHook)
        {
            // Other beams extend from the stem to the left by the beaming length.
            beamPosition.x = stemOffsetWithinNoteGroup - beamingLength + 0.5f * stemWidth;
        }

        beamPosition.x += GetNoteXPosition(note);
        beamGraphic.SetPosition(beamPosition);
        beamGraphic.SetSize( new Vector2(beamingLength, staff.VerticalPixelsPerStep) );
    }

    /// <summary>
    /// Rests use the staff's rest height, pitched notes their head height.
    /// </summary>
    [Pure]
    private float GetNoteHeadVerticalPosition( [NotNull] Note note)
    {
        var staff = GetStaff( note );
        var vertical = note.Rest ? staff.GetRestVerticalPosition() : staff.GetNoteHeadVerticalPosition(note);
        return vertical;
    }

    /// <summary>
    /// One to three dots; any other count gives no text.
    /// </summary>
    [Pure]
    private static string GetDotString(int dotCount)
    {
        switch (dotCount)
        {
            case 1: return ".";
            case 2: return "..";
            case 3: return "...";
            default: return string.Empty;
        }
    }

    /// <summary>
    /// Used to setup things like dot colors which only need to be evaluated at GameObject instantiation.
    /// </summary>
    private void SetupNoteColoring( NotationGraphic notationGraphic )
    {
        // Only graphics that represent a note get colour handling: rests become fixed black,
        // pitched notes get their head colour, fading and an outline.
        var repreesentedNote = notationGraphic.GetRepresentedNoteIfAny();
        if ( repreesentedNote == null )
        {
            return; // No problem, since no repreesentedNote has been set for this one as it shouldn't be fading.
        }

        if ( repreesentedNote.NotePitch == null )
        {
            SetStaticColor( notationGraphic, Color.black );
        }
        else
        {
            notationGraphic.SetDefaultColor( GetNoteHeadColor( repreesentedNote ) );
            notationGraphic.SetToDefaultColor();
            notationGraphic.ColorFadingEnabled = true;
            notationGraphic.HasOutline = true;
        }
    }

    /// <summary>
    /// Fading colour, used for graphics the evaluator recolours.
    /// </summary>
    private static void SetupFadeColoring( NotationGraphic notationGraphic, UnityEngine.Color defaultColor )
    {
        notationGraphic.SetDefaultColor( defaultColor );
        notationGraphic.SetToDefaultColor();
        notationGraphic.ColorFadingEnabled = true;
    }

    /// <summary>
    /// Fixed colour: fading is switched off first, then the default colour is set and applied.
    /// </summary>
    private static void SetStaticColor( NotationGraphic notationGraphic, UnityEngine.Color defaultColor )
    {
        notationGraphic.ColorFadingEnabled = false;
        notationGraphic.SetDefaultColor( defaultColor );
        notationGraphic.SetToDefaultColor();
    }

    /// <summary>
    /// 3.5 steps wide for whole notes and longer, 2.5 otherwise.
    /// </summary>
    [Pure]
    private float GetNoteHeadWidthInPixels(Note note)
    {
        var isLongerOrEqualToDoubleWholeNote = BeamAndStemHelpers.IsGraphicDurationLongerOrEqualToWholeNote(note);
        float noteHeadWidthPerPitchStep = isLongerOrEqualToDoubleWholeNote ? WholeNoteHeadWidthPerPitchStep : NormalNoteHeadWidthPerPitchStep;
        Staff staff = GetStaff( note );
        return staff.StepsToPixels(noteHeadWidthPerPitchStep);
    }

    /// <summary>
    /// Up stems sit at the head's right edge, pulled in by 0.6 stem widths; other stems at the
    /// note's x.
    /// </summary>
    [Pure]
    private float GetStemLineXPositionOffset([NotNull] Note note)
    {
        var stemsAreUp = note.NoteStem != null && note.NoteStem == StemValue.Up;
        if (stemsAreUp)
        {
            var staff = GetStaff( note );
            return GetNoteHeadWidthInPixels(note) - 0.6f * GetStemLineWidth( staff.VerticalPixelsPerStep );
        }

        return 0;
    }

    /// <summary>
    /// A quarter of a step. Example: 10 px steps give 2.5 px.
    /// </summary>
    [Pure]
    private static float GetStemLineWidth(float stepSizeInPixels)
    {
        return stepSizeInPixels * 0.25f;
    }

    /*
     * Clears the Graphic and thus returns it completely to an ordinary Graphic which has been
     * just created for the pools. Does no destroying, however!
     */
    private static void ReleaseGraphicForReuse( [NotNull] NotationGraphic graphic )
    {
        // Marks the graphic free and moves it far below the view instead of disabling it. When the
        // current instrument is Voice, children named TargetFunnel(Clone) are destroyed first.
        graphic.CurrentlyUsed = false;
        
        var piano = ProfileManager.CurrentInstrument == Instrument.Voice;
        if (piano)
        {
            for (var i = graphic.rectTransform.childCount - 1; i >= 0; --i)
            {
                var child = graphic.rectTransform.GetChild(i);
                if (child.gameObject.name == "TargetFunnel(Clone)")
                {
                    Destroy(child.gameObject);
                    Destroy(child);
                }
            }
        }
        
        graphic.SetY( -10000 );
    }

    /// <summary>
    /// Raises the shared maximum to this graphic's y.
    /// </summary>
    private static void MaxNotationGraphicY( [NotNull] NotationGraphic graphic )
    {
        var y = graphic.GetY();
        if (y > _measureMaxY)
        {
            _measureMaxY = y;
        }

    }
    
    /// <summary>
    /// Lines, stems, beams and brackets all use the sliced smoothed-line sprite from the pool.
    /// </summary>
    [Pure]
    private NotationGraphic GetLine( [NotNull] Transform container )
    {
        return graphicsPool.GetImage(container, sheetMusicGraphicAssets.edgeSmoothedLine, UnityEngine.UI.Image.Type.Sliced);
    }
    
    /// <summary>
    /// Text graphic in the music font, or the given font, at the staff's music size times the
    /// multiplier, rounded. Example: size 40 × 0.8 gives 32. With noteColor set, graphics that
    /// represent a note get note colouring.
    /// </summary>
    [Pure]
    private NotationGraphic GetMusicFontGraphic( [NotNull] IStaffIndexable staffIndexable, [NotNull] string content, bool noteColor = true, float customFontSizeMultiplier = 1, [CanBeNull] Font font = null)
    {
        var staff = GetStaff( staffIndexable );
        var musicFontSize = (int) Math.Round( staff.MusicFontSize * customFontSizeMultiplier );
        var graphic = graphicsPool.GetText(staff.ScrollingStaffContentTransform, (font == null) ? sheetMusicGraphicAssets.musicFont : font, musicFontSize);
        graphic.RenderedObject = (object)staffIndexable;
        graphic.SetText( content );
        
        if ( noteColor )
        {
            SetupNoteColoring( graphic );
        }
        
        return graphic;
    }
    #endregion
}
