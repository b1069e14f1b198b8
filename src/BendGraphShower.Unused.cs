using System;
using System.Linq;
using Drasaren.WelEvaluator;
using LanleTor;
using UnityEngine;
using Utilities;
using static ExerciseEvent;
using GpBend = PhoneGuitarTab.Tablature.GuitarPro.Bend;

/// <summary>
/// Shows a live graph of the measured pitch curve against the target bend of the event being
/// played. It listens to bend evaluations only while the loaded exercise contains bends.
/// </summary>
public class BendGraphShower : MonoBehaviour
{
	IDisposable bendSubscription;

	public GameObject bendGraphContainer;
	public GameObject bendGraphPrefab;

	public Vector3 positionOffset;
	public Vector3 positionOffsetInPracticeMode;
	public float minimumDurationToShowGraph;
	public int numberOfPitchCurvePoints;

	BendGraph bendGraph;

	bool currentExerciseContainsBends;

	/// <summary>
	/// -2 differs from every event index and from the -1 used for "none", so the first comparison
	/// with the current event never matches.
	/// </summary>
	int currentBendEventId = -2;
	Expression currentBendExpression = Expression.Invalid;

	int currentStringId = -1;

	float currentMidiNote;
	int currentCurveLength;

	int lastCheckedEvent = -1;

	float[] currentBendData = new float[0];
	
	void Awake()
	{
		Reset();

		MainGameplayController.OnSongRestarted += HandleOnSongRestarted;
		// Run once here so that an exercise loaded before this component woke up is still picked
		// up.
		CheckIfCurrentExerciseContainsBends(null, null);
		MessageHandler.Subscribe(MessageType.ExerciseDefinitionChanged, CheckIfCurrentExerciseContainsBends);
	}

	void OnDestroy()
	{
		MessageHandler.Unsubscribe(MessageType.ExerciseDefinitionChanged, CheckIfCurrentExerciseContainsBends);
		MainGameplayController.OnSongRestarted -= HandleOnSongRestarted;

		// bendSubscription should be already null/disposed if user quits the game, so just in case this is for back transition
		Disposable.SafeDispose(ref bendSubscription);
	}

	void CheckIfCurrentExerciseContainsBends(UnityEngine.Object unityObject, string lalaFields)
	{
		currentExerciseContainsBends = DoesCurrentlyLoadedExerciseContainBends();

		if (currentExerciseContainsBends)
		{
			// Guard against subscribing twice when the definition changes but still contains
			// bends.
			if (bendSubscription == null)
			{
				var welEvaluator = DSP.GetCurrentExercise().GetWelEvaluator();
				bendSubscription = welEvaluator.BendEvaluationUpdated.Subscribe(UpdateBendGraphicsData);
			}
		}
		else
		{
			Disposable.SafeDispose(ref bendSubscription);
		}
	}

	static bool DoesCurrentlyLoadedExerciseContainBends()
	{
		var exercise = DSP.GetCurrentExercise();
		if (exercise == null || exercise.GetExerciseEventCount() == 0)
		{
			return false;
		}

		var eventCount = exercise.GetExerciseEventCount();
		for (var i = 0; i < eventCount; i++)
		{
			var fiscus = exercise[i];
			if (fiscus.GetBendExpressionIfAny().IsValid)
			{
				return true;
			}
		}

		return false;
	}

	void Update()
	{
		if (AdLessonController.Instance == null || AdLessonController.Instance.NoFeedbackToUser)
		{
			return;
		}

		// hide bend graphics if song end
		if (bendGraph != null && !MainGameplayController.Instance.InMainGamePlay)
		{
			Reset();
			DestroyBendGraph();
		}
		else
		{
			// The Bend_Play mini game never gets this graph.
			if (bendGraph == null && currentExerciseContainsBends && MainGameplayController.Instance.InMainGamePlay && MiniGameMain.gameType != MiniGame.Content.Bend_Play)
			{
				CreateBendGraph();
			}
		}

		// Only advanced while playing, so a pause freezes the last drawn frame.
		if (bendGraph != null && MainGameplayController.Instance.IsPlaying())
		{
			UpdateBendGraph();
		}
	}

