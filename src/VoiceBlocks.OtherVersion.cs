/*
 * Draws the sung part of an exercise as 3D note blocks on a lane that scrolls with playback. Each
 * frame, Update turns the playback time into lane positions. It then moves a range cursor over
 * events within 60 units either side of the camera, and the cursor reports events through Added
 * and Removed, which take blocks from a pool and return them. Each event's block is stored in its
 * ClientData, keyed by this view, and colouring, filling and transposing look it up there.
 * Evaluator streams recolour blocks and feed a pitch curve whose points are folded into the target
 * note's octave. Long instrumental gaps show a skip button, and an optional interactive video
 * plane follows status updates.
 */
using System;
using System.Collections.Generic;
using Zenject;
using DG.Tweening;
using BriroRio.Utilities.Extensions;
using UniRx;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Video;
using Drasaren.Vfx2;
using Drasaren.WelEvaluator;
using Shared;
using Utilities;
using Utilities.Extensions;
using Privaren;
using Privaren.Utilities;

/// <summary>
/// Implements the range cursor's observer, so the cursor can report events that enter and leave the
/// visible window.
/// </summary>
public class VoiceBlocks : MGPMBlocks, Privaren.Utilities.TimedRangeCursor<ExerciseEvent>.IObserver
{
	[SerializeField]
	private Measure3DBoundaries boundaries;
	[SerializeField]
	private PlaybackTimeTo3DVoicePositionMapper timeToPositionMapper;
	[SerializeField]
	private VoiceBeatGridObjects VoiceBeatGridRef;
	[SerializeField]
	private Transform pitchCurveTransform;
	[SerializeField]
	private PitchCurve pitchCurve;
	[SerializeField]
	private VoiceCameraController voiceCameraController;
	[SerializeField]
	private VideoPlayer videoPlayerPrefab;
	[SerializeField]
	private GameObjectPool voiceNoteGameObjectPool;
	/// <summary>
	/// Converted once in Start into instrumentalBreakSkipTime. Gaps longer than this between sung
	/// events can offer a skip button.
	/// </summary>
	[SerializeField]
	private float instrumentalBreakSkipThresholdSeconds;
	public static readonly float HalfNoteStepInCoordinates = 0.5f;

	private const int NumDisplayedNotes = 46;

	private Drasaren.WelEvaluator.VoiceEvaluator voiceEvaluator;
	/// <summary>
	/// Receives a copy of each emitted evaluation state, and the octave folding in
	/// HandleVoiceEvaluationChanged rewrites the points held here.
	/// </summary>
	private Drasaren.WelEvaluator.VoiceEvaluationState voiceEvaluationState = new Drasaren.WelEvaluator.VoiceEvaluationState();
	private GameObjectPoolGeneric<VoiceNote> voiceNotePool;

	private ExerciseAudioTrack exerciseAudioTrack;
	private VoiceNoteHelper voiceNoteHelper;
	private IExerciseEvaluationBuffer evaluationBuffer;
	private VideoPlayer videoPlayer;

	private ISynth synth;
	private GuideHelper guideHelper;
	private MainGameplayEvents mainGameplayEvents;

	/// <summary>
	/// First event at or after time zero. It is the octave target before singing starts, and the
	/// start of the song counts as the gap before it.
	/// </summary>
	private ExerciseEvent firstEvent;
	private bool isNoteEvaluationDisabled;
	/// <summary>
	/// Pushed into the static VoiceEvaluator.IgnoreOctave in Start. It also switches on pitch
	/// folding and the skip-button checks.
	/// </summary>
	private bool ignoreOctave = true;

	private TimeSpan instrumentalBreakSkipTime;
	/// <summary>
	/// A skip lands this far before the next event, and the skip button is withdrawn once playback
	/// comes within this distance of that event.
	/// </summary>
	private static readonly TimeSpan SkipTimeOffset = TimeSpan.FromSeconds(2);
	/// <summary>
	/// Event the skip button seeks to. It is null when the button targets the song end or is
	/// hidden.
	/// </summary>
	private ExerciseEvent skipToEvent;
	/// <summary>
	/// Set once no event remains ahead, so the hide branch in CheckDistanceBetweenEvents runs when
	/// an event ahead reappears, for example after seeking back.
	/// </summary>
	private bool atSongEnd;

	protected override System.Collections.ObjectModel.ReadOnlyCollection<ExerciseEvent> CurrentlyShowingEvents
	{
		get { return rangeCursor.CurrentData; }
	}

	private Privaren.Utilities.TimedRangeCursor<ExerciseEvent> rangeCursor;

	#region Initialize

