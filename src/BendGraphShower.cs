 /*
  * Shows a bend graph during main gameplay for exercises that contain bend expressions. Awake and
  * the ExerciseDefinitionChanged listener check the loaded exercise for bends and subscribe to the
  * evaluator's bend updates only when some exist. Update creates or destroys the graph as main
  * gameplay starts and ends, and while playing it calls UpdateBendGraph. UpdateBendGraph picks the
  * event to show, passes its note, bend extent and fingered bend to the graph, and each frame
  * draws the measured pitch curve that UpdateBendGraphicsData copies in from the subscription.
  * Reset and ResetBend clear the tracking state between songs and between events.
  */
 using ExerciseEvaluators;
using MusicScore;
using LanleTor;
using PhoneGuitarTab.Tablature.GuitarPro;
using System;
using System.Linq;
using SignalsAndSystemsDataClasses;
using UniRx;
using UnityEngine;
using Note = MusicScore.Note;

public class BendGraphShower : MonoBehaviour
{
	public GameObject bendGraphContainer;
	public GameObject bendGraphPrefab;
	public Vector3 positionOffset;
	public Vector3 positionOffsetInPracticeMode;

	public float minimumDurationToShowGraph;
	public int numberOfPitchCurvePoints;

	/// <summary>
	/// Index of the event whose bend is shown. It is -2 after Reset, which is below
	/// lastCheckedEvent's starting -1 and below any real event index.
	/// </summary>
	int currentBendEventId = -2;
	ExerciseEvent.Expression currentBendExpression = ExerciseEvent.Expression.Invalid;
	int currentStringId = -1;

	/// <summary>
	/// Highest event index already set up. It lets UpdateBendGraph handle each event once and
	/// notice when playback jumps backwards.
	/// </summary>
	int lastCheckedEvent = -1;
	private BendGraph bendGraph = null;
	/// <summary>
	/// Latest measured pitch curve, reallocated only when the incoming curve length changes.
	/// </summary>
	float[] currentBendData = new float[0];
	private bool currentExerciseContainsBends;

	private IDisposable bendSubscription;

	private float currentMidiNote;
	private int currentCurveLength;

	void Awake()
	{
		Reset();

		MainGameplayController.OnSongRestarted += HandleOnSongRestarted;

		// Called directly once so the state is correct for an exercise that was loaded before the
		// listener was added.
		CheckIfCurrentExerciseContainsBends(null, null);
		EventManager.AddListener(EventManager.ListenerTarget.ExerciseDefinitionChanged, CheckIfCurrentExerciseContainsBends);
	}

	void OnDestroy()
	{
		EventManager.RemoveListener(EventManager.ListenerTarget.ExerciseDefinitionChanged, CheckIfCurrentExerciseContainsBends);
		MainGameplayController.OnSongRestarted -= HandleOnSongRestarted;
		Disposable.SafeDispose(ref bendSubscription);
	}

	private void CheckIfCurrentExerciseContainsBends(UnityEngine.Object eventSource, string eventName)
	{
		currentExerciseContainsBends = DoesCurrentlyLoadedExerciseContainBends();

		if (currentExerciseContainsBends)
		{
			// This guard stops repeated definition changes from stacking subscriptions.
			if (bendSubscription == null)
			{
				var welEvaluator = MusicPlayer.Instance.GetExercise().GetWelEvaluator();
				bendSubscription = welEvaluator.BendEvaluationUpdated.Subscribe(UpdateBendGraphicsData);
			}
		}
		else
		{
			Disposable.SafeDispose(ref bendSubscription);
		}
	}

	private static bool DoesCurrentlyLoadedExerciseContainBends()
	{
		var exercise = MusicPlayer.Instance.GetExercise();

		if (exercise == null || exercise.GetExerciseEventCount() == 0)
		{
			return false;
		}

		var eventCount = exercise.GetExerciseEventCount();
		for (var index = 0; index < eventCount; index++)
		{
			var exerciseEvent = exercise[index];
			var bendExpression = exerciseEvent.GetBendExpressionIfAny();

			if (bendExpression.IsValid)
			{
				return true;
			}
		}

		return false;
	}

