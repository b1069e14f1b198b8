/*
 * Chooses the two action buttons for the end-of-song screen. It uses the play's star records, the
 * note success rate, the part played, and the current lesson and mission state. The primary choice
 * follows a fixed order: hidden feedback, gameplay notification errors, low stars, near-perfect
 * success, a next part, a running daily lesson, an unfinished mission, mastery, and then Continue.
 * The secondary choice is derived from the primary one alone.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Linq;

public class SongOutcomeActionSuggestion : SongActionSuggestionBase
{
	private const float PerfectionThreshold = 0.975f;

	private bool showFeedbackToUser;
	private List<SongPlayInformation> stars;
	private int lowestStarCount;
	private int partCount;
	private float success;
	private bool taskStartedIncomplete;
	private bool hasPart;
	private int? part;

	public SongOutcomeActionSuggestion(bool showFeedbackToUser, List<SongPlayInformation> stars, float success, int? part = null, bool taskStartedIncomplete = false)
	{
		this.showFeedbackToUser = showFeedbackToUser;
		this.stars = stars;
		this.success = success;
		this.taskStartedIncomplete = taskStartedIncomplete;
		hasPart = part != null;
		this.part = part;
		// With an empty list both counts stay 0, and a lowest star count of 0 leads to Practice.
		if (stars.Count > 0)
		{
			// The weakest part decides: stars 4, 2, 3 give 2. The clamp keeps the value in the
			// switch's range of 0 to 4.
			lowestStarCount = Mathf.Clamp(stars.Min(x => x.StarCount),0,4);
			partCount = stars[0].PartCount;
		}
	}

	protected override SongActionSuggestion GetPrimarySuggestion()
	{
		if (!showFeedbackToUser)
			return SongActionSuggestion.Continue;

		SongActionSuggestion notificationError = GetNotificationError();
		if (notificationError.Type != SongActionType.None)
			return notificationError;

		bool canMaster = !hasPart;

		switch (lowestStarCount)
		{
			case 0:
			case 1:
				return SongActionSuggestion.Practice;
			case 2:
			case 3:
				// With 2 or 3 stars, a success of at least 0.975 suggests Perfect; below that, the
				// later checks run.
				if (success >= PerfectionThreshold)
					return SongActionSuggestion.Perfect;
				break;
			case 4:
				// At four stars, mastery also needs a loaded song for which MasteryMode is
				// available.
				canMaster &= EvaluationInput.Latest.LoadedSongData != null && MasteryMode.IsAvailable(EvaluationInput.Latest.LoadedSongData.SongAndScore);
				break;
		}

		if (hasPart)
		{
			// Example with 3 parts: parts 0 and 1 suggest Next part, and part 2 goes on to the
			// later checks.
			bool isLastPart = part.Value == partCount - 1;
			if (!isLastPart)
				return SongActionSuggestion.PlayNextPart;
		}

		if (DailyLesson.IsStageRunning)
			return SongActionSuggestion.ContinuePersonalizedLesson;

		Mission mission = MissionManager.CurrentMission;
		Task task = MissionManager.CurrentTask;

		bool isMissionMode = mission != null && task != null;

		if (isMissionMode)
		{
			bool hasNextTask = mission.IndexOfTask(task) < mission.Tasks.Count - 1;

			// FinishMission is suggested only when the task was incomplete before this play and is
			// not the mission's last task.
			if (hasNextTask && taskStartedIncomplete)
				return SongActionSuggestion.FinishMission;
		}

		if (canMaster)
			return SongActionSuggestion.Master;
	
		return SongActionSuggestion.Continue;
	}

	protected override SongActionSuggestion GetSecondarySuggestion(SongActionSuggestion primarySuggestion)
	{
		switch (primarySuggestion.Type)
		{
			case SongActionType.Practice:
			case SongActionType.Troubleshoot:
				return SongActionSuggestion.PlayAgain;
			case SongActionType.Play:
				// == compares Type and Label, which separates Perfect from PlayAgain, since both
				// have Type Play.
				if (primarySuggestion == SongActionSuggestion.Perfect)
					return SongActionSuggestion.Continue;
				break;
			case SongActionType.Continue:
				if (primarySuggestion == SongActionSuggestion.PlayNextPart)
					return SongActionSuggestion.PlayAgain;
				break;
		}
	
		// Master has Type Continue and its own label, so it is matched here after the switch.
		if (primarySuggestion == SongActionSuggestion.Master)
			return SongActionSuggestion.PlayAgain;
		
		return SongActionSuggestion.None;
	}

	protected SongActionSuggestion GetNotificationError()
	{
		switch (GameplayStatusNotifierUI.LastNotification)
		{
			case GameplayStatusNotifierUI.GamplayStatus.BacktrackTooLoud:
				return SongActionSuggestion.PlayAgain;
			case GameplayStatusNotifierUI.GamplayStatus.NoMic:
			case GameplayStatusNotifierUI.GamplayStatus.CannotHear:
				return SongActionSuggestion.Troubleshoot;
			default:
				return SongActionSuggestion.None;
		}
	}
}