	/// <summary>
	/// The pool is built with the container here, but its prototype and storage root are filled in
	/// only in Start, so it must not hand out blocks before Start runs.
	/// </summary>
	[Inject]
	public void Initialize(DiContainer container, Drasaren.WelEvaluator.VoiceEvaluator voiceEvaluator, ExerciseAudioTrack exerciseAudioTrack, VoiceNoteHelper voiceNoteHelper, GuideHelper guideHelper, MainGameplayEvents mainGameplayEvents)
    {
		this.voiceEvaluator = voiceEvaluator;
		this.exerciseAudioTrack = exerciseAudioTrack;
		this.voiceNoteHelper = voiceNoteHelper;
		this.guideHelper = guideHelper;
		this.mainGameplayEvents = mainGameplayEvents;
		this.voiceNotePool = new GameObjectPoolGeneric<VoiceNote>(container);
	}

	private void Awake()
    {
		// A recalculation of positions invalidates the ball trajectory. The subscription ends with
		// this component.
		timeToPositionMapper.PositionsRecalculated.Subscribe(_ => HandleOnPositionsRecalculated()).AddTo(this);
	}

	private void HandleOnPositionsRecalculated()
    {
		// The interpolator is created in Start. A recalculation before then is ignored, and Start
		// prepares the interpolator itself.
		if (BallPositionInterpolator != null)
        {
			PrepareBallPositionInterpolator(Args.IsBallBouncingBeforeSongDisabled, timeToPositionMapper);
		}
	}

	private void Start()
    {
		NoteFillingEnabled = true;
		instrumentalBreakSkipTime = TimeSpan.FromSeconds(instrumentalBreakSkipThresholdSeconds);
		// Half the x scale, so a scale of 0.8 gives a radius of 0.4.
		BallRadius = (0.5f * BallTransform.localScale.x);
		voiceNotePool.prototype = voiceNoteGameObjectPool.prototype;
		voiceNotePool.storageRoot = voiceNoteGameObjectPool.gameObject.transform;
		// From here on the generic pool is the only pool used.
		voiceNoteGameObjectPool = null;
		// Both subscriptions listen to the same stream. One recolours the block, and the other
		// handles partial filling for auto-pause.
		Subscriptions.Add(this.WhileShouldEvaluate(Wel.EventEvaluated)
			.Subscribe((EventSuccessAndTiming eventSuccessAndTiming) => HandleExerciseEventEvaluationsChanged(eventSuccessAndTiming)));
		Subscriptions.Add(this.WhileShouldEvaluate(Wel.EventEvaluated)
			.Subscribe((EventSuccessAndTiming eventSuccessAndTiming) => HandleNoteFillingWhileWaitingAutoPausedEvent(eventSuccessAndTiming)));
		// Wrong notes during auto-pause also reach the filler, so a partly held note can show its
		// accepted portion.
		Subscriptions.Add(this.WhileShouldEvaluate(Wel.AutopauseWrongEventEvaluated)
			.Subscribe((EventSuccessAndTiming eventSuccessAndTiming) => HandleNoteFillingWhileWaitingAutoPausedEvent(eventSuccessAndTiming)));
		Subscriptions.Add(this.WhileShouldEvaluate(Wel.VoiceEvaluationUpdated)
			.Subscribe((VoiceEvaluationState evaluationState) => HandleVoiceEvaluationChanged(evaluationState)));
		Subscriptions.Add(this.WhileShouldEvaluate(Wel.WaitingForEventChanged)
			.Subscribe((AutoPauseArgs autoPauseArgs) => NotifyAutoPauseHintManager(autoPauseArgs)));
		// Not wrapped in WhileShouldEvaluate, so blocks return to their default colours even while
		// evaluation is gated off.
		Subscriptions.Add(Wel.EventsReset.Subscribe((EvaluationResetArgs evaluationResetArgs) => ResetExerciseEventColors(evaluationResetArgs)));
		Subscriptions.Add(VoiceBeatsEvents.NoteEvaluationDisabled
			.Subscribe((bool isDisabled) => HandleNoteEvaluationDisabled(isDisabled)));

		Subscriptions.Add(VoiceBeatsEvents.TutorialStartRequested
			.Subscribe((VoiceBeats.TutorialHint tutorialHint) => HandleTutorialStartRequested(tutorialHint)));

		// Must exist before HandleOnPositionsRecalculated can prepare it.
		BallPositionInterpolator = new BallPositionInterpolatorFlatWithBounce();
		PrepareBallPositionInterpolator(GameplayConfiguration.IsBallBouncingBeforeSongDisabled, timeToPositionMapper);
		VoiceBeatGridRef.Setup();

		// Both visibility flags call the same method, which reads both current values. The ball
		// shows only when both are true.
		SongTimeLineUI.BallVisible.Subscribe((bool _) => SetBallVisibility()).AddTo(this);
		VoiceBeatsEvents.BallVisible.Subscribe((bool _) => SetBallVisibility()).AddTo(this);
		VoiceBeatsEvents.CameraStopped.Subscribe(voiceCameraController.SetCameraStopped).AddTo(this);
		VoiceBeatsEvents.CameraOffsetChanged.Subscribe(voiceCameraController.SetCameraToPlaybackPosition).AddTo(this);
		VoiceBeatsEvents.CurrentKeytimeChanged.Subscribe(CurrentKeytimeChanged).AddTo(this);
		VoiceBeatsEvents.ReceivedEvaluationBuffer.Subscribe(ReceivedEvaluationBuffer).AddTo(this);
		VoiceBeatsEvents.SetExerciseAudioTrack(exerciseAudioTrack);
		TransposeEvents.SongTransposed.Subscribe(TransposeCurrentlyShownEvents).AddTo(this);
		mainGameplayEvents.SongRestarted.Subscribe(_ => HandleSongRestarted()).AddTo(this);
		// Places the ball before the first Update, so it never appears at the prefab position.
		BallTransform.localPosition = GetBallTrajectoryPositionAtTime(CameraPlaybackPosition);

		// Static and shared with other views. OnDestroy sets it back to false.
		Drasaren.WelEvaluator.VoiceEvaluator.IgnoreOctave = ignoreOctave;
		firstEvent = this.ExerciseData.FindFirstEventAtOrAfter(TimeSpan.Zero);
		InitializeInteractiveVideo();
		InitializeSynth();
		// Subscribed last, once the interpolator exists. HandleExerciseDataChanged builds the
		// range cursor that Update relies on and prepares the trajectory.
		ExerciseDataSource.Subscribe(HandleExerciseDataChanged).AddTo(Subscriptions);
	}