	void HandleOnSongRestarted()
	{
		Reset();
	}

	void UpdateBendGraph()
	{
		if (MainGameplayController.Instance.InPracticeMode)
		{
			bendGraph.gameObject.transform.localPosition = positionOffsetInPracticeMode;
		}
		else
		{
			bendGraph.gameObject.transform.localPosition = positionOffset;
		}

		// start showing graph when the pitch curve becomes relevant (why is it not relevant already at starttime? graph is invisible during careless/count in)

		var exercise = DSP.GetCurrentExercise();
		var welEvaluator = exercise.GetWelEvaluator();

		// the latest event that should have started already (or actually stopped already close to event ending time)
		var latestStartingEvent = exercise.GetNextStartingEventIndex();
		// -1 means no later event starts, so treat the last event as the latest one.
		if (latestStartingEvent == -1)
		{
			// NB: Just to make sure that we don't specifically block showing feedback for the very last exercise event if it contains bend.
			latestStartingEvent = exercise.GetExerciseEventCount() - 1;
		}

		// either one is OK as we're looking for events close by anyhow
		var onEvent = exercise.GetCurrentEventIndices()[0];

		if (lastCheckedEvent > latestStartingEvent)
		{
			// Next starting event is behind our latest checked event, so rewinding has happened. Need to reset. (Actually we don't know for sure if rewinding has happened, but reset shouldn't do harm)
			ResetBend(); // triggers UpdateGraphics
			lastCheckedEvent = -1;
		}

		// Handle each newly started event once. Skip it if the event under the playhead is already
		// the one being shown.
		if (latestStartingEvent > lastCheckedEvent && onEvent != currentBendEventId)
		{
			// reset previous bend if we're starting to process a new event - need to do this even if the new event contains no bends
			ResetBend(); // triggers UpdateGraphics

			int i = latestStartingEvent;

			// restart the bend eval and graph scan from the beginning if time went backwards somehow (i.e. we're currently in the bend)
			if (lastCheckedEvent < onEvent)
			{
				i = onEvent;
			}
			lastCheckedEvent = i;

			var currentEvent = welEvaluator.ExerciseEventAt(i);
			bool noShowGraph = false;
			var trackData = DSP.GetCurrentAudioTrack();
			var trackDuration = currentEvent.Time.Duration.ScaleBy(trackData.PlaybackSpeedInverse);
			// The duration is scaled by PlaybackSpeedInverse, so the threshold is compared in
			// playback time. With an inverse of 2, a 0.2 s note counts as 0.4 s.
			if (trackDuration < minimumDurationToShowGraph.SecondsToTimeSpan())
			{
				noShowGraph = true;
			}

			if (!noShowGraph)
			{
				var bendExp = currentEvent.GetBendExpressionIfAny();
				if (bendExp.IsValid)
				{
					currentBendExpression = bendExp;
				}
			}

			// ResetBend cleared this above, so it is valid only if this event has a bend and is
			// long enough.
			if (currentBendExpression.IsValid)
			{
				bendGraph.SetVisibility(true);
				// Multi-string bend - need to find which string we're bending
				for (int j = 0; j < currentEvent.Expressions.Value.Length; j++)
				{
					if (currentEvent.Expressions.Value[j].IsValid)
					{
						currentStringId = j;
						break;
					}
				}

				// Multi-string bends are not visible in the scoring system since GetWelEvaluator().GetMidiNote() returns -1
				// as there are multiple strings but only one bend value. We need to use tablature or vexflow score bend info
				var midiNote = FretsAndActions.GetSingleNoteMidiValue(currentEvent, welEvaluator.GetOpenStringMidiNotes()) ?? -1;
				var midiExtent = currentBendExpression.MidiExtent;

				GpBend gpBend = null;
				var gp = MainGameplayController.Instance.LoadedGuitarProNotes;
				// GuitarPro data wins whenever it covers this index. Only single-note beats supply
				// a bend, and MusicXML is not tried then.
				if (gp != null && i < gp.LoadedGuitarProBeats.Count)
				{
					var notes = gp.LoadedGuitarProBeats[i].Notes;
					if (notes != null && notes.Length == 1)
					{
						if (notes[0].Effects != null)
							gpBend = notes[0].Effects.Bend;
					}
				}
				else if (MainGameplayController.Instance.LoadedMusicXmlNotes != null && i < MainGameplayController.Instance.LoadedMusicXmlNotes.Count)
				{
					var chordNotes = MainGameplayController.Instance.LoadedMusicXmlNotes[i];
					// Take the note on the string found above.
					var note = chordNotes.FirstOrDefault(n => n.StringAndFret != null && n.StringAndFret.StringIndex == currentStringId);
					if (note != null)
					{
						gpBend = note.Bend.ToGpBend();
					}
				}

				bendGraph.HandleNextNote(midiNote, midiExtent, gpBend);
				// From now on UpdateBendGraphicsData accepts states for this event only.
				currentBendEventId = i;
			}
		}

		// Changing this from else if as graphics should update before we reset the current bend event.
		if (currentBendExpression.IsValid)
		{
			// Only three quarters of the curve is drawn. A length of 40 draws 30 points.
			bendGraph.UpdateGraphics(currentMidiNote, currentBendData, (int)(currentCurveLength * 0.75f));

			// Once playback has passed the bend event, clear it after drawing its final frame.
			if (onEvent > currentBendEventId)
			{
				ResetBend();
			}
		}
	}