	void Update()
	{
		if (FeedbackSettings.Instance == null || FeedbackSettings.Instance.NoFeedbackToUser)
		{
			return;
		}

		// The graph exists only during main gameplay and never in the Bend_Play mini game. Leaving
		// gameplay resets tracking and destroys the graph.
		if (bendGraph != null && !SingletonBehaviour<MainGameplayController>.Instance.InMainGamePlay)
		{
			Reset();
			DestroyBendGraph();	
		}
		else if (bendGraph == null && currentExerciseContainsBends && SingletonBehaviour<MainGameplayController>.Instance.InMainGamePlay && MiniGameMain.MiniGameType != MiniGameModes.GameModeEnum.Bend_Play)
		{
			CreateBendGraph();
		}

		if (bendGraph != null && SingletonBehaviour<MainGameplayController>.Instance.IsPlaying())
		{
			UpdateBendGraph();
		}
	}

	private void HandleOnSongRestarted()
	{
		Reset();
	}

	private void UpdateBendGraph()
	{
		if (SingletonBehaviour<MainGameplayController>.Instance.InPracticeMode)
		{
			bendGraph.gameObject.transform.localPosition = positionOffsetInPracticeMode;
		}
		else
		{
			bendGraph.gameObject.transform.localPosition = positionOffset;
		}

		var exercise = MusicPlayer.Instance.GetExercise();

		var welEvaluator = exercise.GetWelEvaluator();
		var nextStartingEventIndex = exercise.GetNextStartingEventIndex();

		// -1 means no later event starts, so the last event index is used instead.
		if (nextStartingEventIndex == -1)
		{
			nextStartingEventIndex = exercise.GetExerciseEventCount() - 1;
		}

		var currentEventIds = exercise.GetCurrentEventIndices();
		// Only the first current event index is used, so the list must hold at least one entry.
		var currentAnEvent = currentEventIds[0];

		// The event index moved backwards, for example when a loop restarts, so the bend is
		// cleared and checking starts over.
		if (lastCheckedEvent > nextStartingEventIndex)
		{
			ResetBend();
			lastCheckedEvent = -1;
		}

		if (nextStartingEventIndex > lastCheckedEvent && currentAnEvent != currentBendEventId)
		{
			ResetBend();

			var targetCheckEvent = nextStartingEventIndex;
			// The current event is preferred when it lies past lastCheckedEvent. With last 4,
			// current 6 and next 7, event 6 is shown; with last 6, current 6 and next 7, event 7
			// is shown.
			if (lastCheckedEvent < currentAnEvent)
			{
				targetCheckEvent = currentAnEvent;
			}

			lastCheckedEvent = targetCheckEvent;

			var welEvent = welEvaluator.ExerciseEventAt(targetCheckEvent);

			var durationIsSmallerThanMinimumShowDuration = false;
			// Scaled by the inverse playback speed, so at speed 0.5 a 0.4 s event counts as 0.8 s.
			var eventDuration = ((TimeRange)welEvent.Time).Duration.ScaleBy(MusicPlayer.Instance.GetExerciseAudioTrack().PlaybackSpeedInverse);
			// Events shorter than minimumDurationToShowGraph do not set a bend expression.
			// ResetBend above has just cleared it, so the graph stays hidden.
			if (eventDuration < TimeExtensions.SecondsToTimeSpan(minimumDurationToShowGraph))
			{
				durationIsSmallerThanMinimumShowDuration = true;
			}

			if (!durationIsSmallerThanMinimumShowDuration)
			{
				var bendExpression = welEvent.GetBendExpressionIfAny();

				if (bendExpression.IsValid)
				{
					currentBendExpression = bendExpression;
				}
			}

			if (currentBendExpression.IsValid)
			{
				bendGraph.SetVisibility(true);
				// Takes the first string with a valid expression; if no string has one,
				// currentStringId keeps its previous value.
				for (var stringIndex = 0; stringIndex < welEvent.Expressions.Value.Length; stringIndex++)
				{
					var exp = welEvent.Expressions.Value[stringIndex];
					if (exp.IsValid)
					{
						currentStringId = stringIndex;
						break;
					}
				}

				// -1 when the event has no single-note MIDI value.
				var midiNote = welEvent.GetSingleNoteMidiValue(welEvaluator.GetOpenStringMidiNotes()) ?? -1;

				var extent = currentBendExpression.MidiExtent;
				Bend fingeredBend = null;

				var loadedGuitarProNotes = SingletonBehaviour<MainGameplayController>.Instance.LoadedGuitarProNotes;
				var loadedMusicScore = welEvent.ScoreReference as ExerciseEvent.MusicScoreData;
				// A Guitar Pro beat at the same index takes precedence, and its bend is used only
				// for a single-note beat with effects. The music score is consulted only when no
				// such beat exists.
				if (loadedGuitarProNotes != null && targetCheckEvent < loadedGuitarProNotes.LoadedGuitarProBeats.Count)
				{
					var targetBeat = loadedGuitarProNotes.LoadedGuitarProBeats[targetCheckEvent];
					var targetNotes = targetBeat.Notes;
	                if (targetNotes != null && targetNotes.Length == 1 && targetNotes[0].Effects != null)
					{
						fingeredBend = targetNotes[0].Effects.Bend;
					}
				}
				else if (loadedMusicScore != null)
				{
					var notes = loadedMusicScore.AllNotes;
					// Uses the first score note on the chosen string.
					var targetNote = notes.FirstOrDefault(x => x.StringAndFret != null && x.StringAndFret.StringIndex == currentStringId);
					if (targetNote != null)
					{
						fingeredBend = targetNote.Bend.ToGpBend();
					}
				}

				bendGraph.HandleNextNote(midiNote, extent, fingeredBend);

				currentBendEventId = targetCheckEvent;
			}
		}

		if (currentBendExpression.IsValid)
		{
			// Draws the stored curve every frame, limited to three quarters of the current curve
			// length; a length of 40 gives 30.
			bendGraph.UpdateGraphics(currentMidiNote, currentBendData, (int)(currentCurveLength * 0.75f));

			// Once playback passes the shown event, the bend is cleared and the graph hidden.
			if (currentAnEvent > currentBendEventId )
			{
				ResetBend();
			}
		}
	}