	void PlayLeadTone()
    {
		// No lead tone for tutorial songs, or when the user has turned off the pre-song guide
		// tone.
		if (CurrentSession.CurrentSong.Type == Song.SongType.PrivarenSongTutorial || !UserOptions.VoicePreSongGuideTone.Value)
		{
			return;
		}
		// First note plus the current transposition. For example, a first note of 60 with a
		// transposition of +2 plays 62.
		int midiNote = this.voiceNoteHelper.GetFirstNoteMidiPitch() + this.voiceEvaluator.ExerciseTranspositionSemitonesInstance;
		this.synth.PlayMidiNote(midiNote, TimeSpan.FromSeconds(0.25), TimeSpan.FromSeconds(1), 1f);
	}

	private void InitializeSynth()
	{
		// Only one synth is ever created. Later calls keep the existing one.
		if (synth != null)
		{
			return;
		}
		// The instrument is chosen from the first note's untransposed pitch.
		int midiNote = voiceNoteHelper.GetFirstNoteMidiPitch();
		MidiUtilities.MidiInstrument midiInstrumentForVoice = SynthFactory.MidiInstrumentForVoice(midiNote);
		synth = SynthFactory.SynthForInstrument(midiInstrumentForVoice, 1, null);
	}

	private void DisposeSynth()
	{
		if (synth == null)
		{
			return;
		}
		synth.SafeDispose();
	}

	private void InitializeInteractiveVideo()
	{
		InteractiveVideoBackingTrack interactiveVideoBackingTrack = null;
		// Every backing track is checked, and the last interactive video track wins. The ?? keeps
		// the earlier match when a track is not one. For example, tracks [video A, audio, video B]
		// give B.
		foreach (ReferenceCounted<BackingTrack> referenceCounted in this.Args.LoadedSongData.BackingTracks)
		{
			interactiveVideoBackingTrack = (referenceCounted.Target as InteractiveVideoBackingTrack) ?? interactiveVideoBackingTrack;
		}
		if (interactiveVideoBackingTrack == null)
		{
			return;
		}
		// As a child of the camera, the video sits 50 units ahead of it. This scale holds until
		// the first status arrives.
		VideoPlayer videoPlayer = voiceCameraController.GetCameraRef().InstantiateAndPrepare(videoPlayerPrefab, false, null);
        videoPlayer.transform.localPosition = new Vector3(0f, 0f, 50f);
		videoPlayer.transform.rotation = Quaternion.identity;
		videoPlayer.transform.localScale = new Vector3(11f, 11f, 1f);
		this.videoPlayer = videoPlayer;
		VoiceBeatsEvents.InteractiveVideoStatusChanged.Subscribe(HandleInteractiveVideoStatusChanged).AddTo(this);
		interactiveVideoBackingTrack.DeferredPlaybackSource.SetController(videoPlayer);
	}

	#endregion Initialize