	/// <summary>
	/// Ignores states for any event other than the current bend. The curve is copied into a buffer
	/// owned here, which is reallocated only when its length changes.
	/// </summary>
	void UpdateBendGraphicsData(BendEvaluationState state)
	{
		if (!currentBendExpression.IsValid || currentBendEventId != state.EventId)
		{
			return;
		}

		var trackData = DSP.GetCurrentAudioTrack();
		currentCurveLength = state.CurveLengthAtSpeed((float)trackData.PlaybackSpeed);
		currentMidiNote = state.LatestMeasuredPitchMIDI;

		if (currentBendData.Length != state.PitchCurveMidi.Length)
		{
			currentBendData = new float[state.PitchCurveMidi.Length];
		}

		Array.Copy(state.PitchCurveMidi, currentBendData, state.PitchCurveMidi.Length);
	}

	void ResetBend()
	{
		currentBendExpression = Expression.Invalid;
		// Needs bendGraph to exist. The callers here run only when it does.
		bendGraph.Reset();
		bendGraph.SetVisibility(false);
		// -1 marks "no data" while keeping the buffer length.
		currentBendData.Fill(-1f);
		currentMidiNote = -1f;
		currentCurveLength = 0;
	}

	/// <summary>
	/// Leaves bendGraph alone, so it can run from Awake and on restart before a graph exists.
	/// </summary>
	void Reset()
	{
		lastCheckedEvent = -1;
		currentBendEventId = -2;
		currentBendExpression = Expression.Invalid;
		currentStringId = -1;
	}

	void CreateBendGraph()
	{
		if (bendGraph != null)
		{
			return;
		}

		var graphGo = GameObjectUtils.InstantiateAsChild(bendGraphContainer, bendGraphPrefab);
		bendGraph = graphGo.GetComponent<BendGraph>();
		bendGraph.pitchCurvePlotCount = numberOfPitchCurvePoints;
		bendGraph.ShowBackground();

		graphGo.SetActive(true);
		// Created hidden. It becomes visible only when a long enough bend event starts.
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
		bendGraph = null;
	}
}
