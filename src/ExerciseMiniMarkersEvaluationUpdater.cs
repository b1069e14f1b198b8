/*
 * Keeps the exercise's mini-marker strip in step with live evaluation: each event judged as a hit,
 * a miss or partly on time is redrawn in its feedback color, and the whole exercise is re-rendered
 * when the evaluator resets. Initialize, called by injection, stores the exercise and range that
 * every later render reuses and wires up the three evaluator streams. Redrawing one event is
 * cheap, but pushing the texture is throttled by ShouldUpdateTexture so that dense runs of events
 * share refreshes.
 */
using System;
using DG.Tweening;
using UniRx;
using UnityEngine;
using Zenject;

using Drasaren.WelEvaluator;

public class ExerciseMiniMarkersEvaluationUpdater : MonoBehaviour
{
	private const float TimeBetweenTextureUpdates = 0.5f;

	[SerializeField] private ExerciseEventMiniMarkers miniMarkers;

	private readonly CompositeDisposable subscriptions = new CompositeDisposable();
	private ExerciseData exercise;
	private TimeRange playbackRange;
	private float lastTextureUpdate;

	private void OnDestroy()
	{
		subscriptions.Clear();
	}

	[Inject]
	public void Initialize(ExerciseData exercise, WelEvaluator wellEvaluator, TimeRange playbackRange)
	{
		// Dropping earlier subscriptions first means a repeated injection does not leave two sets
		// of handlers redrawing the markers.
		subscriptions.Clear();
		this.exercise = exercise;
		this.playbackRange = playbackRange;
		miniMarkers.RenderExercise(exercise, playbackRange);

		subscriptions.Add(wellEvaluator.AllEventsReset.Subscribe(_ =>
		{
			if(!SingletonBehaviour<MainGameplayController>.Instance.InPracticeMode ||
				!DSP.GameParameters.Instance.PracticeModeImprovements) // When  toggling on, we don't want to re-render the exercise
				miniMarkers.RenderExercise(this.exercise, playbackRange);
		}));

		subscriptions.Add(wellEvaluator.EventEvaluated.Subscribe(EvaluationsChanged));
		subscriptions.Add(wellEvaluator.EventTimingEvaluated.Subscribe(TimingEvaluationsChanged));
	}

	/// <summary>
	/// Cached delegates that ignore the event and index and return a fixed palette color.
	/// </summary>
	private readonly Func<ExerciseEvent, int, Color> getSuccessColorFunc = (_, __) => Colors.GoodPhraseColor();
	private readonly Func<ExerciseEvent, int, Color> getSuccessColorVoiceFunc = (_, __) => Colors.VoiceGoodPhraseColor();
	private readonly Func<ExerciseEvent, int, Color> getFailColorFunc = (_, __) => Colors.BadPhraseColor();
	private readonly Func<ExerciseEvent, int, Color> getPartlyCorrectColorFunc = (_, __) => Colors.PartlyCorrectPhraseColor();

	private void EvaluationsChanged(EventSuccessAndTiming result)
	{
		// Don't render feedback for events that are "AutoCorrect" or if the timing has already been given feedback for a failure
		if(result.Event.Type.IsMetaEvent() || (!result.Success && result.TimingFeedbackAlreadyGiven))
			return;

		// Don't render events that are not in the current loop (since the chunks are obviously gone on restart)
		if(MasteryModeUI.Instance != null && !MasteryModeUI.Instance.EventIsInLoop(result))
			return;

		if (result.Success)
		{
			// Voice uses its own success color; every other instrument shares the default one.
			var getSuccessColor = ProfileManager.CurrentInstrument == Instrument.Voice ? getSuccessColorVoiceFunc : getSuccessColorFunc;
			RenderEventColorIfNeeded(result.Event, getSuccessColor);
		}
		else
		{
			RenderEventColorIfNeeded(result.Event, getFailColorFunc);
		}
	}

	private void TimingEvaluationsChanged(EventTiming result)
	{
		RenderEventColorIfNeeded(result.Event, getPartlyCorrectColorFunc);
	}

	private void RenderEventColorIfNeeded(ExerciseEvent exerciseEvent, Func<ExerciseEvent, int, Color> customColoring)
	{
		if(AdLessonController.Instance.NoFeedbackToUser)
			return;
		
		miniMarkers.RenderSingleEvent(exercise, playbackRange, exerciseEvent, customColoring);

		if (ShouldUpdateTexture(exerciseEvent))
		{
			miniMarkers.RefreshTexture();
			lastTextureUpdate = Time.realtimeSinceStartup;
		}
	}

	/// <summary>
	/// Refreshes at once when the event is the last one or the next starts more than 0.5 s later;
	/// otherwise only after 0.5 s of real time since the last refresh. For events at 10.0 s and
	/// 10.3 s, the first refreshes only if the previous refresh was over 0.5 s ago.
	/// </summary>
	private bool ShouldUpdateTexture(ExerciseEvent current)
	{
		var next = current.NextEvent;
		
		if(next == null) return true;

		if(next.Time.Start.TotalSeconds > current.Time.Start.TotalSeconds + TimeBetweenTextureUpdates)
			return true;
		
		if(Time.realtimeSinceStartup > lastTextureUpdate + TimeBetweenTextureUpdates)
			return true;

		return false;
	}
}