	#region Update & OnDestroy

	private void OnDestroy()
    {
		// Disposing the cursor first ends its Added and Removed callbacks. The static and menu
		// state is then reset so other views do not inherit it.
		rangeCursor.SafeDispose();
		NavigationControlsMenuPage.Hide();
		voiceEvaluator.ResetTransposition();
		TransposeMenuPage.VisualOctaveShift = 0;

		Drasaren.WelEvaluator.VoiceEvaluator.IgnoreOctave = false;
		DisposeSynth();
		Subscriptions.Clear();
	}

	/// <summary>
	/// Order matters. CameraPlaybackPosition is refreshed first because the range, ball, pitch
	/// curve and camera all read it. The range is updated before bouncing, so the current event's
	/// block already exists when filling starts.
	/// </summary>
	private void Update()
    {
		if (this.ExerciseData == null)
		{
			return;
		}

		UpdatePlaybackPosition();
		rangeCursor.UpdateRange(GetRangeToShow());
		UpdateBlockBouncing();
		UpdateBallPosition();
		UpdatePitchCurvePosition();
		voiceCameraController.SetPlaybackPosition(CameraPlaybackPosition);
		// Buffer updates run only after a buffer has been received. A null buffer stops them.
		if (exerciseAudioTrack != null && evaluationBuffer != null)
		{
			evaluationBuffer.Update(exerciseAudioTrack.CurrentPlaybackPosition);
		}
		VoiceBeatGridRef.UpdateGridObjects(CameraPlaybackPosition);
	}

	#endregion Update & OnDestroy

	public override Vector3 GetBallHitPositionForEvent(ExerciseEvent exerciseEvent)
	{
		// The first note's rounded pitch sets the depth, and the event start sets x. A height
		// equal to the ball radius makes the ball touch the track surface.
		float noteVerticalPosition = this.voiceCameraController.GetNoteVerticalPosition(exerciseEvent.AllNotes[0].NotePitch.GetRoundedMidiPitch());
		float x = this.timeToPositionMapper.GetPosition(exerciseEvent.Time.Start);
		return new Vector3(x, this.BallRadius, noteVerticalPosition);
	}

	#region Update parts

	void UpdatePlaybackPosition()
	{
		CameraPlaybackPosition = BackingTrackState.CurrentPlaybackPositionInAir;
	}

	void UpdateBallPosition()
	{
		BallTransform.localPosition = GetBallTrajectoryPositionAtTime(CameraPlaybackPosition);
	}

	void SetBallVisibility()
	{
		bool visible = VoiceBeatsEvents.BallVisible.Value && SongTimeLineUI.BallVisible.Value;
		BallTransform.gameObject.SetActive(visible);
	}

	void UpdatePitchCurvePosition()
	{
		pitchCurveTransform.SetLocalXPosition(this.timeToPositionMapper.GetPosition(this.CameraPlaybackPosition));
	}
	#endregion Update parts

	#region Calculate event locations

	private TimeRange GetRangeToShow()
	{
		// Window of 60 units either side of the camera, mapped back to times. For example, a
		// camera at x = 100 gives positions 40 to 160.
		float num = this.Main3DCameraTransform.localPosition.x - 60f;
		TimeSpan start = this.timeToPositionMapper.GetPlaybackTimeForPosition(num);
		float num2 = this.Main3DCameraTransform.localPosition.x + 60f;
		TimeSpan end =  this.timeToPositionMapper.GetPlaybackTimeForPosition(num2);
		return TimeRange.FromStartAndEnd(start, end);
	}

	private VoiceNote GetNoteBlock(ExerciseEvent exerciseEvent)
	{
		VoiceNote fromPool = voiceNotePool.GetFromPool();
		fromPool.NoteFillingEnabled = NoteFillingEnabled;
		Transform transform = fromPool.transform;
		transform.parent = BlocksParent;
		// Pooled blocks keep their previous Y and Z, so both are reset. X is applied later by
		// Added through the mapper.
		transform.SetLocalPositionY(0f);
		transform.SetLocalZPosition(0f);
		int midiNoteBase = voiceNoteHelper.GetMidiNoteBase(exerciseEvent);
		float noteVerticalPosition = voiceCameraController.GetNoteVerticalPosition(midiNoteBase);
		float noteWidth = this.timeToPositionMapper.GetEventWidth(exerciseEvent);
		fromPool.ReserveNote();
		fromPool.SetMidiNoteBase(midiNoteBase);
		fromPool.SetNoteVerticalPosition(noteVerticalPosition);
		fromPool.SetNotesTiltAngle(voiceCameraController.GetCameraTiltAngleDegrees());
		// New blocks take the current transposition. Blocks already shown are updated by
		// TransposeCurrentlyShownEvents.
		fromPool.SetMidiNoteOffset(voiceEvaluator.ExerciseTranspositionSemitonesInstance);
		fromPool.SetNoteWidth(noteWidth);
		fromPool.ShowOnsetNotation(exerciseEvent.OnsetNotation);

		return fromPool;
	}

