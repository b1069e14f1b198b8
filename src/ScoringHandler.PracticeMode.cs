using System;
using System.Collections.Generic;
using UniRx;

public partial class ScoringHandler
{
	private readonly List<PracticeModeStatisticsEntry> practiceModeStatistics = new List<PracticeModeStatisticsEntry>();
	private IDisposable practiceEvaluationSubscription;
	private ExerciseAudioTrack practiceTrack;
	private string practiceSongId;
	private int practiceEvaluatedEvents;
	private int practiceCorrectEvents;

	/// <summary>
	/// Counts the song's evaluated and correct events and, each time the track loops, keeps a
	/// statistics entry of the pass that just ended. A second start replaces the first one's
	/// listening; the entries kept so far stay until <see cref="StopTrackingPracticeModeStatistics"/>.
	/// </summary>
	public void StartTrackingPracticeModeStatistics(string songId, ExerciseSong song, ExerciseAudioTrack track)
	{
		StopListeningToPracticeMode();

		practiceSongId = songId;
		practiceTrack = track;
		practiceEvaluatedEvents = 0;
		practiceCorrectEvents = 0;

		practiceEvaluationSubscription = song.GetWelEvaluator().EventEvaluated.Subscribe(result =>
		{
			practiceEvaluatedEvents++;
			if (result.Success)
			{
				practiceCorrectEvents++;
			}
		});
		track.OnExerciseAudioTrackLooped += OnPracticeLoopPassed;
	}

	/// <summary>Stops counting and sends the entries kept (nothing when no loop was passed).</summary>
	public void StopTrackingPracticeModeStatistics(ExerciseAudioTrack track)
	{
		if (track != null)
		{
			track.OnExerciseAudioTrackLooped -= OnPracticeLoopPassed;
		}
		StopListeningToPracticeMode();

		if (practiceModeStatistics.Count > 0)
		{
			ScoresHelper.SendPracticeModeStatistics(new List<PracticeModeStatisticsEntry>(practiceModeStatistics));
			practiceModeStatistics.Clear();
		}
	}

	private void OnPracticeLoopPassed(TimeSpan leadInPosition)
	{
		practiceModeStatistics.Add(new PracticeModeStatisticsEntry
		{
			SongId = practiceSongId,
			LoopStartSeconds = practiceTrack.LoopStartTime.TotalSeconds,
			LoopEndSeconds = practiceTrack.LoopEndTime.TotalSeconds,
			PlaybackSpeed = practiceTrack.PlaybackSpeed,
			EvaluatedEvents = practiceEvaluatedEvents,
			CorrectEvents = practiceCorrectEvents
		});
		practiceEvaluatedEvents = 0;
		practiceCorrectEvents = 0;
	}

	private void StopListeningToPracticeMode()
	{
		if (practiceEvaluationSubscription != null)
		{
			practiceEvaluationSubscription.Dispose();
			practiceEvaluationSubscription = null;
		}
		if (practiceTrack != null)
		{
			practiceTrack.OnExerciseAudioTrackLooped -= OnPracticeLoopPassed;
			practiceTrack = null;
		}
	}
}
