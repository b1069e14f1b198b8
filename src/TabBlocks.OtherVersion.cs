/*
 * Renders the scrolling 3D tablature for an exercise song. Each exercise event becomes a pooled
 * chord block, an arpeggio-region block or a group of single-note blocks, placed along X by the
 * time-to-position mapper, and a ball hops from event to event along an interpolated trajectory.
 * Setup runs once the song and evaluator are ready: ListenToSong subscribes to evaluation results
 * and position jumps, then Initialize builds the position mapping, the ball's hit points and the
 * chord labels. Each frame Update moves the camera to the audio position, shows or recycles blocks
 * in a window about 30 units either side of the camera, bounces the newest started event's block,
 * and places the ball and its particles.
 */
using Analysis;
using MiniGame;
using MusicScore;
using Drasaren.WelEvaluator;
using PhoneGuitarTab.Tablature.GuitarPro;
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using Privaren.DSPApi;
using Privaren.Utilities;

public class TabBlocks : MonoBehaviour
{
	/// <summary>
	/// Holds the evaluator subscriptions made in ListenToSong. It is cleared when a new song
	/// arrives and on destroy, so handlers for an old evaluator stop firing.
	/// </summary>
	private readonly CompositeDisposable subscriptions = new CompositeDisposable();
	/// <summary>
	/// Outer bounds of the ball trajectory. A point at minus one day and plus one day is added
	/// first and last to the interpolator, so every playback time falls between two points.
	/// </summary>
	private readonly TimeSpan MaxExerciseExtent = TimeSpan.FromDays(1.0);
	private const float BallMaxHeight = 5f;
	/// <summary>
	/// Extra camera X shift ahead of the playback position, set from the screen aspect ratio in
	/// SetCameraLookAhead.
	/// </summary>
	private float cameraPositionLookaheadPositionOffset;
	[SerializeField]
	private PlaybackTimeTo3DPositionMapper timeToPositionMapper;
	/// <summary>
	/// Audio position captured by the last UpdateCameraPosition. Ball placement, grid updates and
	/// fill parameters read this value instead of the live track position, so they all agree within
	/// a frame.
	/// </summary>
	private TimeSpan cameraPlaybackPosition;
	[SerializeField]
	private GtrStringObjects gtrStringsRef;
	[SerializeField]
	private BeatGridObjects beatGridRef;
	[SerializeField]
	private Transform main3DCameraTransform;
	[SerializeField]
	private Transform tabBlocksParent;
	private ExerciseAudioTrack exerciseAudioTrack;
	private ExerciseSong exerciseSong;
	[SerializeField]
	private GameObjectPool chordPool;
	[SerializeField]
	private GameObjectPool noteGroupPool;
	[SerializeField]
	public MGP3DCameraRotator cameraTilter;
	/// <summary>
	/// Typed pool wrappers; Awake copies the prototype and storage root into them from the
	/// serialized pools.
	/// </summary>
	private GameObjectPoolController<TabChordBlock> chordBlockPool = new GameObjectPoolController<TabChordBlock>();
	private GameObjectPoolController<SingleNoteGroup> singleNoteGroupPool = new GameObjectPoolController<SingleNoteGroup>();
	/// <summary>
	/// Blocks currently in the scene, keyed by exercise event id. Chord and arpeggio-region events
	/// go in this dictionary and all other events in the note-group one; ShowEventsOnRange checks
	/// both dictionaries before it shows an id.
	/// </summary>
	private Dictionary<int, TabChordBlock> currentlyShowingChordEvents = new Dictionary<int, TabChordBlock>();
	private Dictionary<int, SingleNoteGroup> currentlyShowingSingleNoteGroups = new Dictionary<int, SingleNoteGroup>();
	/// <summary>
	/// Full look-ahead of the particle emitter ahead of the ball. currentTrajectoryAheadSeconds
	/// grows from zero toward this value after each reset.
	/// </summary>
	private TimeSpan trajectoryAheadSeconds = TimeSpan.FromSeconds(2.0);
	private TimeSpan currentTrajectoryAheadSeconds = TimeSpan.Zero;
	/// <summary>
	/// Recomputed in Awake as half the ball's X scale. It serves as the ball's touchdown height,
	/// and it is added on top of the grid blocks for the lead-in points.
	/// </summary>
	private float ballRadius = 0.5f;
	/// <summary>
	/// Last playback-speed inverse applied to the particle lifetime, kept so that a speed change
	/// can be detected.
	/// </summary>
	private float previousPlaybackSpeedInverse = 1f;
	/// <summary>
	/// One label per exercise event index, built by PrepareChordBlockNames and read by
	/// SetChordNameToBlock.
	/// </summary>
	private List<TabBlocks.ChordLabel> chordBlockLabels = new List<TabBlocks.ChordLabel>();
	/// <summary>
	/// Reused buffer for per-note widths. GetBlockWidthsNoteByNote clears and refills it, then
	/// returns this same list.
	/// </summary>
	private List<float> blockWidthsNoteByNote;
	/// <summary>
	/// Event id range shown on the last frame. A value of -1 means nothing is shown yet, so the
	/// next update builds the whole window.
	/// </summary>
	private int previousFirstEventId = -1;
	private int previousLastEventId = -1;
	/// <summary>
	/// Event id whose block was last bounced, so each started event bounces only once.
	/// </summary>
	private int lastBouncedEventId = -1;
	private PositionInterpolatorForTimeSpan ballPositionInterpolator;
	[SerializeField]
	private Transform ballTransform;
	[SerializeField]
	private Transform ballTrajectoryParticles;
	private ParticleSystem ballParticleSystem;
	private bool noteFillingEnabled;
	/// <summary>
	/// Particle emitter X from the previous frame, used to detect small forward steps.
	/// </summary>
	private float previousParticlesX;
	private bool cameraStopped;
	/// <summary>
	/// Shared scratch arrays sized for six strings. They are filled compactly, with one entry per
	/// fretted string, before being handed to a note group.
	/// </summary>
	private static Color32[] noteColors = new Color32[6];
	private static float[] noteZPositions = new float[6];
	private void Awake()
	{
		// Note filling is decided once, here. Setting changes made later are not picked up by this
		// instance.
		this.noteFillingEnabled = this.ShouldUseNoteFilling();
		this.SetCameraLookAhead();
		// Example: a ball scaled to 0.6 gives a radius of 0.3.
		this.ballRadius = 0.5f * this.ballTransform.localScale.x;
		this.ballParticleSystem = this.ballTrajectoryParticles.gameObject.GetComponent<ParticleSystem>();
		// Raises the particle renderer's sorting order above renderers left at the default of 0.
		this.ballParticleSystem.GetComponent<Renderer>().sortingOrder = 1;
		this.SetCameraPositionX(0f);
		this.ballPositionInterpolator = new PositionInterpolatorForTimeSpan();
		// Seeds the interpolator with the two outer points, so lookups work before any song is
		// loaded; PrepareBallPositionInterpolator later rebuilds it.
		this.ballPositionInterpolator.AddPosition(new PositionInterpolatorForTimeSpan.PositionPoint(-this.MaxExerciseExtent, Vector3.zero));
		this.ballPositionInterpolator.AddPosition(new PositionInterpolatorForTimeSpan.PositionPoint(this.MaxExerciseExtent, Vector3.zero));
		this.blockWidthsNoteByNote = new List<float>(6);
		// Copies the serialized pool settings into the typed controllers, then drops the
		// serialized references. chordPool and noteGroupPool are null afterwards, so nothing later
		// may read them.
		this.chordBlockPool.prototype = this.chordPool.prototype;
		this.chordBlockPool.storageRoot = this.chordPool.gameObject.transform;
		this.chordPool = null;
		this.singleNoteGroupPool.prototype = this.noteGroupPool.prototype;
		this.singleNoteGroupPool.storageRoot = this.noteGroupPool.gameObject.transform;
		this.noteGroupPool = null;
		// Static event; OnDestroy removes this handler.
		NotationManager.OnNotationChanged += this.NotationManager_OnNotationChanged;
	}
	/// <summary>
	/// Hooks tilt changes and registers ListenToSong to run once the song and evaluator are
	/// initialized. As a coroutine, it then waits frame by frame until exerciseSong is set.
	/// </summary>
	private IEnumerator Start()
	{
		this.cameraTilter.OnMainGameplayCameraTiltChanged += new Action<float>(this.CameraTilter_OnMainGameplayCameraTiltChanged);
		ExerciseSong.DoWithSongAndEvaluatorWhenInitialized(new Action<ExerciseSong, WelEvaluator>(this.ListenToSong));
		while (this.exerciseSong == null)
		{
			yield return null;
		}
	}
	/// <summary>
	/// Rebinds this component to a song. Shown blocks are recycled first, while their ids are still
	/// classified against the previous song. Old evaluator subscriptions are dropped, and the
	/// position-set handler moves from the old audio track to the new one. The string count comes
	/// from the open-string notes, and Initialize rebuilds the mapping, trajectory and labels.
	/// </summary>
	private void ListenToSong(ExerciseSong songToListen, WelEvaluator evaluator)
	{
		this.ClearAllCurrentlyShownEvents();
		this.exerciseSong = songToListen;
		this.subscriptions.Clear();
		// Each evaluated event is passed, through a UnityThreadSynced subscriber, to
		// HandleExerciseEventEvaluationsChanged for recoloring.
		this.subscriptions.Add(evaluator.EventEvaluated.Subscribe(new UnityThreadSynced<EventSuccessAndTiming>.Subscriber(this.HandleExerciseEventEvaluationsChanged)));
		this.subscriptions.Add(evaluator.AllEventsReset.Subscribe(delegate(Privaren.Utilities.Unit nothing)
		{
			// On a full reset, every index below the evaluator's data count gets its default
			// colors back. Ids without a shown block are skipped by the lookups inside
			// SetOriginalBlockColorsForEvent.
			int count = evaluator.mainExerciseData.Count;
			for (int i = 0; i < count; i++)
			{
				this.SetOriginalBlockColorsForEvent(i);
			}
		}));
		if (this.exerciseAudioTrack != null)
		{
			this.exerciseAudioTrack.OnSongPositionSet -= new Action<TimeSpan>(this.HandleSongPositionSet);
		}
		this.exerciseSong = songToListen;
		this.exerciseAudioTrack = songToListen.GetExerciseAudioTrack();
		this.exerciseAudioTrack.OnSongPositionSet += new Action<TimeSpan>(this.HandleSongPositionSet);
		// Counts the strings whose open-string note is not -1. For example, a six-entry array with
		// two -1 entries gives 4 strings.
		int num = evaluator.GetOpenStringMidiNotes().CountEntriesGreaterThan((sbyte)-1);
		this.gtrStringsRef.SetStringCount(num);
		this.Initialize(songToListen, songToListen.TempoTrack);
	}
	private void HandleSongPositionSet(TimeSpan time)
	{
		// A seek leaves the existing particle trail out of place, so it is cleared and the
		// look-ahead restarts.
		this.ResetBallTrajectory();
	}
	private void OnDestroy()
	{
		// Unhooks the audio track, notation, tilt and evaluator handlers that were added in Awake,
		// Start and ListenToSong.
		if (this.exerciseAudioTrack != null)
		{
			this.exerciseAudioTrack.OnSongPositionSet -= new Action<TimeSpan>(this.HandleSongPositionSet);
		}
		NotationManager.OnNotationChanged -= this.NotationManager_OnNotationChanged;
		this.cameraTilter.OnMainGameplayCameraTiltChanged -= new Action<float>(this.CameraTilter_OnMainGameplayCameraTiltChanged);
		this.subscriptions.Clear();
	}
	private void NotationManager_OnNotationChanged()
	{
		// The tab is active only when no notation is visible or when tab and staff are both shown.
		// Labels of every shown single note are then refreshed.
		base.gameObject.SetActive(NotationManager.CurrentVisibleNotations == NotationManager.NotationType.None || NotationManager.CurrentVisibleNotations == NotationManager.NotationType.TabAndStaff);
		foreach (SingleNoteGroup current in this.currentlyShowingSingleNoteGroups.Values)
		{
			foreach (SingleNote3DBlock current2 in current.SingleNote3DBlocks)
			{
				current2.UpdateLabels();
			}
		}
	}
	private bool ShouldUseNoteFilling()
	{
		// Note filling requires all three: the user setting, the test flag and the feature flag.
		return UserSettings.CurrentNoteDurationVisualization && ABTests.NoteDurationVisualisationOnGuitar.IsEnabled && Features.Latest.NoteDurationVisualisationEnabled;
	}
	/// <summary>
	/// Order matters here. The mapper must be built before the trajectory and the labels, because
	/// both convert times to X positions through it. The settings subscriptions are tied to this
	/// component's lifetime through AddTo.
	/// </summary>
	private void Initialize(ExerciseSong songToInitialize, TempoTrack tempoTrack)
	{
		this.timeToPositionMapper.CreateMappingFromExerciseSong(songToInitialize);
		this.PrepareBallPositionInterpolator(songToInitialize, tempoTrack, Features.Latest.IsBallBouncingBeforeSongDisabled);
		this.PrepareChordBlockNames(songToInitialize, tempoTrack);
		this.beatGridRef.Setup(this.gtrStringsRef.GetStringsSpanWidth());
		TabViewSettings.BallVisible.Subscribe(new Action<bool>(this.SetBallVisible)).AddTo(this);
		TabViewSettings.CameraStopped.Subscribe(new Action<bool>(this.SetCameraStopped)).AddTo(this);
		TabViewSettings.CameraOffsetChanged.Subscribe(new Action<TimeSpan>(this.UpdateCameraPosition)).AddTo(this);
	}
	/// <summary>
	/// Builds one ChordLabel per event so that a repeated chord name is not drawn on every block.
	/// Empty-named events and meta events get an empty label. A named event gets a label when it is
	/// the first named one, when its name differs from the last labelled event, or when it repeats
	/// that name in a different measure more than one X unit further on. For example, C, C, G, G
	/// within one measure gives C, empty, G, empty.
	/// </summary>
	private void PrepareChordBlockNames(ExerciseSong songToInitialize, TempoTrack tempoTrack)
	{
		this.chordBlockLabels.Clear();
		int exerciseEventCount = songToInitialize.GetExerciseEventCount();
		// Index of the last event whose name was labelled; it stays -1 until the first named
		// non-meta event.
		int num = -1;
		for (int i = 0; i < exerciseEventCount; i++)
		{
			string name = songToInitialize[i].Name;
			bool flag = string.IsNullOrEmpty(name);
			bool flag2 = songToInitialize[i].Type.IsMetaEvent();
			if (flag)
			{
				this.chordBlockLabels.Add(TabBlocks.ChordLabel.Empty);
			}
			else if (flag2 && !flag)
			{
				this.chordBlockLabels.Add(TabBlocks.ChordLabel.Empty);
			}
			else if (num == -1)
			{
				this.chordBlockLabels.Add(new TabBlocks.ChordLabel(name));
				num = i;
			}
			else
			{
				string b = songToInitialize[num].Name;
				if (b != name)
				{
					this.chordBlockLabels.Add(new TabBlocks.ChordLabel(name));
					num = i;
				}
				else
				{
					TimeSpan start = songToInitialize[num].Time.Start;
					float position = this.timeToPositionMapper.GetPosition(start);
					TimeSpan start2 = songToInitialize[i].Time.Start;
					float position2 = this.timeToPositionMapper.GetPosition(start2);
					int measureIndex = tempoTrack.GetMeasureIndex(start2);
					int measureIndex2 = tempoTrack.GetMeasureIndex(start);
					// Same name across a measure boundary: the event is relabelled only if it has
					// moved more than one unit. The reference moves to this event even when its
					// label stays empty, so later events compare against the new measure.
					bool flag3 = measureIndex != measureIndex2;
					if (flag3)
					{
						// Example: with the reference at X 10.0, an event at X 11.5 gets a new
						// label, while one at 10.8 stays empty.
						if (position2 > position + 1f)
						{
							this.chordBlockLabels.Add(new TabBlocks.ChordLabel(name));
						}
						else
						{
							this.chordBlockLabels.Add(TabBlocks.ChordLabel.Empty);
						}
						num = i;
					}
					else
					{
						this.chordBlockLabels.Add(TabBlocks.ChordLabel.Empty);
					}
				}
			}
		}
	}
	/// <summary>
	/// Rebuilds the ball trajectory as timed hit points. It adds the far-past point, lead-in points
	/// on beats before the first event, one point at each event start except arpeggio regions, and
	/// finally the far-future point.
	/// </summary>
	private void PrepareBallPositionInterpolator(ExerciseSong exerciseSong, TempoTrack tempoTrack, bool useFlatSpeedEntirePublicTest)
	{
		this.ballPositionInterpolator.Clear();
		PositionInterpolatorForTimeSpan.PositionPoint value = new PositionInterpolatorForTimeSpan.PositionPoint(-this.MaxExerciseExtent, Vector3.zero);
		this.ballPositionInterpolator.AddPosition(value);
		int exerciseEventCount = this.exerciseSong.GetExerciseEventCount();
		// The lead-in reads event 0, so it is added only when there is at least one event.
		if (exerciseEventCount > 0)
		{
			this.AddBallHitPositionsForTempoBlocksBeforeFirstEvent(exerciseSong, tempoTrack, useFlatSpeedEntirePublicTest);
		}
		for (int i = 0; i < exerciseEventCount; i++)
		{
			// Arpeggio regions get no hit point; the ball passes over them between the
			// neighbouring events.
			if (!this.ShouldUseArpeggioRegion(i))
			{
				Vector3 ballHitPositionForEvent = this.GetBallHitPositionForEvent(exerciseSong, i);
				TimeSpan start = exerciseSong[i].Time.Start;
				PositionInterpolatorForTimeSpan.PositionPoint value2 = new PositionInterpolatorForTimeSpan.PositionPoint(start, ballHitPositionForEvent);
				this.ballPositionInterpolator.AddPosition(value2);
			}
		}
		PositionInterpolatorForTimeSpan.PositionPoint value3 = new PositionInterpolatorForTimeSpan.PositionPoint(this.MaxExerciseExtent, Vector3.zero);
		this.ballPositionInterpolator.AddPosition(value3);
	}
	/// <summary>
	/// Adds hit points before the first event so the ball bounces on the count-in beats. Y is the
	/// top of the grid blocks plus the radius. Z is the lane of the first non-arpeggio event, so
	/// the ball is already in line when play starts. With the flag set, only the first beat and
	/// time zero are added, which gives a flat glide. Otherwise every beat earlier than 0.1 s
	/// before the first event gets a point. For example, beats at 0, 0.5, 1.0 and 1.5 s with the
	/// first event at 1.5 s give points at 0, 0.5 and 1.0.
	/// </summary>
	private void AddBallHitPositionsForTempoBlocksBeforeFirstEvent(ExerciseSong exerciseSong, TempoTrack tempoTrack, bool useFlatSpeedEntirePublicTest)
	{
		float firstEventZPosition = this.GetFirstEventZPosition();
		float y = this.beatGridRef.GetBlocksTopYPosition() + this.ballRadius;
		// The 0.1 s margin keeps a lead-in beat that falls on the first event's start from
		// becoming a second point at that time.
		TimeSpan t = this.exerciseSong[0].Time.Start - TimeSpan.FromSeconds(0.1);
		TimeSpan[] beatPositions = tempoTrack.GetBeatPositions();
		if (useFlatSpeedEntirePublicTest)
		{
			this.AddPointToBallTrajectory(beatPositions[0], y, firstEventZPosition);
			this.AddPointToBallTrajectory(TimeSpan.Zero, y, firstEventZPosition);
			return;
		}
		int num = 0;
		while (beatPositions[num] < t)
		{
			this.AddPointToBallTrajectory(beatPositions[num], y, firstEventZPosition);
			num++;
		}
	}
	/// <summary>
	/// Z lane of the first event that gets a hit point, or 0 when every event is an arpeggio
	/// region.
	/// </summary>
	private float GetFirstEventZPosition()
	{
		int firstNonArpeggioRegionEventId = this.GetFirstNonArpeggioRegionEventId(this.exerciseSong.GetExerciseEventCount());
		if (firstNonArpeggioRegionEventId == -1)
		{
			return 0f;
		}
		return this.GetBallHitPositionForEvent(this.exerciseSong, firstNonArpeggioRegionEventId).z;
	}
	private int GetFirstNonArpeggioRegionEventId(int exerciseEventCount)
	{
		for (int i = 0; i < exerciseEventCount; i++)
		{
			if (!this.ShouldUseArpeggioRegion(i))
			{
				return i;
			}
		}
		return -1;
	}
	/// <summary>
	/// Gives the point where the ball touches down for an event. X comes from the event start time
	/// and Y is the ball radius. Z is the center of the active string span for a chord, or the Z of
	/// the first active string for single notes. Missing indexes fall back to strings 0 and 5.
	/// </summary>
	public Vector3 GetBallHitPositionForEvent(ExerciseSong songToUse, int exerciseEventId)
	{
		ExerciseEvent exerciseEvent = songToUse[exerciseEventId];
		int num = exerciseEvent.GetLastActiveStringIndex() ?? 0;
		int num2 = exerciseEvent.GetFirstActiveStringIndex() ?? 5;
		bool flag = this.ShouldUseChord(exerciseEventId);
		float num3 = 0f;
		if (flag)
		{
			// The span height is discarded; only the span center is kept, and it is used as the
			// ball's Z.
			float num4 = 1f;
			this.GetBlockPositionOnStrings(num, num2, out num4, out num3);
		}
		else
		{
			num3 = this.gtrStringsRef.GetGuitarStringObjects()[num2].transform.localPosition.z;
		}
		TimeSpan start = exerciseEvent.Time.Start;
		float position = this.timeToPositionMapper.GetPosition(start);
		return new Vector3(position, this.ballRadius, num3);
	}
	private void AddPointToBallTrajectory(TimeSpan time, float yPosition, float zPosition)
	{
		// X comes from the mapper, so the point lines up with the blocks drawn for that time.
		float position = this.timeToPositionMapper.GetPosition(time);
		PositionInterpolatorForTimeSpan.PositionPoint value = new PositionInterpolatorForTimeSpan.PositionPoint(time, new Vector3(position, yPosition, zPosition));
		this.ballPositionInterpolator.AddPosition(value);
	}
	/// <summary>
	/// Recolors the evaluated event's block unless feedback is turned off or the event is a meta
	/// event. The Success flag is passed on as the duration-filling switch.
	/// </summary>
	private void HandleExerciseEventEvaluationsChanged(EventSuccessAndTiming exerciseEventEvaluations)
	{
		if (AdLessonController.Instance.NoFeedbackToUser)
		{
			return;
		}
		if (exerciseEventEvaluations.Event.Type.IsMetaEvent())
		{
			return;
		}
		this.SetEventColor(exerciseEventEvaluations.EventId, ScoreMainController.GetNoteEvaluationColor(exerciseEventEvaluations), exerciseEventEvaluations.Success);
	}
	private void Update()
	{
		// Nothing runs until a song's audio track is bound, and nothing runs in chord-play mode.
		if (this.exerciseAudioTrack == null || MiniGameMain.gameType == MiniGameType.Chord_Play)
		{
			return;
		}
		// The camera step comes first, because the later steps read the cameraPlaybackPosition and
		// camera X that it sets.
		this.UpdateCameraPositionIfNotStopped();
		this.UpdateBlocksThatShouldBeShown();
		this.UpdateBlockBouncing();
		this.UpdateBallPosition();
		this.beatGridRef.UpdateGridObjects(this.exerciseSong.TempoTrack, this.timeToPositionMapper, this.cameraPlaybackPosition);
	}
	/// <summary>
	/// Places the ball at the camera playback time and the particle emitter further along the same
	/// trajectory, by the growing look-ahead.
	/// </summary>
	private void UpdateBallPosition()
	{
		this.ballTransform.localPosition = this.GetBallTrajectoryPositionAtTime(this.cameraPlaybackPosition);
		Vector3 ballTrajectoryPositionAtTime = this.GetBallTrajectoryPositionAtTime(this.cameraPlaybackPosition + this.currentTrajectoryAheadSeconds);
		this.ballTrajectoryParticles.localPosition = ballTrajectoryPositionAtTime;
		float num = ballTrajectoryPositionAtTime.x - this.previousParticlesX;
		this.previousParticlesX = ballTrajectoryPositionAtTime.x;
		// Emission is on only for small forward steps. A backward move or a jump of 1 unit or more
		// stops particles being spread across the gap. For example, moving from 12.3 to 12.5
		// emits, while moving from 12.3 to 20 does not.
		bool enabled = num > 0f && num < 1f;
		// EmissionModule is a struct view onto the system, so setting enabled on the local copy
		// still changes the live particle system.
		if (this.ballParticleSystem.emission.enabled != enabled)
		{
			ParticleSystem.EmissionModule emission = this.ballParticleSystem.emission;
			emission.enabled = enabled;
		}
		bool isPlaying = this.ballParticleSystem.isPlaying;
		bool flag = this.exerciseAudioTrack.PlaybackStatus == PlaybackState.Playing;
		if (flag)
		{
			// While playing, the look-ahead grows by 0.02 s per frame, so after a reset it takes
			// 100 frames to reach the 2 s maximum.
			this.currentTrajectoryAheadSeconds += TimeSpan.FromSeconds(0.02);
			if (this.currentTrajectoryAheadSeconds > this.trajectoryAheadSeconds)
			{
				this.currentTrajectoryAheadSeconds = this.trajectoryAheadSeconds;
			}
		}
		// Slower playback keeps particles alive longer: an inverse of 2 gives a 10 s lifetime. The
		// trail is cleared whenever the speed changes.
		float num2 = (float)this.exerciseAudioTrack.PlaybackSpeedInverse;
		if (num2 != this.previousPlaybackSpeedInverse)
		{
			this.ballParticleSystem.startLifetime = 5f * num2;
			this.ResetBallTrajectory();
			this.previousPlaybackSpeedInverse = num2;
		}
		// Keeps the particle system's play state in step with the audio playback state.
		if (isPlaying && !flag)
		{
			this.ballParticleSystem.Pause();
			return;
		}
		if (!isPlaying && flag)
		{
			this.ballParticleSystem.Play();
		}
	}
	/// <summary>
	/// Clears the particles and sets the look-ahead back to zero, so the emitter starts at the ball
	/// again and then moves ahead.
	/// </summary>
	public void ResetBallTrajectory()
	{
		this.ballParticleSystem.Clear();
		this.currentTrajectoryAheadSeconds = TimeSpan.Zero;
	}
	/// <summary>
	/// PositionBefore returns the point before the time and, through out, the point after it. The
	/// code interpolates linearly between these two points and adds a parabolic hop whose height
	/// grows with the time gap between them. The hop is split by camera tilt: the vertical part is
	/// scaled by cos(tilt − 45°), and the Z part is that times sin(tilt − 45°), so at 45° the hop
	/// is purely vertical. For example, points 0.5 s apart give a multiplier of 1.5, so the hop
	/// peaks 1.5 units high halfway.
	/// </summary>
	public Vector3 GetBallTrajectoryPositionAtTime(TimeSpan time)
	{
		int num = 0;
		int num2 = this.ballPositionInterpolator.PositionBefore(time, out num);
		int count = this.ballPositionInterpolator.points.Count;
		// If either index lies past the list, the origin is returned.
		if (num >= count || num2 >= count)
		{
			return Vector3.zero;
		}
		List<PositionInterpolatorForTimeSpan.PositionPoint> points = this.ballPositionInterpolator.points;
		float t = PositionInterpolatorForTimeSpan.InverseLerp(time, points[num2].time, points[num].time);
		Vector3 vector = PositionInterpolatorForTimeSpan.Lerp(points[num2].position, points[num].position, t);
		float trajectoryHeight = TabBlocks.GetTrajectoryHeight(t);
		TimeSpan difference = points[num].time - points[num2].time;
		float num3 = TabBlocks.GetBallHeightMultiplier(difference);
		float num4 = trajectoryHeight * num3;
		// Converts degrees to radians.
		float num5 = 0.017453292f * (this.cameraTilter.TiltAngleDegrees - 45f);
		num4 *= Mathf.Cos(num5);
		float num6 = num4 * Mathf.Sin(num5);
		vector.y += num4;
		vector.z += num6;
		return vector;
	}
	/// <summary>
	/// Parabola 4t(1 − t): it is 0 at both ends and peaks at 1 when t is 0.5, while t = 0.25 gives
	/// 0.75.
	/// </summary>
	public static float GetTrajectoryHeight(float lerpValue)
	{
		return (4f - 4f * lerpValue) * lerpValue;
	}
	/// <summary>
	/// Gives three units of height per second of gap, capped at 5. For example, 1 s gives 3, and 2
	/// s would give 6 but is capped to 5.
	/// </summary>
	public static float GetBallHeightMultiplier(TimeSpan difference)
	{
		float num = (float)(3.0 * difference.TotalSeconds);
		if (num > 5f)
		{
			num = 5f;
		}
		return num;
	}
	/// <summary>
	/// Recomputes the visible event window and touches blocks only when either end of the window
	/// has moved.
	/// </summary>
	private void UpdateBlocksThatShouldBeShown()
	{
		int exerciseEventCount = this.exerciseSong.GetExerciseEventCount();
		if (exerciseEventCount == 0)
		{
			return;
		}
		int firstEventIdToShow = this.GetFirstEventIdToShow();
		int lastEventIdToShow = this.GetLastEventIdToShow();
		if (firstEventIdToShow != this.previousFirstEventId || lastEventIdToShow != this.previousLastEventId)
		{
			this.ShowEventsOnRange(firstEventIdToShow, lastEventIdToShow, this.previousFirstEventId, this.previousLastEventId);
			this.previousFirstEventId = firstEventIdToShow;
			this.previousLastEventId = lastEventIdToShow;
		}
	}
	/// <summary>
	/// A chord takes priority over an arpeggio region, and any other event becomes a single-note
	/// group. The block is registered under its id before X is set and default colors are applied,
	/// because SetOriginalBlockColorsForEvent finds the block through the dictionaries.
	/// </summary>
	private void ShowEvent(int exerciseEventId)
	{
		bool flag = this.ShouldUseChord(exerciseEventId);
		bool flag2 = this.ShouldUseArpeggioRegion(exerciseEventId);
		GameObject gameObject = null;
		if (flag)
		{
			TabChordBlock tabChordBlock = this.ShowChord(exerciseEventId);
			this.currentlyShowingChordEvents.Add(exerciseEventId, tabChordBlock);
			gameObject = tabChordBlock.gameObject;
		}
		else if (flag2)
		{
			TabChordBlock tabChordBlock2 = this.ShowArpeggioRegion(exerciseEventId);
			this.currentlyShowingChordEvents.Add(exerciseEventId, tabChordBlock2);
			gameObject = tabChordBlock2.gameObject;
		}
		else
		{
			SingleNoteGroup singleNoteGroup = this.ShowNoteGroup(exerciseEventId);
			this.currentlyShowingSingleNoteGroups.Add(exerciseEventId, singleNoteGroup);
			gameObject = singleNoteGroup.gameObject;
		}
		this.SetEventXPosition(gameObject.transform, exerciseEventId);
		this.SetOriginalBlockColorsForEvent(exerciseEventId);
	}
	/// <summary>
	/// Builds a single-note group for an event, with one note block per string whose fret is 0 or
	/// more, in string order. Widths, fret and note labels, and expression marks are then set per
	/// note, using the previous, current and next loaded beats and any loaded score notes.
	/// </summary>
	private SingleNoteGroup ShowNoteGroup(int exerciseEventId)
	{
		SingleNoteGroup fromPool = this.singleNoteGroupPool.GetFromPool();
		fromPool.NoteFillingEnabled = this.noteFillingEnabled;
		Transform transform = fromPool.transform;
		transform.parent = this.tabBlocksParent;
		transform.localScale = Vector3.one;
		transform.SetLocalZ(0f);
		transform.SetLocalY(0f);
		GameObject[] guitarStringObjects = this.gtrStringsRef.GetGuitarStringObjects();
		IFrets iFrets = this.exerciseSong[exerciseEventId];
		// Compact index into the group's note blocks: it advances only on fretted strings, while
		// num2 walks every string.
		int num = 0;
		int num2 = 0;
		int length = iFrets.Length;
		while (num2 < length)
		{
			int num3 = iFrets[num2];
			if (num3 >= 0)
			{
				TabBlocks.noteZPositions[num] = guitarStringObjects[num2].transform.localPosition.z;
				num++;
			}
			num2++;
		}
		// Only the first num entries of the shared array were written for this event; entries
		// after them keep values from earlier events.
		fromPool.ReserveNotes(num);
		fromPool.SetNoteZPositions(TabBlocks.noteZPositions);
		fromPool.SetNotesTiltAngle(this.cameraTilter.TiltAngleDegrees);
		float blockWidth = this.GetBlockWidth(exerciseEventId);
		this.blockWidthsNoteByNote = this.GetBlockWidthsNoteByNote(exerciseEventId);
		LoadedGuitarProNotes loadedGuitarProNotes = SingletonBehaviour<MainGameplayController>.Instance.LoadedGuitarProNotes;
		Beat beat = null;
		Beat beat2 = null;
		Beat beat3 = null;
		// The loaded beat list is indexed without meta events, so the beat index is the event id
		// minus the meta events before it. For example, event 7 with two earlier meta events uses
		// beat 5.
		int num4 = exerciseEventId - this.exerciseSong.GetPrecedingMetaEventCount(exerciseEventId);
		if (loadedGuitarProNotes != null && num4 < loadedGuitarProNotes.LoadedGuitarProBeats.Count)
		{
			beat2 = loadedGuitarProNotes.LoadedGuitarProBeats[num4];
			if (num4 > 0)
			{
				beat = loadedGuitarProNotes.LoadedGuitarProBeats[num4 - 1];
			}
			if (num4 < loadedGuitarProNotes.LoadedGuitarProBeats.Count - 1)
			{
				beat3 = loadedGuitarProNotes.LoadedGuitarProBeats[num4 + 1];
			}
		}
		IActions iActions = this.exerciseSong[exerciseEventId];
		num = 0;
		int num5 = 0;
		int length2 = iFrets.Length;
		while (num5 < length2)
		{
			int num6 = iFrets[num5];
			if (num6 >= 0)
			{
				PhoneGuitarTab.Tablature.GuitarPro.Note note = LoadedGuitarProNotes.GetNoteForString(beat, num5);
				PhoneGuitarTab.Tablature.GuitarPro.Note note2 = LoadedGuitarProNotes.GetNoteForString(beat2, num5);
				PhoneGuitarTab.Tablature.GuitarPro.Note note3 = LoadedGuitarProNotes.GetNoteForString(beat3, num5);
				bool flag = !LoadedGuitarProNotes.IsStringTapped(note);
				bool flag2 = !LoadedGuitarProNotes.IsStringTapped(note2);
				int num7 = 0;
				// Fret step to the next beat on the same string; for example, fret 5 followed by 7
				// gives 2. It is 0 when either note is missing.
				if (note2 != null && note3 != null)
				{
					num7 = note3.FretNumber - note2.FretNumber;
				}
				SingleNote3DBlock singleNote3DBlock = fromPool.SingleNote3DBlocks[num];
				// Per-note widths are used only when there is one duration per string slot;
				// otherwise every note gets the whole event width.
				if (this.blockWidthsNoteByNote.Count == iFrets.Length)
				{
					singleNote3DBlock.SetNoteWidth(this.blockWidthsNoteByNote[num5], flag, flag2);
				}
				else
				{
					singleNote3DBlock.SetNoteWidth(blockWidth, flag, flag2);
				}
				// Muted strings show X as the fret label and no note name.
				if (iActions[num5] == StringAction.Mute)
				{
					singleNote3DBlock.SetFretLabelText("X", true);
					singleNote3DBlock.SetNoteLabelText(string.Empty, true);
					singleNote3DBlock.UpdateLabels();
				}
				else
				{
					singleNote3DBlock.SetFretLabelText(NoteNameFormatter.GetGuitarNoteNameNumeric(num6), true);
					singleNote3DBlock.SetNoteLabelText(NoteNameFormatter.GetGuitarNoteNameCountOnly(num5, num6), true);
					singleNote3DBlock.UpdateLabels();
				}
				EffectsOnNote effects = null;
				if (note2 != null)
				{
					effects = note2.Effects;
				}
				singleNote3DBlock.expression.ShowExpression(effects, num7);
				// When the score data has a note on this string for this event, the expression is
				// set again from that note and the next event's note on the same string, which may
				// be null.
				MusicScore.Note frettedNoteForEventOnString = this.GetFrettedNoteForEventOnString(exerciseEventId, num5);
				if (frettedNoteForEventOnString != null)
				{
					MusicScore.Note targetNote = this.GetFrettedNoteForEventOnString(exerciseEventId + 1, num5);
					singleNote3DBlock.expression.ShowExpression(frettedNoteForEventOnString, targetNote);
				}
				num++;
			}
			num5++;
		}
		return fromPool;
	}
	/// <summary>
	/// Returns the first score note of the event on the given string. It returns null when score
	/// data is missing, when the id is out of range, or when no note has that string.
	/// </summary>
	private MusicScore.Note GetFrettedNoteForEventOnString(int exerciseEventId, int stringIndex)
	{
		List<MusicScore.Note> musicScoreNotesForEvent = this.GetMusicScoreNotesForEvent(exerciseEventId);
		if (musicScoreNotesForEvent == null)
		{
			return null;
		}
		for (int i = 0; i < musicScoreNotesForEvent.Count; i++)
		{
			MusicScore.Note note = musicScoreNotesForEvent[i];
			if (note.StringAndFret != null && note.StringAndFret.StringIndex == stringIndex)
			{
				return note;
			}
		}
		return null;
	}
	private List<MusicScore.Note> GetMusicScoreNotesForEvent(int exerciseEventId)
	{
		List<List<MusicScore.Note>> loadedMusicXmlNotes = SingletonBehaviour<MainGameplayController>.Instance.LoadedMusicXmlNotes;
		if (loadedMusicXmlNotes == null)
		{
			return null;
		}
		if (0 <= exerciseEventId && exerciseEventId < loadedMusicXmlNotes.Count)
		{
			return loadedMusicXmlNotes[exerciseEventId];
		}
		return null;
	}
	/// <summary>
	/// Applies an evaluation color to a shown block. Arpeggio regions are forced to alpha 0.25 so
	/// they stay translucent. When filling is requested, the block also gets the ball's X offset
	/// from the event start and the milliseconds left until the event ends, both taken from the
	/// camera playback time. A null color, or an event whose block is not shown, does nothing.
	/// </summary>
	public void SetEventColor(int exerciseEventId, Color? noteColor, bool shouldIndicateDurationFilling)
	{
		if (noteColor == null)
		{
			return;
		}
		Color value = noteColor.Value;
		bool flag = this.ShouldUseChord(exerciseEventId);
		bool flag2 = this.ShouldUseArpeggioRegion(exerciseEventId);
		float ballPositionXOffset = this.GetBallPositionXOffset(exerciseEventId);
		float timeToEventEnd = this.GetTimeToEventEnd(exerciseEventId);
		if (flag || flag2)
		{
			value.a = (flag2 ? 0.25f : value.a);
			TabChordBlock tabChordBlock;
			if (!this.currentlyShowingChordEvents.TryGetValue(exerciseEventId, out tabChordBlock))
			{
				return;
			}
			tabChordBlock.SetColor(value);
			if (shouldIndicateDurationFilling)
			{
				tabChordBlock.SetGradualFillerParameters(this.timeToPositionMapper, ballPositionXOffset, timeToEventEnd);
				return;
			}
		}
		else
		{
			SingleNoteGroup singleNoteGroup;
			if (!this.currentlyShowingSingleNoteGroups.TryGetValue(exerciseEventId, out singleNoteGroup))
			{
				return;
			}
			singleNoteGroup.SetOneColorForAllNotes(value);
			if (shouldIndicateDurationFilling)
			{
				singleNoteGroup.SetGradualFillerParameters(this.timeToPositionMapper, ballPositionXOffset, timeToEventEnd);
			}
		}
	}
	/// <summary>
	/// The offset is positive once playback is past the event start. For example, the camera time
	/// at X 22 and the event at X 20 give 2.
	/// </summary>
	private float GetBallPositionXOffset(int exerciseEventId)
	{
		float position = this.timeToPositionMapper.GetPosition(this.cameraPlaybackPosition);
		TimeSpan start = this.exerciseSong[exerciseEventId].Time.Start;
		float position2 = this.timeToPositionMapper.GetPosition(start);
		float num = position - position2;
		return num;
	}
	/// <summary>
	/// The result is in milliseconds and turns negative once the event has ended.
	/// </summary>
	private float GetTimeToEventEnd(int exerciseEventId)
	{
		TimeSpan end = this.exerciseSong[exerciseEventId].Time.End;
		float num = (float)(end - this.cameraPlaybackPosition).TotalMilliseconds;
		return num;
	}
	/// <summary>
	/// Restores default colors. Chord-style blocks take their color from the chord name, with
	/// arpeggio regions at alpha 0.25. Single notes are colored by finger, and muted strings get
	/// the X color. Note colors are written compactly in string order, matching how ShowNoteGroup
	/// laid out the note blocks.
	/// </summary>
	private void SetOriginalBlockColorsForEvent(int exerciseEventId)
	{
		bool flag = this.ShouldUseChord(exerciseEventId);
		bool flag2 = this.ShouldUseArpeggioRegion(exerciseEventId);
		if (flag || flag2)
		{
			TabChordBlock tabChordBlock;
			if (this.currentlyShowingChordEvents.TryGetValue(exerciseEventId, out tabChordBlock))
			{
				string name = this.exerciseSong[exerciseEventId].Name;
				Color chordBlockColor = ScoreMainController.GetChordBlockColor(name);
				chordBlockColor.a = (flag2 ? 0.25f : chordBlockColor.a);
				tabChordBlock.SetColor(chordBlockColor);
				return;
			}
		}
		else
		{
			SingleNoteGroup singleNoteGroup;
			if (this.currentlyShowingSingleNoteGroups.TryGetValue(exerciseEventId, out singleNoteGroup))
			{
				int num = 0;
				ExerciseEvent exerciseEvent = this.exerciseSong[exerciseEventId];
				IFrets iFrets = exerciseEvent;
				IActions iActions = exerciseEvent;
				ReadonlyArray<sbyte> fingers = exerciseEvent.Fingers;
				for (int i = 0; i < exerciseEvent.StringCount; i++)
				{
					int val = (int)iFrets[i];
					if (val >= 0)
					{
						if (iActions[i] == StringAction.Mute)
						{
							TabBlocks.noteColors[num] = ScoreMainController.XChordBlockColor;
						}
						else
						{
							TabBlocks.noteColors[num] = ScoreMainController.GetNoteColorForFinger(fingers[i]);
						}
						num++;
					}
				}
				singleNoteGroup.SetNoteColors(TabBlocks.noteColors);
			}
		}
	}
	/// <summary>
	/// Builds a bouncing chord block over the event's active strings. Y is the span center and the
	/// height is the span plus one string gap. The width is the event's X length minus 0.1, which
	/// leaves a gap before the next block. Labels come from the precomputed chordBlockLabels, so
	/// repeated chords show empty labels. Strum direction is read from the action of string 0 only.
	/// </summary>
	private TabChordBlock ShowChord(int exerciseEventId)
	{
		TabChordBlock fromPool = this.chordBlockPool.GetFromPool();
		fromPool.NoteFillingEnabled = this.noteFillingEnabled;
		fromPool.SetBounceEnabled(true);
		Transform transform = fromPool.transform;
		transform.parent = this.tabBlocksParent;
		transform.localScale = Vector3.one;
		ExerciseEvent exerciseEvent = this.exerciseSong[exerciseEventId];
		int num = exerciseEvent.GetLastActiveStringIndex() ?? 0;
		int num2 = exerciseEvent.GetFirstActiveStringIndex() ?? 5;
		float num3 = 1f;
		float num4 = 0f;
		this.GetBlockPositionOnStrings(num, num2, out num3, out num4);
		transform.SetLocalZ(0f);
		transform.SetLocalY(num4);
		float blockWidth = this.GetBlockWidth(exerciseEventId);
		fromPool.SetBlockWidth(blockWidth - 0.1f);
		fromPool.SetChordBlockStringSpan(num3);
		this.SetChordNameToBlock(exerciseEventId, fromPool);
		fromPool.SetChordTextLabelSizes(0.25f, 0.2f);
		fromPool.mainLabel.gameObject.transform.localPosition = new Vector3(0.6f, 0.2f, 0f);
		fromPool.secondaryLabel.gameObject.transform.localPosition = new Vector3(1f, 0.2f, -0.48f);
		fromPool.mainLabel.gameObject.transform.localEulerAngles = new Vector3(90f, 0f, 0f);
		fromPool.secondaryLabel.gameObject.transform.localEulerAngles = new Vector3(90f, 0f, 0f);
		IActions actions = this.exerciseSong[exerciseEventId];
		if (actions[0] == StringAction.StrumDown)
		{
			fromPool.SetStrumDirection(TabChordBlock.StrumDirection.Down);
		}
		else if (actions[0] == StringAction.StrumUp)
		{
			fromPool.SetStrumDirection(TabChordBlock.StrumDirection.Up);
		}
		else
		{
			fromPool.SetStrumDirection(TabChordBlock.StrumDirection.Unknown);
		}
		fromPool.SetDefaultRenderQueue();
		return fromPool;
	}
	/// <summary>
	/// Builds a non-bouncing block across every string, pushed back to Z −0.5 and given the full
	/// event width. Unlike chords, it always shows its own name split by ChordLabel. Its labels are
	/// smaller and turned to the tilt angle current at creation time.
	/// </summary>
	private TabChordBlock ShowArpeggioRegion(int exerciseEventId)
	{
		TabChordBlock fromPool = this.chordBlockPool.GetFromPool();
		fromPool.NoteFillingEnabled = this.noteFillingEnabled;
		fromPool.SetBounceEnabled(false);
		Transform transform = fromPool.transform;
		transform.parent = this.tabBlocksParent;
		transform.localScale = Vector3.one;
		int num = this.gtrStringsRef.StringCount - 1;
		float num2 = 1f;
		float num3 = 0f;
		this.GetBlockPositionOnStrings(0, num, out num2, out num3);
		transform.SetLocalZ(-0.5f);
		transform.SetLocalY(num3);
		float blockWidth = this.GetBlockWidth(exerciseEventId);
		fromPool.SetBlockWidth(blockWidth);
		fromPool.SetChordBlockStringSpan(num2);
		string name = this.exerciseSong[exerciseEventId].Name;
		TabBlocks.ChordLabel chordLabel = new TabBlocks.ChordLabel(name);
		fromPool.SetChordTextLabelSizes(0.18f, 0.16f);
		fromPool.SetChordTextLabels(chordLabel.MainLabel, chordLabel.SecondaryLabel);
		fromPool.mainLabel.gameObject.transform.localPosition = new Vector3(0.6f, 0.6f, 4.5f);
		fromPool.secondaryLabel.gameObject.transform.localPosition = new Vector3(1f, 0.6f, 4.04f);
		float tiltAngleDegrees = this.cameraTilter.TiltAngleDegrees;
		fromPool.mainLabel.gameObject.transform.localEulerAngles = new Vector3(tiltAngleDegrees, 0f, 0f);
		fromPool.secondaryLabel.gameObject.transform.localEulerAngles = new Vector3(tiltAngleDegrees, 0f, 0f);
		fromPool.SetStrumDirection(TabChordBlock.StrumDirection.Unknown);
		fromPool.SetArpeggioRegionRenderQueue();
		return fromPool;
	}
	private void SetChordNameToBlock(int exerciseEventId, TabChordBlock chordBlockObject)
	{
		// PrepareChordBlockNames must have run for the current song, since this list is indexed by
		// event id.
		TabBlocks.ChordLabel chordLabel = this.chordBlockLabels[exerciseEventId];
		chordBlockObject.SetChordTextLabels(chordLabel.MainLabel, chordLabel.SecondaryLabel);
	}
	private void SetEventXPosition(Transform blockObject, int exerciseEventId)
	{
		float eventXPosition = this.GetEventXPosition(exerciseEventId);
		blockObject.SetLocalX(eventXPosition);
	}
	private float GetEventXPosition(int exerciseEventId)
	{
		return this.timeToPositionMapper.GetPosition(this.exerciseSong[exerciseEventId].Time.Start);
	}
	/// <summary>
	/// The height is what gtrStringsRef reports between the two strings, plus one gap. The center
	/// is measured from the middle of the string set. For example, with 6 strings and a 0.4 gap,
	/// strings 0 and 2 give (−1 + 2.5) × 0.4 = 0.6.
	/// </summary>
	private void GetBlockPositionOnStrings(int firstStringIndex, int lastStringIndexInChord, out float blockHeight, out float blockYPos)
	{
		float distanceBetweenStrings = this.gtrStringsRef.DistanceBetweenStrings;
		blockHeight = this.gtrStringsRef.GetDistanceBetweenStrings(firstStringIndex, lastStringIndexInChord);
		blockHeight += distanceBetweenStrings;
		float num = 0.5f * (float)(this.gtrStringsRef.StringCount - 1);
		blockYPos = (-((float)(firstStringIndex + lastStringIndexInChord) * 0.5f) + num) * distanceBetweenStrings;
	}
	/// <summary>
	/// Width is the X distance from the start to start plus duration, measured through the mapper
	/// rather than a fixed scale.
	/// </summary>
	private float GetBlockWidth(int exerciseEventId)
	{
		TimeSpan start = this.exerciseSong[exerciseEventId].Time.Start;
		TimeSpan duration = this.exerciseSong[exerciseEventId].Time.Duration;
		float position = this.timeToPositionMapper.GetPosition(start);
		float position2 = this.timeToPositionMapper.GetPosition(start + duration);
		float num = position2 - position;
		return num;
	}
	/// <summary>
	/// Each per-note duration is measured from the event start, giving one width per entry. The
	/// returned list is the shared buffer, so its contents are replaced on the next call.
	/// </summary>
	private List<float> GetBlockWidthsNoteByNote(int exerciseEventId)
	{
		ExerciseEvent exerciseEvent = this.exerciseSong[exerciseEventId];
		this.blockWidthsNoteByNote.Clear();
		TimeSpan start = this.exerciseSong[exerciseEventId].Time.Start;
		float position = this.timeToPositionMapper.GetPosition(start);
		int num = 0;
		while (num < exerciseEvent.DurationsPerNote.Length)
		{
			TimeSpan timeSpan = exerciseEvent.DurationsPerNote[num];
			float position2 = this.timeToPositionMapper.GetPosition(start + timeSpan);
			this.blockWidthsNoteByNote.Add(position2 - position);
			num++;
		}
		return this.blockWidthsNoteByNote;
	}
	private bool ShouldUseChord(int exerciseEventId)
	{
		return this.exerciseSong.ShouldUseChord(exerciseEventId);
	}
	private bool ShouldUseArpeggioRegion(int exerciseEventId)
	{
		string name = this.exerciseSong[exerciseEventId].Name;
		ExerciseEventType type = this.exerciseSong[exerciseEventId].Type;
		// An event is an arpeggio region only when its type says so and it has a non-empty name.
		return name.Length > 0 && type == ExerciseEventType.ArpeggioRegion;
	}
	/// <summary>
	/// Ids are copied out first, because RemoveCurrentlyShownEvent edits the dictionaries being
	/// enumerated. Resetting the previous range to -1 makes the next update rebuild the whole
	/// window.
	/// </summary>
	private void ClearAllCurrentlyShownEvents()
	{
		List<int> list = new List<int>();
		foreach (KeyValuePair<int, TabChordBlock> current in this.currentlyShowingChordEvents)
		{
			list.Add(current.Key);
		}
		foreach (KeyValuePair<int, SingleNoteGroup> current2 in this.currentlyShowingSingleNoteGroups)
		{
			list.Add(current2.Key);
		}
		foreach (int current3 in list)
		{
			this.RemoveCurrentlyShownEvent(current3);
		}
		this.previousFirstEventId = -1;
		this.previousLastEventId = -1;
	}
	/// <summary>
	/// Looks the id up in the dictionary chosen by the event's current classification, so the event
	/// must still be classified as it was when shown. Negative ids, such as the initial -1 range,
	/// are ignored. Note groups are shrunk to zero notes before pooling, and returned blocks are
	/// moved to the local origin.
	/// </summary>
	private void RemoveCurrentlyShownEvent(int exerciseEventId)
	{
		if (exerciseEventId < 0)
		{
			return;
		}
		bool flag = this.ShouldUseChord(exerciseEventId);
		bool flag2 = this.ShouldUseArpeggioRegion(exerciseEventId);
		if (flag || flag2)
		{
			TabChordBlock tabChordBlock;
			if (this.currentlyShowingChordEvents.TryGetValue(exerciseEventId, out tabChordBlock))
			{
				this.currentlyShowingChordEvents.Remove(exerciseEventId);
				this.chordBlockPool.ReturnToPool(tabChordBlock);
				tabChordBlock.transform.localPosition = Vector3.zero;
				return;
			}
		}
		else
		{
			SingleNoteGroup singleNoteGroup;
			if (this.currentlyShowingSingleNoteGroups.TryGetValue(exerciseEventId, out singleNoteGroup))
			{
				this.currentlyShowingSingleNoteGroups.Remove(exerciseEventId);
				singleNoteGroup.ReserveNotes(0);
				this.singleNoteGroupPool.ReturnToPool(singleNoteGroup);
				singleNoteGroup.transform.localPosition = Vector3.zero;
			}
		}
	}
	/// <summary>
	/// Removes ids that fell off either end of the window, then shows every id in the new range
	/// that is not already shown. For example, going from 3–10 to 5–12 removes 3 and 4, keeps 5–10
	/// and shows 11 and 12.
	/// </summary>
	private void ShowEventsOnRange(int firstEventToShow, int lastEventToShow, int previousFirstEvent, int previousLastEvent)
	{
		for (int i = previousFirstEvent; i < firstEventToShow; i++)
		{
			this.RemoveCurrentlyShownEvent(i);
		}
		for (int j = previousLastEvent; j > lastEventToShow; j--)
		{
			this.RemoveCurrentlyShownEvent(j);
		}
		for (int k = firstEventToShow; k <= lastEventToShow; k++)
		{
			if (!this.currentlyShowingSingleNoteGroups.ContainsKey(k) && !this.currentlyShowingChordEvents.ContainsKey(k))
			{
				this.ShowEvent(k);
			}
		}
	}
	/// <summary>
	/// Starts at the last started event and walks back while events still end within 30 units left
	/// of the camera. The first event ending beyond that is kept as the window start. It returns 0
	/// before any event has started.
	/// </summary>
	private int GetFirstEventIdToShow()
	{
		int num = this.exerciseSong.GetLastStartedEventIndex();
		if (num == -1)
		{
			return 0;
		}
		float num2 = this.main3DCameraTransform.localPosition.x - 30f;
		for (; num > 0; num--)
		{
			float position = this.timeToPositionMapper.GetPosition(this.exerciseSong[num].Time.End);
			if (position < num2)
			{
				break;
			}
		}
		return num;
	}
	/// <summary>
	/// Walks forward from the next event to start until one starts more than 30 units right of the
	/// camera, and that event is included. The result is clamped to the last index, which is also
	/// returned when no event is pending.
	/// </summary>
	private int GetLastEventIdToShow()
	{
		int num = this.exerciseSong.GetNextStartingEventIndex();
		int exerciseEventCount = this.exerciseSong.GetExerciseEventCount();
		if (num == -1)
		{
			return exerciseEventCount - 1;
		}
		float num2 = this.main3DCameraTransform.localPosition.x + 30f;
		while (num < exerciseEventCount)
		{
			float position = this.timeToPositionMapper.GetPosition(this.exerciseSong[num].Time.Start);
			if (position > num2)
			{
				break;
			}
			num++;
		}
		if (num >= exerciseEventCount)
		{
			return exerciseEventCount - 1;
		}
		return num;
	}
	public void SetBallVisible(bool visibile)
	{
		this.ballTransform.gameObject.SetActive(visibile);
		this.ballTrajectoryParticles.gameObject.SetActive(visibile);
	}
	/// <summary>
	/// Note blocks follow the new tilt. The trail is cleared because the hop is split by tilt, so
	/// the old particles no longer lie on the ball's path.
	/// </summary>
	private void CameraTilter_OnMainGameplayCameraTiltChanged(float newTiltAngle)
	{
		foreach (KeyValuePair<int, SingleNoteGroup> current in this.currentlyShowingSingleNoteGroups)
		{
			current.Value.SetNotesTiltAngle(newTiltAngle);
		}
		this.ResetBallTrajectory();
	}
	/// <summary>
	/// While playing, bounces the newest started event's block once. The id is recorded even when
	/// no block is shown for it, so it is not retried.
	/// </summary>
	private void UpdateBlockBouncing()
	{
		if (this.exerciseAudioTrack.PlaybackStatus != PlaybackState.Playing)
		{
			return;
		}
		int lastStartedEventIndex = this.exerciseSong.GetLastStartedEventIndex();
		if (lastStartedEventIndex == this.lastBouncedEventId)
		{
			return;
		}
		TabChordBlock tabChordBlock;
		if (this.currentlyShowingChordEvents.TryGetValue(lastStartedEventIndex, out tabChordBlock))
		{
			tabChordBlock.DoVerticalBounce(-0.2f);
		}
		else
		{
			SingleNoteGroup singleNoteGroup;
			if (this.currentlyShowingSingleNoteGroups.TryGetValue(lastStartedEventIndex, out singleNoteGroup))
			{
				singleNoteGroup.DoVerticalBounce(-0.2f);
			}
		}
		this.lastBouncedEventId = lastStartedEventIndex;
	}
	public void SetCameraStopped(bool stopped)
	{
		this.cameraStopped = stopped;
	}
	private void UpdateCameraPositionIfNotStopped()
	{
		if (this.cameraStopped)
		{
			return;
		}
		this.UpdateCameraPosition();
	}
	public void UpdateCameraPosition()
	{
		this.UpdateCameraPosition(TimeSpan.Zero);
	}
	/// <summary>
	/// Captures the in-air playback position and places the camera at its X plus the aspect-based
	/// offset. The look-ahead argument shifts only the camera X, not cameraPlaybackPosition. When
	/// the strings object drifts more than 5 units from that X, it jumps to X + 2.5, so the strings
	/// follow the camera in steps rather than every frame.
	/// </summary>
	public void UpdateCameraPosition(TimeSpan ballLookahead)
	{
		this.cameraPlaybackPosition = this.exerciseAudioTrack.CurrentPlaybackPositionInAir;
		float position = this.timeToPositionMapper.GetPosition(this.cameraPlaybackPosition + ballLookahead);
		this.SetCameraPositionX(position + this.cameraPositionLookaheadPositionOffset);
		// Example: with the strings at 10 and the position at 16, the gap of 6 exceeds 5, so the
		// strings move to 18.5.
		if (Math.Abs(this.gtrStringsRef.transform.localPosition.x - position) > 5f)
		{
			this.gtrStringsRef.transform.SetLocalX(position + 2.5f);
		}
	}
	private void SetCameraPositionX(float newPositionX)
	{
		this.main3DCameraTransform.SetLocalX(newPositionX);
	}
	private void SetCameraLookAhead()
	{
		// Example: a 16:9 screen, with a ratio of about 1.78, gives an offset of about 3.56 units.
		float num = (float)Screen.width / (float)Screen.height;
		this.cameraPositionLookaheadPositionOffset = num * 2f;
	}
	/// <summary>
	/// Chord text split into a first character (main label) and the rest (secondary label).
	/// </summary>
	private class ChordLabel
	{
		public ChordLabel(string mainLabel, string secondaryLabel)
		{
			this.MainLabel = mainLabel;
			this.SecondaryLabel = secondaryLabel;
		}
		/// <summary>
		/// Example: "Am7" gives main "A" and secondary "m7", and a one-character name leaves the
		/// secondary label empty. Substring(0, 1) needs a non-empty name; both callers check for
		/// this first.
		/// </summary>
		public ChordLabel(string labelText)
		{
			this.MainLabel = labelText.Substring(0, 1);
			this.SecondaryLabel = string.Empty;
			if (labelText.Length > 1)
			{
				this.SecondaryLabel = labelText.Substring(1);
			}
		}
		/// <summary>
		/// Returns a new empty label on each access.
		/// </summary>
		public static TabBlocks.ChordLabel Empty
		{
			get
			{
				return new TabBlocks.ChordLabel(string.Empty, string.Empty);
			}
		}
		public string MainLabel
		{
			get;
			private set;
		}
		public string SecondaryLabel
		{
			get;
			private set;
		}
	}
}