	void SetEventColor(ExerciseEvent exerciseEvent, Color? evaluationResult, bool showCross)
	{
		// Nothing changes when there is no colour or the event lies outside the loop range, so
		// out-of-range blocks keep their out-of-range colour.
		if (!evaluationResult.HasValue || !IsEventInLoopRange(exerciseEvent))
		{
			return;
		}

		Color value = evaluationResult.Value;
		VoiceNote voiceNote = exerciseEvent.ClientData.Get<VoiceNote>(this);
		if (voiceNote != null)
		{
			voiceNote.SetNoteColor(value);
		}
		else
		{
			// Reached when the event's block was already released because the event left the
			// window.
			UnityEngine.Debug.Log("Did not find voice note for evaluated exercise event at: " + exerciseEvent.Onset);
		}
	}

	float GetBallPositionXOffset(ExerciseEvent exerciseEvent)
	{
		float position = this.timeToPositionMapper.GetPosition(CameraPlaybackPosition);
		TimeSpan start = exerciseEvent.Time.Start;
		float position2 = this.timeToPositionMapper.GetPosition(start);
		// Positive once playback has passed the event start. For example, a camera at x = 12 and a
		// start at x = 10 give 2.
		float num = position - position2;
		return num;
	}

	#endregion Calculate event locations

	#region Backing track events

	public override void SetLoopRangeMarkerPosition(TimeSpan position)
	{
		if ((UnityEngine.Object)LoopRangeMarker == (UnityEngine.Object)null)
			return;

		var newPos = new Vector3();

		newPos.x = timeToPositionMapper.GetPosition(position);
		// Lifted slightly above the track surface at y = 0.
		newPos.y = 0.01f;
		newPos.z = 0;

		LoopRangeMarker.transform.localPosition = newPos;
		// Moving the marker can change which events are in range, so all shown blocks are
		// recoloured.
		SetCurrentlyShowingEventColors(true);
	}

	public override void SetOriginalBlockColorsForEvent(ExerciseEvent exerciseEvent)
	{
		VoiceNote noteBlock = exerciseEvent.ClientData.Get<VoiceNote>(this);
		bool flag = IsEventInLoopRange(exerciseEvent);
		SetOriginalBlockColorsForEvent(noteBlock, flag);
	}

	public void SetOriginalBlockColorsForEvent(VoiceNote noteBlock, bool onLoopRange)
	{
		if (noteBlock != null) {
			// Out-of-range blocks also lose filling, and UpdateBlockBouncing checks this flag, so
			// gradual filling happens only inside the loop range.
			noteBlock.NoteFillingEnabled = onLoopRange;
			noteBlock.VoiceNote3DBlock.FillNoteGradually = onLoopRange;
			Color color = onLoopRange ? ScoringColorCache.DefaultScoringColor() : OutOfLoopRangeColor;
			noteBlock.SetNoteColor(color);
		}
	}

	float GetEventXPositionEnd(ExerciseEvent exerciseEvent)
	{
		return this.timeToPositionMapper.GetPosition(exerciseEvent.Time.End);
	}

	private void TransposeCurrentlyShownEvents(int transpose)
	{
		for (int i = 0; i < CurrentlyShowingEvents.Count; i++)
		{
			VoiceNote noteBlock = CurrentlyShowingEvents[i].ClientData.Get<VoiceNote>(this);
			// The emitted value replaces each shown block's offset outright.
			noteBlock.SetMidiNoteOffset(transpose);
		}
	}

	#endregion

	#region IObserver ExerciseEvents

	void Privaren.Utilities.TimedRangeCursor<ExerciseEvent>.IObserver.Added(ExerciseEvent added)
	{
		ExerciseEvent exerciseEvent = added;
		VoiceNote noteBlock = GetNoteBlock(exerciseEvent);
		bool flag = IsEventInLoopRange(exerciseEvent);
		// Stored before positioning, keyed by this view. Colouring, filling and Removed all find
		// the block here.
		exerciseEvent.ClientData.Set(this, noteBlock, false);
		GameObject gameObject = noteBlock.gameObject;
		this.timeToPositionMapper.ApplyStartAndEndPositionsToObject(gameObject, exerciseEvent);
		SetOriginalBlockColorsForEvent(noteBlock, flag);
	}

