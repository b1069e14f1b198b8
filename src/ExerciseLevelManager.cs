/*
 * Tracks a player's level, accuracy and timing while an exercise is evaluated. Global listeners
 * reset the totals when the exercise definition or evaluation resets, and reload per-section
 * counters on each part change. Once the song and evaluator are ready, it subscribes to evaluated
 * events. Hits add to accuracy and timing and move Level toward a target set by the current
 * section. Misses in non-warmup sections are counted, and a section with too many misses pauses
 * gameplay at the next part change. Dispose removes the listeners and the subscription.
 */
using System;

using UnityEngine;
using LanleTor;
using Privaren;
using MusicScore;

using UniRx;

public class ExerciseLevelManager : IDisposable {
	const float LevelGainDivisor = 0.6f;
	const float MissRatioThreshold = 0.5f;
	const int MaxLevelSections = 3;

	float level;
	int missCount, sectionEventCount;
	IDisposable evaluationSubscription;

	public event EventHandler LevelChanged;

	public float Level
	{
		get
		{
			return level;
		}
		private set
		{
			// LevelChanged fires only when the value actually changes.
			if (level != value)
			{
				level = value;
				if (LevelChanged != null)
				{
					LevelChanged(this, EventArgs.Empty);
				}
			}
		}
	}

	public float Timing { get; private set; }

	public float Accuracy { get; private set; }

	/// <summary>
	/// Average timing score over hit events: 10 events with 5 perfect hits give Timing 0.5 and
	/// Accuracy 0.5, so the result is 1.0. It is 0 when nothing was hit.
	/// </summary>
	public float TimingWithoutMiss { get { return Accuracy > 0f ? Timing / Accuracy : 0f; } }

	public bool Skipped { get; set; }

	public int ExerciseLevel { get; set; }

	public ExerciseLevelManager()
	{
		GlobalEventSystem.RegisterListener(
			GlobalEventSystem.GlobalEvent.ExerciseDefinitionChanged,
			Reset
		);

		GlobalEventSystem.RegisterListener(
			GlobalEventSystem.GlobalEvent.ExerciseEvaluationReset,
			Reset
		);

		GlobalEventSystem.RegisterListener(
			GlobalEventSystem.GlobalEvent.ExercisePartChanged,
			OnExercisePartChanged
		);

		ExerciseSong.DoWithSongAndEvaluatorWhenInitialized(OnSongAndEvaluatorInitialized);
	}

	public void Dispose()
	{
		GlobalEventSystem.UnregisterListener(
			GlobalEventSystem.GlobalEvent.ExerciseDefinitionChanged,
			Reset
		);

		GlobalEventSystem.UnregisterListener(
			GlobalEventSystem.GlobalEvent.ExerciseEvaluationReset,
			Reset
		);

		GlobalEventSystem.UnregisterListener(
			GlobalEventSystem.GlobalEvent.ExercisePartChanged,
			OnExercisePartChanged
		);

		Unsubscribe();
	}

	void OnSongAndEvaluatorInitialized(ExerciseSong song, Drasaren.WelEvaluator.WelEvaluator evaluator)
	{
		// Dropping the old subscription first keeps a re-initialization from handling each event
		// twice.
		Unsubscribe();
		evaluationSubscription = evaluator.EventEvaluated.Subscribe(OnEventEvaluated);
	}

	void Unsubscribe()
	{
		Disposable.SafeDispose(ref evaluationSubscription);
	}

	void Reset(UnityEngine.Object sender, string message)
	{
		Level = 0f;
		Accuracy = 0f;
		Timing = 0f;
		Skipped = false;
		// Part-change handling runs as well, so the section counters reload.
		OnExercisePartChanged(sender, message);
	}

