using System;
using Drasaren.WelEvaluator;
using UniRx;

/// <summary>
/// Keeps the score of the song being played: while it listens to an evaluator, every evaluated
/// event goes into its ScoreCalculator (a played note scores, a missed one costs a multiplier
/// point), with the event's timing graded from its offset to the beat. One lives in the scene
/// (PrivarenInitializer creates it); the gameplay controller starts and stops the listening.
/// </summary>
public partial class ScoringHandler : SingletonBehaviour<ScoringHandler>
{
	/// <summary>Offsets up to this far from the beat are perfect.</summary>
	public static readonly TimeSpan PerfectTimingWindow = TimeSpan.FromMilliseconds(30);

	/// <summary>Offsets up to this far are a bit early or a bit late; further ones early or late.</summary>
	public static readonly TimeSpan BitTimingWindow = TimeSpan.FromMilliseconds(75);

	private IDisposable evaluationSubscription;

	public ScoreCalculator ScoreCalculator { get; private set; }

	/// <summary>The adaptive gameplay mode of the song being scored, when there is one.</summary>
	public AdaptiveMode AdaptiveMode { get; set; }

	/// <summary>
	/// A tempo run (adaptive Tempo mode) is failed while the player has not brought the multiplier,
	/// and with it the playback speed, up to full.
	/// </summary>
	public bool PlayerFailedTempoMode
	{
		get
		{
			return AdaptiveMode != null && AdaptiveMode.PlaybackType == AdaptiveMode.AdaptivePlaybackType.Tempo &&
				ScoreCalculator.Multiplier < ScoreCalculator.MaxMultiplier;
		}
	}

	private void Awake()
	{
		RegisterSingleton();
		ScoreCalculator = new ScoreCalculator();
		MainGameplayController.OnSongEnded += RecordPlayedParts;
	}

	private void OnDestroy()
	{
		MainGameplayController.OnSongEnded -= RecordPlayedParts;
		StopListeningToEvaluation();
		UnregisterSingleton();
	}

	/// <summary>Scores the events that this evaluator evaluates from now on (and no other's).</summary>
	public void ListenToEvaluation(WelEvaluator evaluator)
	{
		StopListeningToEvaluation();
		evaluationSubscription = evaluator.EventEvaluated.Subscribe(AddEvaluatedEvent);
	}

	public void StopListeningToEvaluation()
	{
		if (evaluationSubscription != null)
		{
			evaluationSubscription.Dispose();
			evaluationSubscription = null;
		}
	}

	/// <summary>A new song: the score, multiplier and part counters start again.</summary>
	public void Reset()
	{
		ScoreCalculator.Reset();
		ResetSongRecords();
		evaluatedEvents.Clear();
	}

	/// <summary>Clears the records of the song (ScoringHandler.Records.cs), where they are kept.</summary>
	partial void ResetSongRecords();

	private void AddEvaluatedEvent(EventSuccessAndTiming result)
	{
		bool timed = result.TimingOffset.HasValue;
		GradeBitTimings grade = timed ? GradeTiming(result.TimingOffset.Value) : GradeBitTimings.Late;
		bool singleNote = result.Event == null || result.Event.Type != ExerciseEventType.chord;
		int scoreBefore = ScoreCalculator.TotalScore;
		ScoreCalculator.AddScore(result.Success, timed, grade, singleNote);
		if (result.Event != null)
		{
			evaluatedEvents.Add(new EvaluatedEvent(result.Event.Time.Start, result.Success, timed, grade, ScoreCalculator.TotalScore - scoreBefore, !singleNote));
		}
	}

	/// <summary>Negative offsets are early, positive ones late.</summary>
	public static GradeBitTimings GradeTiming(TimeSpan offset)
	{
		TimeSpan distance = offset.Duration();
		if (distance <= PerfectTimingWindow)
		{
			return GradeBitTimings.Perfect;
		}
		if (distance <= BitTimingWindow)
		{
			return offset < TimeSpan.Zero ? GradeBitTimings.BitEarly : GradeBitTimings.BitLate;
		}
		return offset < TimeSpan.Zero ? GradeBitTimings.Early : GradeBitTimings.Late;
	}
}