	void Privaren.Utilities.TimedRangeCursor<ExerciseEvent>.IObserver.Removed(ExerciseEvent removed)
	{
		ExerciseEvent exerciseEvent = removed;
		VoiceNote voiceNote = exerciseEvent.ClientData.Get<VoiceNote>(this);
		if (voiceNote != null)
		{
			// The block is released and returned before its position is reset to the origin.
			// Clearing ClientData afterwards makes later evaluations for this event only log.
			voiceNote.ReleaseNoteBlockInstance();
			voiceNotePool.ReturnToPool(voiceNote);
			voiceNote.transform.localPosition = Vector3.zero;
			exerciseEvent.ClientData.Clear<VoiceNote>(this);
		}
	}

	#endregion

	private void UpdateBlockBouncing()
	{
		// Filling starts only during active playback.
		if (BackingTrackState.PlaybackState != PlaybackState.Playing)
		{
			return;
		}
		ExerciseEvent exerciseEvent = this.ExerciseData.FindLastEventAtOrBefore(BackingTrackState.CurrentPlaybackPositionInAir);
		// The filler is set once per event, when playback first reaches it.
		if (exerciseEvent == null || exerciseEvent == LastBouncedEvent)
		{
			return;
		}
		VoiceNote voiceNote = exerciseEvent.ClientData.Get<VoiceNote>(this);
		if (voiceNote != null && voiceNote.NoteFillingEnabled)
		{
			voiceNote.SetGradualFillerParameters(this.timeToPositionMapper, this.GetBallPositionXOffset(exerciseEvent), this.GetTimeToEventEnd(exerciseEvent));
		}
		LastBouncedEvent = exerciseEvent;
	}

	private void HandleNoteFillingWhileWaitingAutoPausedEvent(EventSuccessAndTiming eventSuccessAndTiming)
	{
		// Only failed evaluations in Longest mode are handled here, because a success needs no
		// partial fill.
		if (eventSuccessAndTiming.Success || eventSuccessAndTiming.EvaluationMode != EvaluationMode.Longest)
		{
			return;
		}
		TimeSpan? acceptedDuration = eventSuccessAndTiming.AcceptedDuration;
		if (acceptedDuration == null)
		{
			return;
		}
		TimeSpan? acceptedDuration2 = eventSuccessAndTiming.AcceptedDuration;
		TimeSpan? duration = eventSuccessAndTiming.Event.Time.Duration;
		// A partial fill is drawn only when the accepted time is shorter than the note, for
		// example 0.6 s of a 1.0 s note. A missing duration counts as zero, so the comparison is
		// then false.
		if (acceptedDuration2 == null ? false : (acceptedDuration2.GetValueOrDefault() < duration.GetValueOrDefault()))
		{
			VoiceNote voiceNote = eventSuccessAndTiming.Event.ClientData.Get<VoiceNote>(this);
			if (voiceNote != null)
			{
				voiceNote.VoiceNote3DBlock.SetAutoPauseFillerParameters(eventSuccessAndTiming, this.timeToPositionMapper);
			}
		}
	}

	void HandleExerciseEventEvaluationsChanged(EventSuccessAndTiming eventSuccessAndTiming)
    {
		// Timing feedback that was already given keeps its colour, and colouring pauses while note
		// evaluation is disabled.
		if (eventSuccessAndTiming.TimingFeedbackAlreadyGiven || isNoteEvaluationDisabled)
        {
			return;
		}
		SetEventColor(eventSuccessAndTiming.Event, ScoringColorCache.GetColorForEvaluatedEvent(eventSuccessAndTiming), eventSuccessAndTiming.Success);
	}

