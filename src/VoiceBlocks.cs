/*
 * Drives the 3D singing lane: each frame it reads the backing track's in-air playback position and
 * from it places the camera, the ball, the pitch curve and the beat grid, and keeps pooled note
 * blocks and lyrics alive for events inside a window around the camera. Zenject calls Initialize
 * to store the dependencies and the pool. Start then builds the ball path, wires the evaluator,
 * annotation and static events, and sets the static VoiceEvaluator.IgnoreOctave, and OnDestroy
 * undoes each of these. Evaluation results recolor the note block stored in each event's
 * ClientData. Sung pitch points are folded into the current target note's octave before the pitch
 * curve draws them.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Drasaren.WelEvaluator;
using UniRx;
using UnityEngine;
using UnityEngine.Video;
using Zenject;

public class VoiceBlocks : MGPMBlocks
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
	private VoiceLyrics voiceLyrics;

	[SerializeField]
	private VoiceCameraController voiceCameraController;

	[SerializeField]
	private VideoPlayer videoPlayerPrefab;

	public static readonly float HalfNoteStepInCoordinates = 0.5f;

	/// <summary>
	/// Serialized only to carry the prototype and storage root into voiceNotePool in Start, after
	/// which it is set to null.
	/// </summary>
	[SerializeField]
	private GameObjectPool voiceNoteGameObjectPool;

	private const int NumDisplayedNotes = 46;

	private VoiceEvaluator voiceEvaluator;

	private GameObjectPoolGeneric<VoiceNote> voiceNotePool;

	private ExerciseAudioTrack exerciseAudioTrack;

	/// <summary>
	/// Supplies the MIDI note value of an event, which sets block height, lyric placement and the
	/// octave that sung pitch is folded into.
	/// </summary>
	private EvaluationEventsState voiceNoteHelper;

	/// <summary>
	/// Set or cleared by ReceivedEvaluationBuffer; while non-null, Update advances it with the
	/// exercise audio track's position each frame.
	/// </summary>
	private IEvaluationTask evaluationBuffer;

	private VideoPlayer videoPlayer;

	/// <summary>
	/// The first event at or after time zero; HandleVoiceEvaluationChanged uses it as the pitch
	/// target while playback has not yet passed it.
	/// </summary>
	private ExerciseEvent firstEvent;

	/// <summary>
	/// Copied into the static VoiceEvaluator.IgnoreOctave in Start and gates octave folding of the
	/// pitch curve.
	/// </summary>
	private bool ignoreOctave = true;

	[Inject]
	public void Initialize(DiContainer diContainer, EvaluationInput songConfiguration, IObservable<ExerciseData> observableExerciseData, TempoTrack tempoTrack, WelEvaluator wel, VoiceEvaluator voiceEvaluator, IBackingTrackStateProvider backingTrackState, IPlaytimeManager playtimeManager, ExerciseAudioTrack exerciseAudioTrack, EvaluationEventsState voiceNoteHelper)
	{
		base.Args = songConfiguration;
		TempoTrack = tempoTrack;
		Wel = wel;
		this.voiceEvaluator = voiceEvaluator;
		BackingTrackState = backingTrackState;
		PlaytimeManager = playtimeManager;
		this.exerciseAudioTrack = exerciseAudioTrack;
		this.voiceNoteHelper = voiceNoteHelper;
		voiceNotePool = new GameObjectPoolGeneric<VoiceNote>(diContainer);
		// The subscription goes into Subscriptions so that OnDestroy's Clear ends it.
		Subscriptions.Add(observableExerciseData.Subscribe(delegate(ExerciseData newExerciseData)
		{
			ExerciseData = newExerciseData;
			if (newExerciseData != null && BallPositionInterpolator != null)
			{
				firstEvent = newExerciseData.FindFirstEventAtOrAfter(TimeSpan.Zero);
				// Later data changes always pass false here, unlike Start, which passes the song's
				// setting for bouncing before the song.
				PrepareBallPositionInterpolator(false, timeToPositionMapper);
			}
		}));
	}

	private void Start()
	{
		NoteFillingEnabled = true;
		// The radius is half the ball's X scale, so a scale of 0.6 gives 0.3; it becomes the Y of
		// every ball hit position.
		BallRadius = 0.5f * BallTransform.localScale.x;
		// Starts the path as two samples at the origin spanning -MaxExerciseExtent to
		// MaxExerciseExtent, so the interpolator has a flat path over the whole extent.
		BallPositionInterpolator = new Vector3Interpolator();
		BallPositionInterpolator.Add(new Vector3Interpolator.Sample(-MaxExerciseExtent, Vector3.zero));
		BallPositionInterpolator.Add(new Vector3Interpolator.Sample(MaxExerciseExtent, Vector3.zero));
		voiceNotePool.prototype = voiceNoteGameObjectPool.prototype;
		voiceNotePool.storageRoot = voiceNoteGameObjectPool.gameObject.transform;
		voiceNoteGameObjectPool = null;
		// These three streams pass through WhileShouldEvaluate before reaching the handlers;
		// AllEventsReset below is not filtered.
		Subscriptions.Add(WhileShouldEvaluate(Wel.EventEvaluated).Subscribe(HandleExerciseEventEvaluationsChanged));
		Subscriptions.Add(WhileShouldEvaluate(Wel.VoiceEvaluationUpdated).Subscribe(HandleVoiceEvaluationChanged));
		Subscriptions.Add(WhileShouldEvaluate(Wel.WaitingForEventChanged).Subscribe(NotifyAutoPauseHintManager));
		// On a reset, every visible block goes back to its base color or its out-of-loop-range
		// color.
		Subscriptions.Add(Wel.AllEventsReset.Subscribe(delegate
		{
			for (int k = 0; k < CurrentlyShowingEvents.Count; k++)
			{
				SetOriginalBlockColorsForEvent(CurrentlyShowingEvents[k]);
			}
		}));
		ClearAllCurrentlyShownEvents();
		voiceLyrics.OneLinePositionZ = voiceCameraController.GetLyricsOnOneLinePosition();
		PrepareBallPositionInterpolator(Args.IsBallBouncingBeforeSongDisabled, timeToPositionMapper);
		VoiceBeatGridRef.Setup();
		// Both visibility streams go to SetBallVisible, which combines their current values rather
		// than using the value it is sent.
		AnnotationProcessor.BallVisible.Subscribe(SetBallVisible).AddTo(this);
		SongTimeLineUI.BallVisible.Subscribe(SetBallVisible).AddTo(this);
		AnnotationProcessor.CameraStopped.Subscribe(voiceCameraController.SetCameraStopped).AddTo(this);
		AnnotationProcessor.CameraOffsetChanged.Subscribe(voiceCameraController.SetCameraToPlaybackPosition).AddTo(this);
		AnnotationProcessor.CurrentKeytimeChanged.Subscribe(CurrentKeytimeChanged).AddTo(this);
		AnnotationProcessor.ReceivedEvaluationBuffer.Subscribe(ReceivedEvaluationBuffer).AddTo(this);
		AnnotationProcessor.SetAudioTrack(exerciseAudioTrack);
		// These static events hold a reference to this component until OnDestroy unsubscribes
		// them.
		VocalTransposer.OnSongTransposed += HandleOnSongTransposed;
		MainGameplayController.OnSongRestarted += voiceCameraController.SetCameraInitialPosition;
		LyricsModeSwitcher.OnLyricsModeSwitched += HandleOnLyricModeSwitched;
		voiceEvaluator.ResetTransposition();
		BallTransform.localPosition = GetBallTrajectoryPositionAtTime(CameraPlaybackPosition);
		VoiceEvaluator.IgnoreOctave = ignoreOctave;
		// Recomputed here because the Initialize subscription skips this while the interpolator is
		// still null.
		firstEvent = ExerciseData.FindFirstEventAtOrAfter(TimeSpan.Zero);
		InitializeInteractiveVideo();
		UpdateLyricsMode();
	}

	private void InitializeInteractiveVideo()
	{
		// Only an interactive video backing track gets a video player; any other track leaves
		// videoPlayer null, which makes HandleInteractiveVideoStatusChanged do nothing.
		InteractiveVideoBackingTrack interactiveVideoTrack = base.Args.LoadedSongData.BackingTrack.Target as InteractiveVideoBackingTrack;
		if (interactiveVideoTrack == null)
		{
			return;
		}
		VideoPlayer videoPlayer = InstantiateExtensions.InstantiateAndPrepare<VideoPlayer>(voiceCameraController.Camera, videoPlayerPrefab);
		// The player sits under the camera at a local depth of 50, and that depth is the distance
		// used to size the video in HandleInteractiveVideoStatusChanged.
		videoPlayer.transform.localPosition = new Vector3(0f, 0f, 50f);
		videoPlayer.transform.rotation = Quaternion.identity;
		videoPlayer.transform.localScale = new Vector3(11f, 11f, 1f);
		this.videoPlayer = videoPlayer;
		AnnotationProcessor.InteractiveVideoStatusChanged.Subscribe(HandleInteractiveVideoStatusChanged).AddTo(this);
		interactiveVideoTrack.DeferredPlaybackSource.SetVideoPlayerSource(videoPlayer);
	}

	private void HandleExerciseEventEvaluationsChanged(EventSuccessAndTiming evaluation)
	{
		// Meta events and evaluations whose timing feedback was already given leave the block's
		// color unchanged.
		if (!ExerciseEventTypeExtensions.IsMetaEvent(evaluation.Event.Type) && !evaluation.TimingFeedbackAlreadyGiven)
		{
			SetEventColor(evaluation.Event, KeyboardFingerColor.ChordBlockColor(evaluation), evaluation.Success);
		}
	}

	private void HandleVoiceEvaluationChanged(VoiceEvaluationState voiceEvaluationState)
	{
		// Each pitch point has the exercise transposition removed and is then moved into the
		// target note's octave, so that singing in another octave lines up with the block. With a
		// transposition of 2, a sung 62 becomes 60 before folding.
		if (ignoreOctave)
		{
			ExerciseEvent nextEvent = ExerciseData.FindFirstEventAtOrAfter(BackingTrackState.CurrentPlaybackPositionInAir);
			ExerciseEvent targetEvent = ExerciseData.FindLastEventAtOrBefore(BackingTrackState.CurrentPlaybackPositionInAir);
			// When the next event is the first event, playback has not reached it yet, so the
			// target is that first event rather than whatever event lies before.
			targetEvent = ((nextEvent == firstEvent) ? firstEvent : targetEvent);
			if (targetEvent != null)
			{
				for (int i = 0; i < voiceEvaluationState.latestPitchCurvePointsMidi.Length; i++)
				{
					float input = voiceEvaluationState.latestPitchCurvePointsMidi[i] - voiceEvaluator.ExerciseTranspositionSemitonesInstance;
					int octaveToSet = voiceNoteHelper.GetMidiNoteValue(targetEvent);
					input = VoiceEvaluator.TransposeToTargetNoteOctave(input, octaveToSet);
					// The points are overwritten in place, so the pitch curve receives the folded
					// values.
					voiceEvaluationState.latestPitchCurvePointsMidi[i] = input;
				}
			}
		}
		pitchCurve.UpdateVoiceEvaluationState(voiceEvaluationState);
	}

	private void OnDestroy()
	{
		// Resets the shared static state that Start and playback changed, so a later scene does
		// not inherit the octave folding, visual octave shift or handlers.
		NavigationControlsMenuPage.Hide();
		voiceLyrics.ClearLyrics();
		voiceEvaluator.ResetTransposition();
		TransposeMenuPage.VisualOctaveShift = 0;
		VoiceEvaluator.IgnoreOctave = false;
		MainGameplayController.OnSongRestarted -= voiceCameraController.SetCameraInitialPosition;
		VocalTransposer.OnSongTransposed -= HandleOnSongTransposed;
		LyricsModeSwitcher.OnLyricsModeSwitched -= HandleOnLyricModeSwitched;
		Subscriptions.Clear();
	}

	private void Update()
	{
		// Nothing moves until exercise data has arrived.
		if (ExerciseData != null)
		{
			// The playback position is read first because the ball, pitch curve, camera and beat
			// grid below all use CameraPlaybackPosition.
			UpdatePlaybackPosition();
			UpdateEventsThatShouldBeShown(GetFirstEventToShow(), GetLastEventToShow());
			UpdateBlockBouncing();
			UpdateBallPosition();
			UpdatePitchCurvePosition();
			voiceCameraController.SetPlaybackPosition(CameraPlaybackPosition);
			if (exerciseAudioTrack != null && evaluationBuffer != null)
			{
				evaluationBuffer.Update(exerciseAudioTrack.CurrentPlaybackPosition);
			}
			VoiceBeatGridRef.UpdateGridObjects(CameraPlaybackPosition);
		}
	}

	private void HandleOnSongTransposed()
	{
		TransposeCurrentlyShownEvents();
	}

	private void HandleOnLyricModeSwitched()
	{
		UpdateLyricsMode();
	}

	public override Vector3? GetBallHitPositionForEvent(ExerciseEvent ev)
	{
		// Value throws if the event has no single-note MIDI value. Z holds the note's height from
		// the camera controller, X the event's start, and Y the ball radius so the ball rests on
		// the lane.
		float noteVerticalPosition = voiceCameraController.GetNoteVerticalPosition(FretsAndActions.GetSingleNoteMidiValue(ev, Wel.GetOpenStringMidiNotes()).Value);
		PlaybackTimeTo3DVoicePositionMapper playbackTimeTo3DVoicePositionMapper = timeToPositionMapper;
		TimeRange timeRange = ev.Time;
		float x = playbackTimeTo3DVoicePositionMapper.GetPosition(timeRange.Start);
		return new Vector3(x, BallRadius, noteVerticalPosition);
	}

	private void UpdateLyricsMode()
	{
		// Show receives false in karaoke mode and true in every other mode.
		bool value = PrivarenSettings.VoiceKaraokeLyricsMode == VoiceLyricsMode.Karaoke;
		voiceLyrics.Show(!value);
	}

	private void UpdatePlaybackPosition()
	{
		CameraPlaybackPosition = BackingTrackState.CurrentPlaybackPositionInAir;
	}

	private void UpdateBallPosition()
	{
		BallTransform.localPosition = GetBallTrajectoryPositionAtTime(CameraPlaybackPosition);
	}

	private void SetBallVisible(bool visible)
	{
		// The parameter is replaced, so the ball shows only while both the annotation and the
		// timeline streams say visible; either one alone can hide it.
		visible = AnnotationProcessor.BallVisible.Value && SongTimeLineUI.BallVisible.Value;
		BallTransform.gameObject.SetActive(visible);
	}

	private void UpdatePitchCurvePosition()
	{
		UIRectTransformUtility.SetLocalPositionX(pitchCurveTransform, timeToPositionMapper.GetPosition(CameraPlaybackPosition));
	}

	private ExerciseEvent GetFirstEventToShow()
	{
		// The window spans 60 units on each side of the camera's X, turned into times; with the
		// camera at x = 100, events are looked up from x = 40 to x = 160.
		float x = Main3DCameraTransform.localPosition.x - 60f;
		TimeSpan playbackTimeForPosition = timeToPositionMapper.GetPlaybackTimeForPosition(x);
		return ExerciseData.FindFirstEventAtOrAfter(playbackTimeForPosition);
	}

	private ExerciseEvent GetLastEventToShow()
	{
		float x = Main3DCameraTransform.localPosition.x + 60f;
		TimeSpan playbackTimeForPosition = timeToPositionMapper.GetPlaybackTimeForPosition(x);
		return ExerciseData.FindLastEventAtOrBefore(playbackTimeForPosition);
	}

	private VoiceNote GetNoteBlock(ExerciseEvent ev)
	{
		// Pooled blocks keep their old state, so the parent, scale, Y and Z are reset before use.
		VoiceNote fromPool = voiceNotePool.GetFromPool();
		fromPool.NoteFillingEnabled = NoteFillingEnabled;
		Transform transform = fromPool.transform;
		transform.parent = BlocksParent;
		transform.localScale = Vector3.one;
		UIRectTransformUtility.SetLocalPositionY(transform, 0f);
		UIRectTransformUtility.SetLocalPositionZ(transform, 0f);
		int firstMatchingExerciseEventOfTopLine = voiceNoteHelper.GetMidiNoteValue(ev);
		float noteVerticalPosition = voiceCameraController.GetNoteVerticalPosition(firstMatchingExerciseEventOfTopLine);
		float blockWidth = GetBlockWidth(ev, timeToPositionMapper);
		// ReserveNote runs before the setters that give the block its note, height, tilt,
		// transposition offset and width.
		fromPool.ReserveNote();
		fromPool.SetMidiNoteBase(firstMatchingExerciseEventOfTopLine);
		fromPool.SetNotePosition(noteVerticalPosition);
		fromPool.SetNotesTiltAngle(voiceCameraController.MGP3DCameraRotator.TiltAngleDegrees);
		// The offset carries the current exercise transposition; TransposeCurrentlyShownEvents
		// refreshes it when the song is transposed.
		fromPool.SetMidiNoteOffset(voiceEvaluator.ExerciseTranspositionSemitonesInstance);
		fromPool.SetNoteWidth(blockWidth);
		fromPool.UpdateNoteName();
		fromPool.ShowOnsetNotation(ev.OnsetNotation);
		return fromPool;
	}

	private void SetEventColor(ExerciseEvent ev, Color? color, bool success)
	{
		// A null color means no recoloring, and the success flag is dropped as well.
		if (!color.HasValue)
		{
			return;
		}
		Color noteColor = color.Value;
		VoiceNote voiceNote = ev.ClientData.Get<VoiceNote>(this);
		if (voiceNote != null)
		{
			voiceNote.SetEventSuccess(success);
			voiceNote.SetNoteColor(noteColor);
		}
		else
		{
			// An evaluated event can be outside the shown window, in which case it has no block.
			Debug.Log("Did not find voice note for evaluated exercise event at: " + ev.Onset);
		}
	}

	private float GetBallPositionXOffset(ExerciseEvent ev)
	{
		float position = timeToPositionMapper.GetPosition(CameraPlaybackPosition);
		float eventPosition = timeToPositionMapper.GetPosition(ev.Time.Start);
		// A positive value means the ball has passed the event's start: a playback X of 12 and an
		// event start at 10 give 2.
		return position - eventPosition;
	}

	public override void SetLoopRangeMarkerPosition(TimeSpan timeInLoopRange)
	{
		if (loopRangeMarker == null)
		{
			return;
		}
		Vector3 localPosition = new Vector3();
		localPosition.x = timeToPositionMapper.GetPosition(timeInLoopRange);
		// The marker is raised 0.01 above the lane; the shown blocks are then recolored because
		// loop-range membership may have changed.
		localPosition.y = 0.01f;
		localPosition.z = 0f;
		loopRangeMarker.transform.localPosition = localPosition;
		SetCurrentlyShowingEventColors(true);
	}

	public override void SetOriginalBlockColorsForEvent(ExerciseEvent ev)
	{
		VoiceNote voiceNote = ev.ClientData.Get<VoiceNote>(this);
		bool inRange = IsEventInLoopRange(ev);
		SetOriginalBlockColorsForEvent(voiceNote, inRange);
	}

	public void SetOriginalBlockColorsForEvent(VoiceNote noteBlock, bool inRange)
	{
		if (noteBlock != null)
		{
			// Blocks outside the loop range take OutOfLoopRangeColor; those inside take the
			// standard voice note color.
			Color color = (inRange ? KeyboardFingerColor.VoiceNoteColor() : OutOfLoopRangeColor);
			noteBlock.SetNoteColor(color);
		}
	}

	private float GetEventXPositionEnd(ExerciseEvent ev)
	{
		PlaybackTimeTo3DVoicePositionMapper playbackTimeTo3DVoicePositionMapper = timeToPositionMapper;
		TimeRange timeRange = ev.Time;
		return playbackTimeTo3DVoicePositionMapper.GetPosition(timeRange.End);
	}

	private void TransposeCurrentlyShownEvents()
	{
		for (int i = 0; i < CurrentlyShowingEvents.Count; i++)
		{
			// Each shown event is expected to hold a block, because ShowEvent stores one before
			// adding the event to the list.
			VoiceNote voiceNote = CurrentlyShowingEvents[i].ClientData.Get<VoiceNote>(this);
			voiceNote.SetMidiNoteOffset(voiceEvaluator.ExerciseTranspositionSemitonesInstance);
			voiceNote.UpdateNoteName();
		}
	}

	public override void ShowEvent(ExerciseEvent ev)
	{
		GameObject gameObject = null;
		VoiceNote noteBlock = GetNoteBlock(ev);
		bool inLoopRange = IsEventInLoopRange(ev);
		// The block is stored in the event's ClientData under this component, and that is how the
		// color, transposition, bouncing and removal code find it later.
		ev.ClientData.Set(this, noteBlock);
		gameObject = noteBlock.gameObject;
		CurrentlyShowingEvents.Add(ev);
		SetEventXPosition(gameObject.transform, ev, timeToPositionMapper);
		SetOriginalBlockColorsForEvent(noteBlock, inLoopRange);
		float? eventXPosition = GetEventXPosition(ev, timeToPositionMapper);
		float xPositionEnd = GetEventXPositionEnd(ev);
		int firstMatchingExerciseEventOfTopLine = voiceNoteHelper.GetMidiNoteValue(ev);
		// Lyrics are placed only when the event has a start X position; the block is shown either
		// way.
		if (eventXPosition.HasValue)
		{
			voiceLyrics.ShowLyricsForEvent(ev, firstMatchingExerciseEventOfTopLine, eventXPosition.Value, xPositionEnd);
		}
	}

	public override void RemoveCurrentlyShownEvent(ExerciseEvent ev)
	{
		VoiceNote noteBlock = ev.ClientData.Get<VoiceNote>(this);
		voiceLyrics.RemoveCurrentlyShownLyric(ev);
		if (noteBlock != null)
		{
			// The block is released and returned to the pool, and then the ClientData link is
			// cleared so no later lookup reaches a reused block.
			noteBlock.ReleaseNoteBlockInstance();
			voiceNotePool.ReturnToPool(noteBlock);
			noteBlock.transform.localPosition = Vector3.zero;
			ev.ClientData.Clear<VoiceNote>(this);
		}
		// The event leaves the list even when it had no block.
		CurrentlyShowingEvents.Remove(ev);
	}

	private void UpdateBlockBouncing()
	{
		// Filling only advances while playing, and only once per new event, tracked through
		// LastBouncedEvent.
		if (BackingTrackState.PlaybackState != PlaybackState.Playing)
		{
			return;
		}
		ExerciseEvent exerciseEvent = ExerciseData.FindLastEventAtOrBefore(BackingTrackState.CurrentPlaybackPositionInAir);
		if (exerciseEvent != null && exerciseEvent != LastBouncedEvent)
		{
			VoiceNote voiceNote = exerciseEvent.ClientData.Get<VoiceNote>(this);
			if ((bool)voiceNote && NoteFillingEnabled)
			{
				// The filler gets the ball's current offset into the block and the time left in
				// the event, so the fill can keep pace with the ball.
				voiceNote.SetGradualFillerParameters(timeToPositionMapper, GetBallPositionXOffset(exerciseEvent), GetTimeToEventEnd(exerciseEvent));
			}
			LastBouncedEvent = exerciseEvent;
		}
	}

	private void CurrentKeytimeChanged(AnnotationProcessor.KeytimeChangedEventArgs values)
	{
		UsePracticeSectionProcessor.KeytimeData[] keytimeArray = values.KeytimeArray;
		int currentKeytimeIndex = values.CurrentKeytimeIndex;
		if (keytimeArray != null && keytimeArray.Length != 0)
		{
			// The navigation menu opens only when its visibility is known and false; the keytime
			// index is pushed either way.
			if (MenuPage<NavigationControlsMenuPage>.Visible.HasValue && !MenuPage<NavigationControlsMenuPage>.Visible.Value)
			{
				NavigationControlsMenuPage.Show(keytimeArray);
			}
			MenuPage<NavigationControlsMenuPage>.Instance.CurrentKeytimeIndexChanged(currentKeytimeIndex);
		}
	}

	private void ReceivedEvaluationBuffer(IEvaluationTask nullableBuffer)
	{
		// A new buffer starts evaluating before it is stored; a null buffer just clears the field,
		// which stops the per-frame Update calls.
		nullableBuffer?.StartEvaluation(Wel);
		evaluationBuffer = nullableBuffer;
	}

	private void HandleInteractiveVideoStatusChanged(InteractiveVideoPositionData status)
	{
		if (!(videoPlayer == null))
		{
			Camera camera = voiceCameraController.Camera;
			if (!(camera == null))
			{
				float videoAspect = 16f / 9f;
				float z = videoPlayer.transform.localPosition.z;
				// This is the frustum height at depth z: d = 2·z·tan(fov/2). With a 60° field of
				// view and z = 50, d ≈ 57.7, the visible width is d times the camera aspect, and
				// the 16:9 video width is about 102.6.
				float d = 2f * z * Mathf.Tan(camera.fieldOfView * 0.5f * ((float)Math.PI / 180f));
				Vector2 visibleSize = new Vector2(d * camera.aspect, d);
				Vector2 videoSize = new Vector2(d * videoAspect, d);
				Vector3 scale = videoPlayer.transform.localScale;
				Vector3 position = videoPlayer.transform.localPosition;
				// Only X and Y are set. Scale is the normalized scale times the video size, and
				// position is the normalized position times half the visible size, so a normalized
				// X of 1 reaches the right edge of the view.
				for (int i = 0; i < 2; i++)
				{
					scale[i] = status.NormalizedScale[i] * videoSize[i];
					position[i] = status.NormalizedPosition[i] * visibleSize[i] / 2f;
				}
				// Tweens still running are stopped before new half-second moves toward the targets
				// begin, so updates that arrive quickly do not pile up.
				videoPlayer.transform.DOKill();
				videoPlayer.transform.DOScale(scale, 0.5f);
				videoPlayer.transform.DOLocalMove(position, 0.5f);
				// The rotation points the player's forward axis along the vector from the camera
				// to its new position.
				videoPlayer.transform.DOLocalRotateQuaternion(Quaternion.LookRotation(position), 0.5f);
			}
		}
	}
}
