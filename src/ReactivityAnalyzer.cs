/*
 * Scores how well the player hits the exercise's events and turns that into an EvaluationScore
 * with level, accuracy, hit ratio and skipped flag. The constructor listens for evaluation resets.
 * Once the song and evaluator are ready, it subscribes to evaluated events and routes each one to
 * OnNoteHit or the subclass's OnNoteMissed. Subclasses drive Level, and each set raises
 * LevelChanged. Dispose removes both the reset listener and the event subscription.
 */
using System;
using Drasaren.WelEvaluator;
using UniRx;
using UnityEngine;
using Object = System.Object;

public abstract class ReactivityAnalyzer : IDisposable
{
	protected float level;
	private IDisposable evaluationSubscription;
	private readonly int totalEventCount;
	private int hitCount;
	private float timingScoreSum;

	public float Level
	{
		get { return level; }
		protected set
		{
			level = value;
			if (LevelChanged != null)
			{
				LevelChanged(this, EventArgs.Empty);
			}
		}
	}
	public bool Skipped { get; set; }

	protected ReactivityAnalyzer(ExerciseData exerciseData)
	{
		totalEventCount = exerciseData.ReadOnlyEvents.Count;
		GlobalEventSystem.RegisterListener(GlobalEventSystem.GlobalEvent.ExerciseEvaluationReset, Reset);
		ExerciseSong.DoWithSongAndEvaluatorWhenInitialized((song, evaluator) =>
		{
			// Dropping any earlier subscription first means that if this initialization callback
			// runs again, events are still counted only once.
			DisposeSubscription();
			evaluationSubscription = evaluator.EventEvaluated.Subscribe(OnEventEvaluated);
		});
	}

	public virtual void Dispose()
	{
		GlobalEventSystem.UnregisterListener(GlobalEventSystem.GlobalEvent.ExerciseEvaluationReset, Reset);
		DisposeSubscription();
	}

	private void OnEventEvaluated(EventSuccessAndTiming result)
	{
		var song = LanleTor.Instance.GetExerciseSong();
		if (result.Success)
		{
			OnNoteHit(song, result);
		}
		else
		{
			OnNoteMissed(song, result);
		}
	}

	protected virtual void OnNoteHit(ExerciseSong song, EventSuccessAndTiming result)
	{
		// Hits that land outside any section are ignored, so they add to neither hitCount nor
		// timingScoreSum.
		if (song.GetCurrentSection() == null) return;
		var timing = song.GetTiming(result.TimingOffset.Value, result.Event.Type);
		hitCount++;
		timingScoreSum += GetTimingScore(timing);
	}

	protected abstract void OnNoteMissed(ExerciseSong song, EventSuccessAndTiming result);

	protected virtual void Reset(UnityEngine.Object source = null, string reason = null)
	{
		hitCount = 0;
		timingScoreSum = 0.0f;
	}

	private void DisposeSubscription()
	{
		Disposable.SafeDispose(ref evaluationSubscription);
	}

	protected static float GetTimingScore(GradeBitTimings timing)
	{
		switch (timing)
		{
			case (GradeBitTimings.Perfect):
				return 1.0f;
			case (GradeBitTimings.BitEarly):
			case (GradeBitTimings.BitLate):
				return 0.85f;
			case (GradeBitTimings.Early):
			case (GradeBitTimings.Late):
				return 0.7f;
			// Any other timing grade scores nothing, although it still counts as a hit.
			default:
				return 0.0f;
		}
	}

	public void SetFullResult(float newLevel)
	{
		Level = newLevel;
		// Marking every event as a perfect hit makes GetResult report a hit ratio of 1 and an
		// accuracy of 1.
		hitCount = totalEventCount;
		timingScoreSum = totalEventCount;
		Skipped = false;
	}

	public EvaluationScore GetResult()
	{
		float hitRatio = hitCount/(float) totalEventCount;
		// Accuracy is the mean timing score per hit. For example, 10 events with 4 hits scoring
		// 3.4 give hitRatio 0.4 and accuracy 3.4/10/0.4 = 0.85. With no hits, accuracy is 0
		// instead of a division by zero.
		float accuracy = hitRatio > 0f ? timingScoreSum/totalEventCount/hitRatio : 0f;
		return new EvaluationScore(Level, accuracy, hitRatio, Skipped);
	}

	public event EventHandler LevelChanged;
}