	void UpdateBendGraphicsData(Drasaren.WelEvaluator.BendEvaluationState bendEvalState)
	{
		// Updates for other events, or arriving while no bend is active, are ignored so they
		// cannot draw onto the graph.
		if (!currentBendExpression.IsValid || currentBendEventId != bendEvalState.EventId)
		{
			return;
		}

		var playback = MusicPlayer.Instance.GetExerciseAudioTrack();
		currentCurveLength = bendEvalState.CurveLengthAtSpeed((float)playback.PlaybackSpeed);
		currentMidiNote = bendEvalState.LatestMeasuredPitchMIDI;
		if (currentBendData.Length != bendEvalState.PitchCurveMidi.Length)
		{
			currentBendData = new float[bendEvalState.PitchCurveMidi.Length];
		}

		// Copies into the local buffer, which keeps its length until the incoming curve length
		// differs.
		Array.Copy(bendEvalState.PitchCurveMidi, currentBendData, bendEvalState.PitchCurveMidi.Length);
	}

	void ResetBend()
	{
		currentBendExpression = ExerciseEvent.Expression.Invalid;
		// Requires bendGraph to be non-null. ResetBend is only called from UpdateBendGraph, which
		// Update runs only while a graph exists.
		bendGraph.Reset();
		bendGraph.SetVisibility(false);
		// Filled with -1 instead of reallocated, so the buffer keeps its length.
		currentBendData.Fill(-1);
		currentMidiNote = -1;
		currentCurveLength = 0;
	}

	void Reset()
	{
		// Clears event tracking only; the graph and the curve data stay until ResetBend.
		lastCheckedEvent = -1;
		currentBendEventId = -2;
		currentBendExpression = ExerciseEvent.Expression.Invalid;
		currentStringId = -1;
	}

	void CreateBendGraph()
	{
		if (bendGraph != null)
		{
			return;
		}

		var bendGraphObject = PrefabUtils.InstantiateChild(bendGraphContainer, bendGraphPrefab, false);
		bendGraph = bendGraphObject.GetComponent<BendGraph>();
		bendGraph.pitchCurvePlotCount = numberOfPitchCurvePoints;
		bendGraph.ShowBackground();
		bendGraphObject.SetActive(true);
		// The graph starts hidden at half scale, and UpdateBendGraph shows it once a bend event is
		// found.
		bendGraph.SetVisibility(false);
		bendGraph.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
	}

	void DestroyBendGraph()
	{
		if (bendGraph == null)
		{
			return;
		}

		Destroy(bendGraph.gameObject);
		// Set to null so Update can create a new graph when main gameplay resumes.
		bendGraph = null;
	}
}
