/*
 * Draws the exercise's events as 3D tab blocks laid along the guitar strings, and moves a camera
 * and a ball along the time axis as playback runs. Initialize stores the injected services.
 * Whenever new exercise data arrives after Start has created the ball interpolator, it rebuilds
 * the time-to-x mapping, the ball path and the chord labels. Each frame, Update moves the camera,
 * picks the window of events around it and bounces the block just reached. It then moves the ball
 * and its trail particles. Events find their block and precomputed chord labels through ClientData
 * keyed by this instance, so showing, recoloring and removing all look blocks up that way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Drasaren.WelEvaluator;
using PhoneGuitarTab.Tablature.GuitarPro;
using Zenject;
using UniRx;
using UnityEngine;
using Color = UnityEngine.Color;

public class TabBlocks : MGPMBlocks {
	[SerializeField] private PlaybackTimeTo3DPositionMapper timeToPositionMapper = null;
	[SerializeField] private BeatGridObjects BeatGridRef;
	[SerializeField] private GtrStringObjects gtrStringsRef;
	[SerializeField] private GameObjectPool chordPool;
	[SerializeField] private GameObjectPool noteGroupPool;
	[SerializeField] private Transform ballTrajectoryParticles;
	/// <summary>
	/// Created from the DI container in Initialize; Start then copies the prototype and storage
	/// root from the serialized pools and nulls those fields, so only these generic pools are used
	/// afterwards.
	/// </summary>
	private GameObjectPoolGeneric<TabChordBlock> chordBlockPool;
	private GameObjectPoolGeneric<SingleNoteGroup> singleNoteGroupPool;
	/// <summary>
	/// Reused buffer of six slots; GetBlockWidthsNoteByNote clears and refills it and returns this
	/// same list.
	/// </summary>
	private List<float> blockWidthsNoteByNote;
	private ParticleSystem ballParticleSystem;
	/// <summary>
	/// Particle x from the previous frame, used to measure how far the trail point moved.
	/// </summary>
	private float previousParticlesX;
	private TimeSpan trajectoryAheadSeconds = TimeSpan.FromSeconds(2);
	/// <summary>
	/// The trail lookahead grows from zero by 0.02 s per playing frame up to
	/// trajectoryAheadSeconds, so it takes 100 frames to reach 2 s; ResetBallTrajectory puts it
	/// back to zero.
	/// </summary>
	private TimeSpan currentTrajectoryAheadSeconds = TimeSpan.Zero;
	/// <summary>
	/// Compared each frame with the backing track's inverse speed so that a speed change can be
	/// detected.
	/// </summary>
	private float previousPlaybackSpeedInverse = 1;
	/// <summary>
	/// Set once from the screen aspect in SetCameraLookAhead and added to every camera x.
	/// </summary>
	private float cameraPositionLookaheadPositionOffset;
	private NotationManager notationState;
	private bool cameraStopped;


	[Inject]
	public void Initialize(
		DiContainer container,
		EvaluationInput args,
		IObservable<ExerciseData> exerciseDataObservable,
		TempoTrack tempoTrack,
		Drasaren.WelEvaluator.WelEvaluator exerciseEvaluator,
		IBackingTrackStateProvider backingTrackState,
		IPlaytimeManager playtimeManager,
		NotationManager notationState) {
		Args = args;
		TempoTrack = tempoTrack;
		Wel = exerciseEvaluator;
		BackingTrackState = backingTrackState;
		PlaytimeManager = playtimeManager;
		this.notationState = notationState;


		chordBlockPool = new GameObjectPoolGeneric<TabChordBlock>(container);
		singleNoteGroupPool = new GameObjectPoolGeneric<SingleNoteGroup>(container);

		// ExerciseData is always replaced, but preparation runs only once Start has created
		// BallPositionInterpolator; before that, Start does its own preparation. Later data always
		// passes false rather than the Args flag that Start uses.
		Subscriptions.Add(exerciseDataObservable.Subscribe(ed => {
			ExerciseData = ed;
			if(ed != null && BallPositionInterpolator != null) {
				PrepareForExerciseSong(false);
			}
		}));
	}

	/// <summary>
	/// The mapping must be built first, because both the ball interpolator and the chord-label pass
	/// read positions from timeToPositionMapper.
	/// </summary>
	void PrepareForExerciseSong(bool ballBouncingBeforeSongDisabled) {
		timeToPositionMapper.CreateMappingFromExerciseSong(LanleTor.Instance.GetExerciseSong());
		PrepareBallPositionInterpolator(ballBouncingBeforeSongDisabled, timeToPositionMapper);
		PrepareChordBlockNames();
	}

	// Use this for initialization
	void Start() {

		NoteFillingEnabled = ShouldUseNoteFilling();

		SetCameraLookAhead();
		// Half the x scale is used as the ball's resting height in GetBallHitPositionForEvent.
		BallRadius = 0.5f * BallTransform.localScale.x;
		ballParticleSystem = ballTrajectoryParticles.gameObject.GetComponent<ParticleSystem>();
		ballParticleSystem.GetComponent<Renderer>().sortingOrder = 1;

		SetCameraPositionX(0f);
		BallPositionInterpolator = new Vector3Interpolator();

		// The interpolator starts with two origin samples spanning ±MaxExerciseExtent, and being
		// non-null lets the exercise-data subscription prepare later songs.
		BallPositionInterpolator.Add(new Vector3Interpolator.Sample(-MaxExerciseExtent, Vector3.zero));
		BallPositionInterpolator.Add(new Vector3Interpolator.Sample(MaxExerciseExtent, Vector3.zero));

		blockWidthsNoteByNote = new List<float>(6);
		// Once the pools have been copied, the serialized pool fields are nulled, so any later
		// code must use the generic pools.
		chordBlockPool.prototype = chordPool.prototype;
		chordBlockPool.storageRoot = chordPool.gameObject.transform;
		chordPool = null;

		singleNoteGroupPool.prototype = noteGroupPool.prototype;
		singleNoteGroupPool.storageRoot = noteGroupPool.gameObject.transform;
		noteGroupPool = null;

		NotationManager.OnNotationChanged += NotationManager_OnNotationChanged;
		CameraTilter.OnMainGameplayCameraTiltChanged += CameraTilter_OnMainGameplayCameraTiltChanged;

		Subscriptions.Add(
			WhileShouldEvaluate(Wel.EventEvaluated).Subscribe(
				HandleExerciseEventEvaluationsChanged));

		Subscriptions.Add(
			WhileShouldEvaluate(Wel.EventTimingEvaluated).Subscribe(
				HandleExerciseEventEvaluatedTiming));

		Subscriptions.Add(
			WhileShouldEvaluate(Wel.WaitingForEventChanged).Subscribe(
				NotifyAutoPauseHintManager));

		// After the evaluator resets all events, every block on screen goes back to its
		// unevaluated colors.
		Subscriptions.Add(
			Wel.AllEventsReset.Subscribe(
				_ => {
					for (int i=0; i<CurrentlyShowingEvents.Count; i++) {
						SetOriginalBlockColorsForEvent(CurrentlyShowingEvents[i]);
					}
				}));

		// A playhead jump makes the old trail wrong, so the particles are cleared and the
		// lookahead restarts from zero.
		Subscriptions.Add(
			BackingTrackState.PlayheadJumped.Subscribe(
				_ => {
					ResetBallTrajectory();
				}));

		ClearAllCurrentlyShownEvents();
		// The 3D strings are made for the song's tuning (its open strings) before anything is placed on them.
		gtrStringsRef.SetStringCount(Wel.GetOpenStringMidiNotes().CountEntriesGreaterThan((sbyte)-1));
		PrepareForExerciseSong(Args.IsBallBouncingBeforeSongDisabled);

		// The grid is set up after the string count is set, so it spans the width of the strings
		// actually in use.
		BeatGridRef.Setup(gtrStringsRef.GetStringsSpanWidth());

		// Each of these three sources recomputes visibility from all of the current values, not
		// only the one that changed.
		AnnotationProcessor.BallVisible
			.Subscribe(_ => SetBallVisibility())
			.AddTo(this);

		SongTimeLineUI.BallVisible
			.Subscribe(_ => SetBallVisibility())
			.AddTo(this);

		MasteryMode.LevelChanged.Subscribe(_ => SetBallVisibility()).AddTo(this);

		SongTimeLineUI.LoopRangeMarkerVisible
			.Subscribe(SetLoopRangeMarkerVisible)
			.AddTo(this);

		SongTimeLineUI.LoopRangeMarkerTime
			.Subscribe(SetLoopRangeMarkerPosition)
			.AddTo(this);

		AnnotationProcessor.CameraStopped
			.Subscribe(SetCameraStopped)
			.AddTo(this);

		AnnotationProcessor.CameraOffsetChanged
			.Subscribe(UpdateCameraPosition)
			.AddTo(this);

		AnnotationProcessor.StringHighlightChanged
			.Subscribe(UpdateStringHighlight)
			.AddTo(this);

		MainGameplayController.OnPracticeModeEnabled += SetCurrentlyShowingEventColors;
	}

	/// <summary>
	/// Static events must be unhooked by hand; the UniRx streams attached with AddTo(this) are
	/// disposed with the component.
	/// </summary>
	void OnDestroy() {
		NotationManager.OnNotationChanged -= NotationManager_OnNotationChanged;
		CameraTilter.OnMainGameplayCameraTiltChanged -= CameraTilter_OnMainGameplayCameraTiltChanged;
		MainGameplayController.OnPracticeModeEnabled -= SetCurrentlyShowingEventColors;
		Subscriptions.Clear();
	}

	// Update is called once per frame
	void Update() {
		// Nothing is drawn in the chord-play game type, or before any exercise data has arrived.
		if(MiniGameMain.gameType == MiniGame.Content.Chord_Play || ExerciseData == null)
			return;

		// The camera goes first: the event window reads the camera's x, and the ball reads the
		// CameraPlaybackPosition that it sets. While the camera is stopped, both keep their old
		// values.
		UpdateCameraPositionIfNotStopped();
		var firstEventToShow = GetFirstEventToShow();
		var lastEventToShow = GetLastEventToShow();
		UpdateEventsThatShouldBeShown(firstEventToShow, lastEventToShow);
		UpdateBlockBouncing();
		UpdateBallPosition();
		BeatGridRef.UpdateGridObjects(TempoTrack, timeToPositionMapper, CameraPlaybackPosition);
	}

	/// <summary>
	/// The whole object is active only when the tab is visible, whether alone or with staff. Note
	/// labels are refreshed in either case, and loop marker text only when shown.
	/// </summary>
	private void NotationManager_OnNotationChanged() {
		bool showing = notationState.CurrentVisibleNotations == NotationManager.VisibleNotations.Tab || notationState.CurrentVisibleNotations == NotationManager.VisibleNotations.TabAndStaff;
		gameObject.SetActive(showing);
		foreach(SingleNote3DBlock block in CurrentlyShowingEvents.SelectClientDataOfType<SingleNoteGroup>(this).SelectMany(noteGroup => noteGroup.SingleNote3DBlocks)) {
			block.UpdateLabels();
		}
		if(showing) {
			LoopMarkerLabels.UpdateLoopMarkerText(GetScreenPositionForEvent);
		}
	}

	/// <summary>
	/// Gives each event its chord labels once, so that a repeated chord is named again only in a
	/// new measure. Example: G, G, C in one measure label the first G and C; a second G placed more
	/// than one unit later in the next measure is labeled again. Repeats in the same measure do not
	/// move lastExerciseEvent, so later repeats are still compared with the labeled one.
	/// </summary>
	void PrepareChordBlockNames() {
		ExerciseEvent lastExerciseEvent = null;
		foreach(var ee in ExerciseData.EnumerateEvents()) {
			string chordName = ee.Name;
			bool nameIsEmpty = string.IsNullOrEmpty(chordName);
			bool isMetaEvent = ee.Type.IsMetaEvent();
			var parentRegion = ee.ScoreRegion;
			bool strumRegion = parentRegion != null && parentRegion.RegionType == MusicScore.ScoreRegionType.StrummingArea;

			// Unnamed events get empty labels, as do strumming regions when their labels are drawn
			// above instead. Meta events below get empty labels as well. None of these becomes the
			// event that later names are compared with.
			if (nameIsEmpty || (strumRegion && VariableDeclarations.Retention.StrummingRegionLabelsAbove)) {
				ee.ClientData.Set(this, ChordBlockNames.Empty, true);
				continue;
			}

			if(isMetaEvent) {
				ee.ClientData.Set(this, ChordBlockNames.Empty, true);
				continue;
			}

			// The first named event is always labeled.
			if(lastExerciseEvent == null) {
				ee.ClientData.Set(this, new ChordBlockNames(chordName), true);
				lastExerciseEvent = ee;
				continue;
			}

			string lastEventChordName = lastExerciseEvent.Name;
			if(lastEventChordName == chordName) {
				TimeSpan start;
				start = lastExerciseEvent.Time.Start;
				float lastEventChordNameX = timeToPositionMapper.GetPosition(start);
				TimeSpan start1;
				start1 = ee.Time.Start;
				float newEventChordBlockX = timeToPositionMapper.GetPosition(start1);

				var newEventMeasureIndex = TempoTrack.GetMeasureIndex(start1);
				var lastEventChordMeasureIndex = TempoTrack.GetMeasureIndex(start);
				bool measureIndexChanged = newEventMeasureIndex != lastEventChordMeasureIndex;

				// On a measure change, the reference moves to this event even if its label stays
				// empty.
				if(measureIndexChanged) {
					if(newEventChordBlockX > lastEventChordNameX + 1f) { // The last +1f is for sometimes happening offset, e.g. 40.9999981f vs 39.99996f. If the beat warps too much, this might break.
						ee.ClientData.Set(this, new ChordBlockNames(chordName), true);
					} else {
						ee.ClientData.Set(this, ChordBlockNames.Empty, true);
					}
					lastExerciseEvent = ee;
				} else {
					ee.ClientData.Set(this, ChordBlockNames.Empty, true);
				}
			} else {
				ee.ClientData.Set(this, new ChordBlockNames(chordName), true);
				lastExerciseEvent = ee;
			}
		}
	}

	/// <summary>
	/// The ball sits at the camera's playback time, while the trail emitter sits
	/// currentTrajectoryAheadSeconds ahead on the same path.
	/// </summary>
	void UpdateBallPosition() {
		BallTransform.localPosition = GetBallTrajectoryPositionAtTime(CameraPlaybackPosition);

		var particlesPosition = GetBallTrajectoryPositionAtTime(CameraPlaybackPosition + currentTrajectoryAheadSeconds);
		ballTrajectoryParticles.localPosition = particlesPosition;
		var particlesXDiff = particlesPosition.x - previousParticlesX;
		previousParticlesX = particlesPosition.x;
		// Emission stays on only while the emitter moves forward by less than one unit per frame.
		// For example, 10.0 to 10.3 keeps it on, while a jump from 10 to 25, a stop or a move
		// backwards turns it off.
		bool particleSystemShouldBeEnabled = particlesXDiff > 0f && particlesXDiff < 1f;
		// The emission module is written only when the state changes.
		if(ballParticleSystem.emission.enabled != particleSystemShouldBeEnabled) {
			var emission = ballParticleSystem.emission;
			emission.enabled = particleSystemShouldBeEnabled;
		}
		var ballParticleSystemPlaying = ballParticleSystem.isPlaying;
		var playbackStateIsPlaying = BackingTrackState.PlaybackState == PlaybackState.Playing;

		if(playbackStateIsPlaying) {
			// The lookahead grows by a fixed step per frame, not by elapsed time.
			currentTrajectoryAheadSeconds += TimeSpan.FromSeconds(0.02);
			if(currentTrajectoryAheadSeconds > trajectoryAheadSeconds) {
				currentTrajectoryAheadSeconds = trajectoryAheadSeconds;
			}
		}

		float currentPlaybackSpeedInverse = (float)BackingTrackState.PlaybackSpeedInverse;
		// A new speed changes how long the particles last, for example inverse 2 gives a 10 s
		// lifetime, and the old trail is cleared.
		if(currentPlaybackSpeedInverse != previousPlaybackSpeedInverse) {
			var main = ballParticleSystem.main;
			main.startLifetime = 5f * currentPlaybackSpeedInverse;
			ResetBallTrajectory();
			previousPlaybackSpeedInverse = currentPlaybackSpeedInverse;
		}

		// The particle system pauses and resumes with the backing track.
		if(ballParticleSystemPlaying && !playbackStateIsPlaying) {
			ballParticleSystem.Pause();
		} else if(!ballParticleSystemPlaying && playbackStateIsPlaying) {
			ballParticleSystem.Play();
		}
	}

	void ResetBallTrajectory() {
		if(ballParticleSystem != null) {
			ballParticleSystem.Clear();
		}
		currentTrajectoryAheadSeconds = TimeSpan.Zero;
	}

	void SetBallVisibility() {
		// The ball shows only when both toggles are on and mastery mode is off (MasteryMode.Level is negative).
		var ballVisibility = AnnotationProcessor.BallVisible.Value && SongTimeLineUI.BallVisible.Value && MasteryMode.Level < 0;
		BallTransform.gameObject.SetActive(ballVisibility);
		if(ballTrajectoryParticles != null) {
			ballTrajectoryParticles.gameObject.SetActive(ballVisibility);
		}
	}

	/// <summary>
	/// Without active strings, the indices fall back to 0 and 5 before left-hand mirroring. Chords
	/// aim at the center z of their block, and single notes at the z of the string at
	/// minStringIndex. The x comes from the event start, and the y keeps the ball resting on the
	/// surface.
	/// </summary>
	public override Vector3? GetBallHitPositionForEvent(ExerciseEvent ee) {
		int maxStringIndex = ee.GetLastActiveStringIndex() ?? 0;
		int minStringIndex = ee.GetFirstActiveStringIndex() ?? 5;
		float z;
		bool displaysAsChord = ee.ShouldDisplayAsChord();
		MirrorForLeftHand(ref maxStringIndex, ref minStringIndex);
		if(displaysAsChord) {
			float blockPositionOnStrings;
			float chordBlockZ;
			GetBlockPositionOnStrings(maxStringIndex, minStringIndex, out blockPositionOnStrings, out chordBlockZ);
			z = chordBlockZ;
		} else {
			z = gtrStringsRef.GetGuitarStringObjects()[minStringIndex].transform.localPosition.z;
		}

		TimeSpan start;
		start = ee.Time.Start;
		float x = timeToPositionMapper.GetPosition(start);
		return new Vector3(x, BallRadius, z);
	}

	/// <summary>
	/// Meta events are ignored. A color is set on success, or on failure when no timing feedback
	/// was given yet. Only success also starts the gradual fill toward the ball.
	/// </summary>
	void HandleExerciseEventEvaluationsChanged(EventSuccessAndTiming es) {
		if(!es.Event.Type.IsMetaEvent()) {
			if(es.Success || !es.TimingFeedbackAlreadyGiven) {
				SetEventColor(es.Event, KeyboardFingerColor.ChordBlockColor(es), es.Success);
			}
		}
	}

	/// <summary>
	/// Timing-only results recolor the block but never start the fill.
	/// </summary>
	void HandleExerciseEventEvaluatedTiming(EventTiming es) {
		if(!es.Event.Type.IsMetaEvent()) {
			SetEventColor(es.Event, KeyboardFingerColor.ChordBlockColorForTimingOnly(es), false);
		}
	}

	/// <summary>
	/// The block is stored in ClientData before coloring, because SetOriginalBlockColorsForEvent
	/// and later evaluations find it there.
	/// </summary>
	public override void ShowEvent(ExerciseEvent ee) {
		bool isChord = ee.ShouldDisplayAsChord();
		bool isChordRegion = ee.Type.IsChordAreaEvent();

		GameObject block;
		if(isChord) {
			var newBlock = ShowChord(ee);
			ee.ClientData.Set(this, newBlock, false);
			block = newBlock.gameObject;
		} else if(isChordRegion) {
			var newBlock = ShowChordRegion(ee);
			ee.ClientData.Set(this, newBlock, false);
			block = newBlock.gameObject;
		} else {
			var newBlock = ShowNoteGroup(ee);
			ee.ClientData.Set(this, newBlock, false);
			block = newBlock.gameObject;
		}
		CurrentlyShowingEvents.Add(ee);
		SetEventXPosition(block.transform, ee, timeToPositionMapper);
		SetOriginalBlockColorsForEvent(ee);
	}

	/// <summary>
	/// Two passes over the strings skip unplayed ones (fret below zero) in the same order, so the
	/// nth fretted string always maps to note block n. For example, frets -1,3,-1,5 give two notes
	/// on strings 1 and 3.
	/// </summary>
	SingleNoteGroup ShowNoteGroup(ExerciseEvent ee) {
		var noteGroup = singleNoteGroupPool.GetFromPool();
		noteGroup.NoteFillingEnabled = NoteFillingEnabled;
		var singleNoteXForm = noteGroup.transform;
		singleNoteXForm.parent = BlocksParent;
		singleNoteXForm.localScale = Vector3.one;
		UIRectTransformUtility.SetLocalPositionY(singleNoteXForm, 0f);
		UIRectTransformUtility.SetLocalPositionZ(singleNoteXForm, 0f);
		GameObject[] strings = gtrStringsRef.GetGuitarStringObjects();
		// This is the last string index, used to mirror strings in left-hand mode.
		int stringIndexCount = gtrStringsRef.StringCount - 1;

		IFrets frets = ee;
		int frettedNoteIndex = 0;
		for(int stringIndex = 0; stringIndex < frets.Length; stringIndex++) {
			int fret = frets[stringIndex];
			if(fret < 0) {
				continue;
			}
			if(!PrivarenSettings.leftHandMode) {
				noteZPositions[frettedNoteIndex] = strings[stringIndex].transform.localPosition.z;
			} else {
				noteZPositions[frettedNoteIndex] = strings[stringIndexCount - stringIndex].transform.localPosition.z;
			}
			frettedNoteIndex++;
		}
		// The group is sized to the counted notes before their z positions are applied from the
		// shared static buffer.
		noteGroup.ReserveNotes(frettedNoteIndex);
		noteGroup.SetNoteZPositions(noteZPositions);
		noteGroup.SetNotesTiltAngle(CameraTilter.TiltAngleDegrees);

		float blockWidth = GetBlockWidth(ee, timeToPositionMapper);
		// Per-note widths are used only when there is one per string, and then they are indexed by
		// string; otherwise every note gets the whole event width.
		blockWidthsNoteByNote = GetBlockWidthsNoteByNote(ee);
		var prevBeat = ee.PreviousEvent != null ? ee.PreviousEvent.GpBeat : null;
		var thisBeat = ee.GpBeat;
		var nextBeat = ee.NextEvent != null ? ee.NextEvent.GpBeat : null;

		IActions actions = ee;
		frettedNoteIndex = 0;
		for(int stringIndex = 0; stringIndex < frets.Length; stringIndex++) {
			if(frets[stringIndex] < 0) continue;
			var prev = prevBeat.FretOrDefault(stringIndex);
			var current = thisBeat.FretOrDefault(stringIndex);
			var next = nextBeat.FretOrDefault(stringIndex);
			// A slur or hammer into this note is read from the previous beat on the same string,
			// and one out of it from this beat.
			bool isSlurOrHammerInFromPrevious = !prev.HasNoSlurOrHammer();
			bool isSlurOrHammerOutToNext = !current.HasNoSlurOrHammer();
			// The fret step to the next beat stays 0 unless both beats have a note here. For
			// example, fret 5 followed by fret 7 gives 2.
			int nextFretDifference = 0;
			if(current != null && next != null) {
				nextFretDifference = next.FretNumber - current.FretNumber;
			}
			SingleNote3DBlock singleNote3DBlock = noteGroup.SingleNote3DBlocks[frettedNoteIndex];
			if(blockWidthsNoteByNote.Count == frets.Length) {
				singleNote3DBlock.SetNoteWidth(blockWidthsNoteByNote[stringIndex], isSlurOrHammerInFromPrevious, isSlurOrHammerOutToNext);
			} else {
				singleNote3DBlock.SetNoteWidth(blockWidth, isSlurOrHammerInFromPrevious, isSlurOrHammerOutToNext);
			}
			PhoneGuitarTab.Tablature.GuitarPro.NoteEffects effectsOnNote = null;
			if(current != null) {
				effectsOnNote = current.Effects;
			}
			singleNote3DBlock.Expression.ShowExpression(effectsOnNote, nextFretDifference);

			MusicScore.Note frettedNote = GetFrettedNoteForEventOnString(ee, stringIndex);
			if(frettedNote != null) {
				MusicScore.Note nextFrettedNote = GetFrettedNoteForEventOnString(ee.NextEvent, stringIndex);
				singleNote3DBlock.Expression.ShowExpression(frettedNote, nextFrettedNote);
			}

			// Muted strings show X in place of a fret number and no note name.
			if (actions[stringIndex] == ActionType.Mute) {
				singleNote3DBlock.SetFretLabelText("X", true);
				singleNote3DBlock.SetNoteLabelText(string.Empty, true);
				singleNote3DBlock.UpdateLabels();
			} else {
				singleNote3DBlock.SetFretLabelText(FretLabels.GetFretLabel(frets[stringIndex]), true);
				singleNote3DBlock.SetNoteLabelText(FretLabels.GetNoteName(stringIndex, frets[stringIndex]), true);
				singleNote3DBlock.UpdateLabels();
			}
			frettedNoteIndex++;
		}
		return noteGroup;
	}

	/// <summary>
	/// Returns the first note on the given string, or null when the event is null (for example, no
	/// next event) or has no notes.
	/// </summary>
	MusicScore.Note GetFrettedNoteForEventOnString(ExerciseEvent ee, int stringIndex) {
		if (ee == null || ee.AllNotes == null)
			return null;
		var allNotes = ee.AllNotes;
		for(int i = 0; i < allNotes.Count; i++) {
			MusicScore.Note n = allNotes[i];
			if (n.StringAndFret != null && n.StringAndFret.StringIndex == stringIndex)
				return n;
		}
		return null;
	}

	/// <summary>
	/// Evaluations outside the loop range leave the block as it is. The fill toward the ball is
	/// skipped for chord-area regions. An event with no block, for example one scrolled out of
	/// view, is only logged.
	/// </summary>
	void SetEventColor(ExerciseEvent ee, Color? color, bool setBallTrajectory) {
		if(color == null) return;
		if(!IsEventInLoopRange(ee)) return;
		var co = color.Value;
		var chordBlock = ee.ClientData.Get<TabChordBlock>(this);
		var singleNoteGroup = ee.ClientData.Get<SingleNoteGroup>(this);
		float ballPositionXOffset = GetBallPositionXOffset(ee);
		float timeToEventEnd = GetTimeToEventEnd(ee);

		if(chordBlock != null) {
			co.a = GetAdjustedAlpha(co.a, ee.Type);
			chordBlock.SetColor(co, true);
			if(setBallTrajectory && !ee.Type.IsChordAreaEvent()) {
				chordBlock.SetGradualFillerParameters(timeToPositionMapper, ballPositionXOffset, timeToEventEnd);
			}
		} else if(singleNoteGroup != null) {
			singleNoteGroup.SetOneColorForAllNotes(co);
			if(setBallTrajectory) {
				singleNoteGroup.SetGradualFillerParameters(timeToPositionMapper, ballPositionXOffset, timeToEventEnd);
			}
		} else {
			Debug.Log("Did not find chord block or single note for evaluated exercise event at: " + ee.Onset);
		}
	}

	/// <summary>
	/// Strumming pattern regions are made fully transparent, and this is checked before the general
	/// chord-area case, which gets alpha 0.25.
	/// </summary>
	float GetAdjustedAlpha(float origAlpha, ExerciseEventType type) {
		if(type == ExerciseEventType.StrummingPatternRegion) {
			return 0f;
		} else if(type.IsChordAreaEvent()) {
			return 0.25f;
		}
		return origAlpha;
	}

	/// <summary>
	/// How far the ball has passed the event start in x. For example, ball at 42 and event at 40
	/// give 2.
	/// </summary>
	private float GetBallPositionXOffset(ExerciseEvent ee) {
		float ballPositionX = timeToPositionMapper.GetPosition(CameraPlaybackPosition);
		TimeSpan start;
		start = ee.Time.Start;
		float eventX = timeToPositionMapper.GetPosition(start);
		float ballPositionXOffset = ballPositionX - eventX;
		return ballPositionXOffset;
	}

	/// <summary>
	/// Static buffers with six slots, shared by all instances, that hold per-note colors and z
	/// positions in fretted-note order.
	/// </summary>
	static Color32[] noteColors = new Color32[6];

	static float[] noteZPositions = new float[6];

	/// <summary>
	/// Null means no phrase is focused.
	/// </summary>
	private TimeRange? phraseFocus;

	/// <summary>
	/// While a phrase is focused, the events outside its range are shown greyed like those outside
	/// the loop range.
	/// </summary>
	public void SetPhraseFocus(bool focused, TimeRange range) {
		phraseFocus = focused ? range : (TimeRange?)null;
		foreach(var ee in CurrentlyShowingEvents) {
			SetOriginalBlockColorsForEvent(ee);
		}
	}

	public override void SetOriginalBlockColorsForEvent(ExerciseEvent ee) {
		var chordBlock = ee.ClientData.Get<TabChordBlock>(this);
		var singleNoteGroup = ee.ClientData.Get<SingleNoteGroup>(this);
		// The phrase bounds are inclusive at both ends and test only the event start.
		bool isEventInLoopRange = IsEventInLoopRange(ee) &&
			(!phraseFocus.HasValue || (ee.Time.Start >= phraseFocus.Value.Start && ee.Time.Start <= phraseFocus.Value.End));
		// Chords in range take the color for their name with the type-based alpha; outside the
		// range they take the plain out-of-range color.
		if(chordBlock != null) {
			var chordColor = isEventInLoopRange ? KeyboardFingerColor.ChordColor(ee.Name) : OutOfLoopRangeColor;
			if(isEventInLoopRange) {
				chordColor.a = GetAdjustedAlpha(chordColor.a, ee.Type);
			}
			chordBlock.SetColor(chordColor, false);
		}
		if(singleNoteGroup != null) {
			int colorArrayPosition = 0;
			IFrets frets = ee;
			IActions actions = ee;
			var fingers = ee.Fingers;
			// Colors are packed in the same fretted-string order as ShowNoteGroup used, so slot n
			// colors note block n.
			for(int i = 0; i < ee.StringCount; i++) {
				int currentFret = frets[i];
				if(currentFret < 0)
					continue;
				if(!isEventInLoopRange) {
					noteColors[colorArrayPosition] = OutOfLoopRangeColor;
				} else if(actions[i] == ActionType.Mute) {
					noteColors[colorArrayPosition] = KeyboardFingerColor.XChordColor();
				} else {
					noteColors[colorArrayPosition] = KeyboardFingerColor.FingeredPluckedStringNoteColor(fingers[i]);
				}
				colorArrayPosition++;
			}
			singleNoteGroup.SetNoteColors(noteColors);
		}
	}

	// In left-hand mode the strings are read from the other end.
	void MirrorForLeftHand(ref int maxStringIndex, ref int minStringIndex) {
		if(!PrivarenSettings.leftHandMode)
			return;
		// For example, with 6 strings, index 0 becomes 5 and 4 becomes 1; the two indices swap
		// which end they name.
		int lastStringIndex = (int)(InstrumentEx.GetStringCount(ProfileManager.CurrentInstrument) - 1);
		maxStringIndex = lastStringIndex - maxStringIndex;
		minStringIndex = lastStringIndex - minStringIndex;
	}

	/// <summary>
	/// Each string index falls back to an end of the string set when the event has no active
	/// strings. The width is trimmed by 0.1 to leave a gap before the next block, and the labels
	/// lie flat at 90 degrees.
	/// </summary>
	TabChordBlock ShowChord(ExerciseEvent ee) {
		var chordBlock = chordBlockPool.GetFromPool();
		chordBlock.NoteFillingEnabled = NoteFillingEnabled;
		chordBlock.SetBounceEnabled(true);
		var chordBlockXform = chordBlock.transform;
		chordBlockXform.parent = BlocksParent;
		chordBlockXform.localScale = Vector3.one;
		int maxStringIndex = ee.GetLastActiveStringIndex() ?? 0;
		int minStringIndex = ee.GetFirstActiveStringIndex() ?? (int)(InstrumentEx.GetStringCount(ProfileManager.CurrentInstrument) - 1);
		MirrorForLeftHand(ref maxStringIndex, ref minStringIndex);
		float blockPositionOnStrings;
		float chordBlockZ;
		GetBlockPositionOnStrings(maxStringIndex, minStringIndex, out blockPositionOnStrings, out chordBlockZ);
		UIRectTransformUtility.SetLocalPositionY(chordBlockXform, 0f);
		UIRectTransformUtility.SetLocalPositionZ(chordBlockXform, chordBlockZ);

		float blockWidth = GetBlockWidth(ee, timeToPositionMapper) - 0.1f;
		chordBlock.SetBlockWidth(blockWidth);
		chordBlock.SetChordBlockStringSpan(blockPositionOnStrings);
		SetChordNameToBlock(ee, chordBlock);
		chordBlock.SetChordTextLabelSizes(0.25f, 0.2f);

		chordBlock.mainLabel.gameObject.transform.localPosition = new Vector3(0.6f, 0.2f, 0f);
		chordBlock.secondaryLabel.gameObject.transform.localPosition = new Vector3(1f, 0.2f, -0.48f);
		chordBlock.mainLabel.gameObject.transform.localEulerAngles = new Vector3(90f, 0f, 0f);
		chordBlock.secondaryLabel.gameObject.transform.localEulerAngles = new Vector3(90f, 0f, 0f);


		IActions actions = ee;
		// The strum arrow follows only the first string's action.
		if(actions[0] == ActionType.Down)
			chordBlock.SetStrumDirection(TabChordBlock.StrumDirection.Down);
		else if(actions[0] == ActionType.Up)
			chordBlock.SetStrumDirection(TabChordBlock.StrumDirection.Up);
		else
			chordBlock.SetStrumDirection(TabChordBlock.StrumDirection.Unknown);
		chordBlock.SetDefaultRenderQueue();
		return chordBlock;
	}

	/// <summary>
	/// Chord regions span all strings, sit 0.5 lower and do not bounce. Their labels come straight
	/// from the name rather than from PrepareChordBlockNames, and they are tilted to the camera
	/// angle.
	/// </summary>
	TabChordBlock ShowChordRegion(ExerciseEvent ee) {
		var chordBlock = chordBlockPool.GetFromPool();
		chordBlock.NoteFillingEnabled = NoteFillingEnabled;
		chordBlock.SetBounceEnabled(false);
		var chordBlockXform = chordBlock.transform;
		chordBlockXform.parent = BlocksParent;
		chordBlockXform.localScale = Vector3.one;
		int maxStringIndex = 0;
		int minStringIndex = gtrStringsRef.StringCount - 1;
		float blockPositionOnStrings;
		float chordBlockZ;
		GetBlockPositionOnStrings(maxStringIndex, minStringIndex, out blockPositionOnStrings, out chordBlockZ);
		UIRectTransformUtility.SetLocalPositionY(chordBlockXform, -0.5f);
		UIRectTransformUtility.SetLocalPositionZ(chordBlockXform, chordBlockZ);

		float blockWidth = GetBlockWidth(ee, timeToPositionMapper);
		chordBlock.SetBlockWidth(blockWidth);
		chordBlock.SetChordBlockStringSpan(blockPositionOnStrings);

		string name = ee.Name;
		var chordBlockNames = new ChordBlockNames(name);

		chordBlock.SetChordTextLabelSizes(0.18f, 0.16f);
		chordBlock.SetChordTextLabels(chordBlockNames.MainLabel, chordBlockNames.SecondaryLabel);

		chordBlock.mainLabel.gameObject.transform.localPosition = new Vector3(0.6f, 0.6f, 4.5f);
		chordBlock.secondaryLabel.gameObject.transform.localPosition = new Vector3(1f, 0.6f, 4.04f);
		float eulerAngle = CameraTilter.TiltAngleDegrees;
		chordBlock.mainLabel.gameObject.transform.localEulerAngles = new Vector3(eulerAngle, 0f, 0f);
		chordBlock.secondaryLabel.gameObject.transform.localEulerAngles = new Vector3(eulerAngle, 0f, 0f);

		chordBlock.SetStrumDirection(TabChordBlock.StrumDirection.Unknown);
		chordBlock.SetArpeggioRegionRenderQueue();
		return chordBlock;
	}

	/// <summary>
	/// This reads the labels stored by PrepareChordBlockNames, so that pass must run before any
	/// chord is shown.
	/// </summary>
	void SetChordNameToBlock(ExerciseEvent ee, TabChordBlock chordBlock) {
		var chordBlockNames = ee.ClientData.Get<ChordBlockNames>(this);
		chordBlock.SetChordTextLabels(chordBlockNames.MainLabel, chordBlockNames.SecondaryLabel);
	}

	/// <summary>
	/// Example: with 6 strings one unit apart and a chord on strings 1 to 3, the center offset is
	/// 2.5 and the mean index is 2, so z = (-2 + 2.5) × 1 = 0.5.
	/// </summary>
	void GetBlockPositionOnStrings(int maxStringIndex, int minStringIndex, out float blockPositionOnStrings, out float chordBlockZ) {
		float distanceBetweenStrings = gtrStringsRef.DistanceBetweenStrings;
		blockPositionOnStrings = gtrStringsRef.GetDistanceBetweenStrings(maxStringIndex, minStringIndex); //The size of the chordBlock, which has to match the chord (Gm chord ~3 strings span)
		blockPositionOnStrings += distanceBetweenStrings; //Strings are only begun from the middle so we adjust
		float totalDistanceFromCenter = 0.5f * (gtrStringsRef.StringCount - 1); //To position the block to encompass the right strings
		chordBlockZ = (-((maxStringIndex + minStringIndex) * 0.5f) + totalDistanceFromCenter) * distanceBetweenStrings; //We have to position the center of the block in the center of the chord. We know where the center block is: at the end of phoneGuitar.
	}

	/// <summary>
	/// Each width runs from the event start to start plus that note's duration. For example, if the
	/// start maps to 10 and the two end times map to 12 and 14, the widths are 2 and 4.
	/// </summary>
	List<float> GetBlockWidthsNoteByNote(ExerciseEvent ee) {
		blockWidthsNoteByNote.Clear();

		TimeSpan start;
		start = ee.Time.Start;
		float x1 = timeToPositionMapper.GetPosition(start);
		for(int i = 0; i < ee.DurationsPerNote.Length; i++) {
			TimeSpan dur;
			var durationsPerNote = ee.DurationsPerNote;
			dur = durationsPerNote[i];
			float x2 = timeToPositionMapper.GetPosition(start + dur);
			blockWidthsNoteByNote.Add(x2 - x1);
		}
		return blockWidthsNoteByNote;
	}

	/// <summary>
	/// Blocks are pooled, their position reset and their ClientData cleared, so later color or
	/// bounce lookups find nothing for this event. Note groups are shrunk to zero notes first.
	/// </summary>
	public override void RemoveCurrentlyShownEvent(ExerciseEvent ee) {
		var chordBlock = ee.ClientData.Get<TabChordBlock>(this);
		var singleNoteGroup = ee.ClientData.Get<SingleNoteGroup>(this);

		if(chordBlock != null) {
			chordBlockPool.ReturnToPool(chordBlock);
			chordBlock.transform.localPosition = Vector3.zero;
			ee.ClientData.Clear<TabChordBlock>(this);
		}
		if(singleNoteGroup != null) {
			singleNoteGroup.ReserveNotes(0);
			singleNoteGroupPool.ReturnToPool(singleNoteGroup);
			singleNoteGroup.transform.localPosition = Vector3.zero;
			ee.ClientData.Clear<SingleNoteGroup>(this);
		}

		CurrentlyShowingEvents.Remove(ee);
	}

	/// <summary>
	/// The window starts 30 units behind the camera. If the first event belongs to a chord area,
	/// the area itself is returned, so its block stays up while any of its events is visible.
	/// </summary>
	ExerciseEvent GetFirstEventToShow() {
		float cameraXForEventsStart = Main3DCameraTransform.localPosition.x - 30f;
		TimeSpan seekStart = timeToPositionMapper.GetPlaybackTimeForPosition(cameraXForEventsStart);
		var firstEvent = ExerciseData.FindFirstEventAtOrAfter(seekStart);
		return firstEvent != null && firstEvent.ParentChordArea != null ? firstEvent.ParentChordArea : firstEvent;
	}

	ExerciseEvent GetLastEventToShow() {
		// The window reaches 30 units ahead with tab and sheet, and 18 otherwise.
		float bonusX = notationState.CurrentGuitarNotation == NotationManager.GuitarNotation.TabAndSheet ? 30f : 18f;
		float cameraXForEventsEnd = Main3DCameraTransform.localPosition.x + bonusX;
		TimeSpan seekEnd = timeToPositionMapper.GetPlaybackTimeForPosition(cameraXForEventsEnd);
		var lastEvent = ExerciseData.FindLastEventAtOrBefore(seekEnd);
		return lastEvent;
	}

	/// <summary>
	/// The marker is lifted slightly off the surface, and every block is recolored because the loop
	/// range may have moved.
	/// </summary>
	public override void SetLoopRangeMarkerPosition(TimeSpan loopTimePosition) {
		if(loopRangeMarker == null) return;
		var pos = loopRangeMarker.transform.localPosition;
		pos.x = timeToPositionMapper.GetPosition(loopTimePosition);
		pos.y = 0.01f;
		pos.z = notationState.CurrentGuitarNotation == NotationManager.GuitarNotation.TabAndSheet ? 0.01f : 0f;
		loopRangeMarker.transform.localPosition = pos;
		SetCurrentlyShowingEventColors(true);
	}

	/// <summary>
	/// Note groups follow the new tilt, and the trail is cleared because its path on screen
	/// changes.
	/// </summary>
	void CameraTilter_OnMainGameplayCameraTiltChanged(float angle) {
		var notes = CurrentlyShowingEvents.SelectClientDataOfType<SingleNoteGroup>(this);
		foreach (var note in notes) {
			note.SetNotesTiltAngle(angle);
		}
		ResetBallTrajectory();
	}

	/// <summary>
	/// Bounces each event once while playing. The event at or before the current in-air position is
	/// bounced only if it differs from the last one bounced.
	/// </summary>
	void UpdateBlockBouncing() {
		if(BackingTrackState.PlaybackState != PlaybackState.Playing)
			return;
		var tabChordOrNoteGroup = ExerciseData.FindLastEventAtOrBefore(BackingTrackState.CurrentPlaybackPositionInAir);
		if(tabChordOrNoteGroup == null || tabChordOrNoteGroup == LastBouncedEvent)
			return;
		var chordBlock = tabChordOrNoteGroup.ClientData.Get<TabChordBlock>(this);
		var singleNoteGroup = tabChordOrNoteGroup.ClientData.Get<SingleNoteGroup>(this);

		if (chordBlock != null) {
			chordBlock.DoVerticalBounce(-0.2f);
		} else if(singleNoteGroup != null) {
			singleNoteGroup.DoVerticalBounce(-0.2f);
		}

		LastBouncedEvent = tabChordOrNoteGroup;
	}

	void SetCameraStopped(bool s) {
		cameraStopped = s;
	}

	void UpdateCameraPositionIfNotStopped() {
		if(!cameraStopped) {
			UpdateCameraPosition();
		}
	}

	void UpdateCameraPosition() {
		UpdateCameraPosition(TimeSpan.Zero);
	}

	/// <summary>
	/// The offset shifts only the camera; CameraPlaybackPosition stays at the real position. The
	/// strings are moved only after drifting over 5 units, for example from 94 to 102.5 when the
	/// camera is at 100.
	/// </summary>
	void UpdateCameraPosition(TimeSpan upcomingWindBackDistance) {
		CameraPlaybackPosition = BackingTrackState.CurrentPlaybackPositionInAir;
		float cameraXPos = timeToPositionMapper.GetPosition(CameraPlaybackPosition + upcomingWindBackDistance);
		SetCameraPositionX(cameraXPos + cameraPositionLookaheadPositionOffset);
		if(Math.Abs(gtrStringsRef.transform.localPosition.x - cameraXPos) > 5f) {
			UIRectTransformUtility.SetLocalPositionX(gtrStringsRef.transform, cameraXPos + 2.5f);
		}
	}

	/// <summary>
	/// All strings are reset to white; a null value leaves none highlighted.
	/// </summary>
	void UpdateStringHighlight(int? activeString) {
		for(int i = 0; i < gtrStringsRef.StringCount; i++) {
			gtrStringsRef.SetGuitarStringColor(i, Color.white);
		}
		if(activeString.HasValue) {
			gtrStringsRef.SetGuitarStringColor(activeString.Value, GuitarStringLighter.HighlightStringColor);
		}
	}

	void SetCameraPositionX(float f) {
		UIRectTransformUtility.SetLocalPositionX(Main3DCameraTransform, f);
	}

	/// <summary>
	/// For example, 1920×1080 gives an aspect of about 1.78 and an offset of about 3.56 units.
	/// </summary>
	void SetCameraLookAhead() {
		float cameraAspect = (float)Screen.width / Screen.height;
		cameraPositionLookaheadPositionOffset = cameraAspect * 2f;
	}


	/// <summary>
	/// Returns viewport coordinates from 0 to 1; the depth component is dropped by the conversion
	/// to Vector2.
	/// </summary>
	public Vector2 ToScreenPosition(Vector3 p) {
		return 1 * this.Main3DCameraTransform.GetComponent<Camera>().WorldToViewportPoint(p);
	}

	/// <summary>
	/// Splits a chord name into its first character and the rest, for example "Am7" into "A" and
	/// "m7", or "C" into "C" and an empty string. Empty returns a new instance on each access.
	/// </summary>
	private class ChordBlockNames {
		public ChordBlockNames(string mainLabel, string secondaryLabel) {
			MainLabel = mainLabel;
			SecondaryLabel = secondaryLabel;
		}

		public ChordBlockNames(string str) {
			MainLabel = string.IsNullOrEmpty(str) ? string.Empty : str.Substring(0, 1);
			SecondaryLabel = string.Empty;
			if(!string.IsNullOrEmpty(str) && str.Length > 1) {
				SecondaryLabel = str.Substring(1);
			}
		}

		public static ChordBlockNames Empty {
			get {
				return new ChordBlockNames(string.Empty, string.Empty);
			}
		}

		public string MainLabel { get; private set; }

		public string SecondaryLabel { get; private set; }
	}
}