    private void CheckDistanceBetweenEvents(ExerciseEvent currentEvent, ExerciseEvent nextEvent)
    {
		// The skip button is managed only during playback, without a loop range and outside
		// tutorial songs.
		if (BackingTrackState.PlaybackState == PlaybackState.Playing && !CurrentSession.IsLoopRangeEnabled() && CurrentSession.CurrentSong.Type != Song.SongType.PrivarenSongTutorial)
		{
			if (nextEvent != null && currentEvent != null && nextEvent != skipToEvent)
			{
				bool isFirstEvent = nextEvent == firstEvent;
				TimeSpan instrumentalDuration;
				if (isFirstEvent)
				{
					// Before the first event, the gap runs from the song start.
					instrumentalDuration = nextEvent.Time.Start;
				}
				else
				{
					instrumentalDuration = nextEvent.Time.Start - currentEvent.Time.End;
				}
				// Example with an 8 s threshold, a current event ending at 30 s and the next
				// starting at 50 s. The gap is 20 s, so between 30 s and 42 s the button is shown
				// and skipToEvent is set. Later calls fall through to the last branch, which hides
				// the button at 48 s, 2 s before the event.
				if (instrumentalDuration > instrumentalBreakSkipTime && (isFirstEvent || this.BackingTrackState.CurrentPlaybackPosition > currentEvent.Time.End) && this.BackingTrackState.CurrentPlaybackPosition < nextEvent.Time.Start - instrumentalBreakSkipTime)
				{
					if (SongTimeLineUI.Visible.Value)
					{
						SongTimeLineUI.Instance.SkipInstrumentalButtonVisibility(true, new System.Action(SkipInstrumental));
						skipToEvent = nextEvent;
					}
				}
				else if (skipToEvent != null || atSongEnd)
				{
					skipToEvent = null;
					atSongEnd = false;
					SongTimeLineUI.Instance.SkipInstrumentalButtonVisibility(false, null);
				}
			}
			else if (nextEvent == null)
			{
				// No event remains ahead. The button then skips to the song end if more than the
				// threshold is left.
				skipToEvent = null;
				atSongEnd = true;
				TimeSpan remainingSongLength = this.BackingTrackState.SongLength - this.BackingTrackState.CurrentPlaybackPosition;
				if (remainingSongLength > instrumentalBreakSkipTime)
				{
					SongTimeLineUI.Instance.SkipInstrumentalButtonVisibility(true, new System.Action(SkipInstrumental));
				}
			}
			else if (nextEvent == skipToEvent && this.BackingTrackState.CurrentPlaybackPosition >= nextEvent.Time.Start - SkipTimeOffset)
			{
				if (SongTimeLineUI.Visible.Value)
				{
                    SongTimeLineUI.Instance.SkipInstrumentalButtonVisibility(false, null);
                    skipToEvent = null;
                }
			}
		}
    }

	/// <summary>
	/// Example: a target at 50 s seeks to 48 s, snapped to the nearest beat. With no target,
	/// playback seeks to the song length.
	/// </summary>
	private void SkipInstrumental()
    {
		if (skipToEvent != null)
        {
			TimeSpan time = skipToEvent.Time.Start - SkipTimeOffset;
			TimeSpan nearestBeat = TempoTrack.FindNearestBeat(time);
			exerciseAudioTrack.SeekPlaybackPosition(nearestBeat, true, false);
		} 
		else
        {
			exerciseAudioTrack.SeekPlaybackPosition(BackingTrackState.SongLength, true, false);
		}
    }

	private void HandleVoiceEvaluationChanged(Drasaren.WelEvaluator.VoiceEvaluationState newEvaluationState)
    {
		// The rewriting below works on the field's points, which the pitch curve then reads.
		newEvaluationState.CloneTo(this.voiceEvaluationState);
		if (ignoreOctave)
        {
			ExerciseEvent nextEvent = ExerciseData.FindFirstEventAtOrAfter(BackingTrackState.CurrentPlaybackPositionInAir);
			ExerciseEvent currentEvent = ExerciseData.FindLastEventAtOrBefore(BackingTrackState.CurrentPlaybackPositionInAir);
			// Before the first event there may be no event at or before playback, so the first
			// event supplies the target octave.
			currentEvent = nextEvent == firstEvent ? firstEvent : currentEvent;
			if (currentEvent != null)
            {
				for (int i = 0; i < voiceEvaluationState.latestPitchCurvePointsMidi.Length; i++)
				{
					// Removes the exercise transposition, then folds the pitch into the octave of
					// the target event's base note.
					float tunedPitch = voiceEvaluationState.latestPitchCurvePointsMidi[i] - voiceEvaluator.ExerciseTranspositionSemitonesInstance;
					int midiNoteBase = voiceNoteHelper.GetMidiNoteBase(currentEvent);
					tunedPitch = Drasaren.WelEvaluator.VoiceEvaluator.TransposeToTargetNoteOctave(tunedPitch, midiNoteBase);
					voiceEvaluationState.latestPitchCurvePointsMidi[i] = tunedPitch;
				}
			}
            // Runs only while ignoreOctave is true, on each voice evaluation update, so the skip
            // button is refreshed at that rate.
            CheckDistanceBetweenEvents(currentEvent, nextEvent);
        }
		pitchCurve.UpdateVoiceEvaluationState(voiceEvaluationState);
	}

	private void ResetExerciseEventColors(EvaluationResetArgs evaluationResetArgs)
    {
		for (int i = 0;i < CurrentlyShowingEvents.Count;i++)
        {
			// A reset with no event restores every shown block. Otherwise only blocks at or after
			// the reset event's onset are restored.
			if (evaluationResetArgs.Event == null || evaluationResetArgs.Event.Onset <= CurrentlyShowingEvents[i].Onset)
            {
				SetOriginalBlockColorsForEvent(CurrentlyShowingEvents[i]);
			}
        }
    }