	void OnExercisePartChanged(UnityEngine.Object sender, string message)
	{
		var song = LanleTor.Instance.GetExerciseSong();
		var currentSection = song.GetCurrentSection();
		var totalSections = song.GetSectionsCount();

		// sectionEventCount was set at the previous part change, so misses are compared against
		// that section: with 20 events, 11 misses exceed 10, and gameplay pauses with a hint
		// suggestion.
		if (currentSection != null && !IsWarmupSection(currentSection.Value, totalSections)) {

			if (currentSection != null && currentSection.Value < totalSections && missCount > sectionEventCount * MissRatioThreshold) {
				SingletonBehaviour<MainGameplayController>.Instance.Pause(false);
				OnboardingManager.OnboardingSongs.EnableHintSuggestion();
			}
		}

		missCount = 0;
		if (currentSection == null || SingletonBehaviour<MainGameplayController>.Instance.LoadedSongData == null) {
			sectionEventCount = 0;
		} else {
			sectionEventCount = LanleTor.Instance.GetExerciseSong().Exercise.PartInfoById(currentSection.Value).NonMetaEventCount;
		}
	}

	void OnEventEvaluated(Drasaren.WelEvaluator.EventSuccessAndTiming result)
	{
		var song = LanleTor.Instance.GetExerciseSong();
		if (result.Success)
		{
			OnEventHit(song, result);
		}
		else
		{
			OnEventMissed(song);
		}
	}

	void OnEventHit(ExerciseSong song, Drasaren.WelEvaluator.EventSuccessAndTiming result)
	{
		var currentSection = song.GetCurrentSection();
		if (currentSection == null)
		{
			return;
		}

		int targetLevel;
		if (IsWarmupSection(currentSection.Value, song.GetSectionsCount()))
		{
			targetLevel = 0;
		}
		else
		{
			// Targets rise toward the last section: with ExerciseLevel 3 and 5 sections, sections
			// 2, 3 and 4 target levels 1, 2 and 3.
			targetLevel = ExerciseLevel - song.GetSectionsCount() + currentSection.Value + 1;
		}

		var timing = song.GetTiming(result.TimingOffset.Value, result.Event.Type);
		var timingScore = GetTimingScore(timing);
		var eventCount = song.GetExerciseEventCount();

		// Accuracy and Timing are fractions of the whole exercise, and warmup hits count toward
		// them.
		Accuracy += 1f / eventCount;
		Timing += timingScore / eventCount;
		int currentLevel = (int)Level;
		if (currentLevel >= targetLevel || (song.GetCurrentSection() == 0))
		{
			return;
		}

		var levelGap = targetLevel - currentLevel;
		// The gain scales with timing and the remaining gap: 20 section events, a perfect hit and
		// a gap of 2 add 1/20 × 1/0.6 × 2 ≈ 0.167.
		Level += 1f / sectionEventCount * timingScore / LevelGainDivisor * levelGap;
	}

	void OnEventMissed(ExerciseSong song)
	{
		var currentSection = song.GetCurrentSection();
		if (currentSection != null && IsWarmupSection(currentSection.Value, song.GetSectionsCount()))
		{
			return;
		}

		missCount++;
	}

	float GetTimingScore(GradeBitTimings timing)
	{
		switch (timing)
		{
			case GradeBitTimings.Perfect:
				return 1f;

			case GradeBitTimings.BitEarly:
			case GradeBitTimings.BitLate:
				return 0.85f;

			case GradeBitTimings.Early:
			case GradeBitTimings.Late:
				return 0.7f;

			default:
				return 0f;
		}
	}

	bool IsWarmupSection(int section, int sectionCount)
	{
		if (section == 0)
		{
			return true;
		}

		// Only the last min(3, ExerciseLevel) sections are level sections, and section 0 is always
		// warmup. With 5 sections and level 3, sections 0 and 1 are warmup.
		int levelSections = Math.Min(MaxLevelSections, ExerciseLevel);
		return section < sectionCount - levelSections;
	}

	public EvaluationScore GetResult()
	{
		return new EvaluationScore(Level, TimingWithoutMiss, Accuracy, Skipped);
	}

	public void SetLevel(float newLevel)
	{
		Level = newLevel;
		Timing = 1f;
		Accuracy = 1f;
		Skipped = false;
	}
}