	private void HandleNoteEvaluationDisabled(bool isDisabled)
    {
		isNoteEvaluationDisabled = isDisabled;
	}

	private void CurrentKeytimeChanged(VoiceBeatsEvents.KeytimeChange data)
	{
		ExerciseKeytime[] keyTimes = data.KeytimeArray;
		int currentKeytimeIndex = data.CurrentKeytimeIndex;
		if (keyTimes == null || keyTimes.Length == 0)
		{
			return;
		}
		// The page is shown only when it is known to be hidden. An unknown state leaves it alone,
		// but the index is still updated.
		if (NavigationControlsMenuPage.Visible.HasValue && !NavigationControlsMenuPage.Visible.Value)
		{
			NavigationControlsMenuPage.Show(keyTimes);
		}
		NavigationControlsMenuPage.Instance.CurrentKeytimeIndexChanged(currentKeytimeIndex);
	}

	void HandleTutorialStartRequested(VoiceBeats.TutorialHint tutorialHint)
    {
		if (tutorialHint == VoiceBeats.TutorialHint.Done)
        {
			// The controller is created with new and not stored by this class.
			KeyboardInputHandler inputHandler = PrivarenInitializer.Instance.GetComponentInChildren<KeyboardInputHandler>();
			new VoiceTutorialController(voiceEvaluator, Args, MainGameplayController.Instance, Subscriptions, inputHandler, guideHelper);
		}
	}

	private void ReceivedEvaluationBuffer(IExerciseEvaluationBuffer evaluationBuffer)
	{
		if (evaluationBuffer != null)
		{
			// Evaluation is started before the buffer is stored, so Update never advances a buffer
			// that has not started.
			evaluationBuffer.StartEvaluation(Wel);
		}
		this.evaluationBuffer = evaluationBuffer;
	}

	private void HandleInteractiveVideoStatusChanged(InteractiveVideoStatus normalizedPositionAndScale)
	{
		if (videoPlayer == null)
		{
			return;
		}
		float fieldOfView = voiceCameraController.GetFieldOfView();
		float aspectRatio = voiceCameraController.GetAspectRatio();
		// 16:9. The video keeps this shape, while the visible area uses the camera's aspect.
		float aspectRatio2 = 1.7777778f;
		float z = videoPlayer.transform.localPosition.z;
		// Height visible at the video's depth, 2·z·tan(fov/2), with degrees turned to radians. For
		// z = 50 and a 60° field of view, this is about 57.7 units.
		float num = 2f * z * Mathf.Tan(fieldOfView * 0.5f * 0.017453292f);
		Vector2 vector = new Vector2(num * aspectRatio, num);
		Vector2 vector2 = new Vector2(num * aspectRatio2, num);
		Vector3 normalizedScale = videoPlayer.transform.localScale;
		Vector3 normalizedPosition = videoPlayer.transform.localPosition;
		
		// Only x and y are rewritten, so the video keeps its depth.
		for (int i = 0; i < 2; i++)
		{
			normalizedScale[i] = normalizedPositionAndScale.NormalizedScale[i] * vector2[i];
			// Halved, so a normalized position of 1 puts the centre on the visible edge.
			normalizedPosition[i] = normalizedPositionAndScale.NormalizedPosition[i] * vector[i] * 0.5f;
		}
		// Running tweens are killed first, so a new status does not fight an animation that is
		// still playing.
		videoPlayer.transform.DOKill(false);
		videoPlayer.transform.DOScale(normalizedScale, 0.5f);
		videoPlayer.transform.DOLocalMove(normalizedPosition, 0.5f, false);
		// Turns the plane to face along the ray from the camera to its new centre.
		videoPlayer.transform.DOLocalRotateQuaternion(Quaternion.LookRotation(normalizedPosition), 0.5f);
	}

	private void HandleExerciseDataChanged(ExerciseData exerciseData)
    {
		// The old cursor is disposed before it is replaced. With null data no new cursor is built.
		rangeCursor.SafeDispose();
		if (exerciseData != null)
		{
			rangeCursor = exerciseData.CreateEventRangeCursor(this);
			firstEvent = exerciseData.FindFirstEventAtOrAfter(TimeSpan.Zero);
			// The trajectory and firstEvent follow the new data.
			PrepareBallPositionInterpolator(false, timeToPositionMapper);
		}
	}

	private void HandleSongRestarted()
    {
		// A restart clears the skip state, returns the camera, and replays the lead tone if it is
		// enabled.
		SongTimeLineUI.Instance.ResetSkipButton();
		voiceCameraController.SetCameraInitialPosition();
		PlayLeadTone();
		skipToEvent = null;
	}
}
