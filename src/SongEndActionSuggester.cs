/*
 * Picks the actions offered when a song or part finishes. The constructor condenses the play
 * results into a star range, accuracy, part position and recording flags. The primary choice runs
 * through status problems, star thresholds, next part, a running lesson, the current mission and
 * mastery. The secondary and tertiary choices react to that primary, and skill-test suggestions
 * are capped by a static counter shared by every instance.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Linq;

public class SongEndActionSuggester : SongActionSuggester
{
	private const float PerfectAccuracyThreshold = 0.975f;

	private const int MaxSkillTestSuggestions = 1;

	/// <summary>
	/// Static and never reset in this class, so after one skill-test suggestion no later instance
	/// suggests another in the same process.
	/// </summary>
	private static int skillTestSuggestionCount;

	private ExerciseDataNew songSession;

	private bool wasScored;

	private int minStars;

	private int maxStars;

	private int partCount;

	private float accuracy;

	private bool taskCompleted;

	private bool isPartPlay;

	private bool hasNextPart;

	private bool hasRecording;

	private bool canRecord;

	private GuidedLessonState personalizedLesson;

	public SongEndActionSuggester(ExerciseDataNew songSession, bool wasScored, List<SongPlayInformation> partResults, float accuracy, bool hasRecording, bool canRecord, GuidedLessonState personalizedLesson, int? partIndex = null, bool taskCompleted = false)
	{
		this.songSession = songSession;
		this.wasScored = wasScored;
		this.accuracy = accuracy;
		this.taskCompleted = taskCompleted;
		isPartPlay = partIndex.HasValue;
		this.hasRecording = hasRecording;
		this.canRecord = canRecord;
		this.personalizedLesson = personalizedLesson;
		// Stars are clamped to 0..4; with no results, minStars, maxStars and partCount stay 0.
		if (partResults.Count > 0)
		{
			minStars = Mathf.Clamp(partResults.Min((SongPlayInformation result) => result.StarCount), 0, 4);
			maxStars = Mathf.Clamp(partResults.Max((SongPlayInformation result) => result.StarCount), 0, 4);
			partCount = partResults[0].PartCount;
		}
		// A part play has a next part unless its index is the last, e.g. index 2 of 3 parts gives
		// false.
		hasNextPart = (partIndex.HasValue && partIndex != partCount - 1);
	}

	protected override SongActionSuggestion GetPrimarySuggestion()
	{
		if (!wasScored)
		{
			return SongActionSuggestion.Continue;
		}
		SongActionSuggestion statusSuggestion = GetStatusSuggestion();
		if (statusSuggestion.Type != SongActionType.None)
		{
			return statusSuggestion;
		}
		// Mastery is a candidate only for a full-song play where every part got 4 stars, and case
		// 4 further requires mastery mode for this session. It is used only if no next part,
		// lesson or mission step returns first.
		bool flag = !isPartPlay && minStars == 4;
		switch (minStars)
		{
			case 0:
			case 1:
				return SongActionSuggestion.Practice;
			case 2:
			case 3:
				// Two or three stars with accuracy of at least 0.975 suggests Perfect; below that
				// the flow falls through to the later checks.
				if (accuracy >= PerfectAccuracyThreshold)
				{
					return SongActionSuggestion.Perfect;
				}
				break;
			case 4:
				flag &= MasteryMode.IsAvailable(songSession);
				break;
		}
		if (hasNextPart)
		{
			return SongActionSuggestion.PlayNextPart;
		}
		if (personalizedLesson.IsStageRunning)
		{
			return SongActionSuggestion.ContinuePersonalizedLesson;
		}
		DBWBAAA currentMission = CurrentState.CurrentMission;
		Privaren.Models.Task currentTask = CurrentState.CurrentTask;
		bool flag2 = currentMission != null && currentTask != null;
		if (flag2)
		{
			bool flag3 = currentMission.IndexOfTask(currentTask) == currentMission.Tasks.Count - 1;
			if (flag3 && taskCompleted)
			{
				return SongActionSuggestion.FinishMission;
			}
			if (ShouldSuggestSkillTest())
			{
				// Counted when suggested, not when taken; the mission is looked up again to fill
				// the extras.
				skillTestSuggestionCount++;
				return SongActionSuggestion.Customize(SongActionSuggestion.TakeSkillTest, null, new SongActionSuggestion.SuggestionExtras(GetSkillTestMission(songSession.Song)));
			}
		}
		if (flag)
		{
			return SongActionSuggestion.Master;
		}
		return SongActionSuggestion.Continue;
	}

	protected override SongActionSuggestion GetSecondarySuggestion(SongActionSuggestion primary)
	{
		switch (primary.Type)
		{
			case SongActionType.Practice:
			case SongActionType.Troubleshoot:
				return SongActionSuggestion.PlayAgain;
			case SongActionType.Play:
			case SongActionType.TakeSkillTest:
				// A Perfect primary gets the next part, or Continue when there is none, as its
				// second choice.
				if (primary == SongActionSuggestion.Perfect)
				{
					return hasNextPart ? SongActionSuggestion.PlayNextPart : SongActionSuggestion.Continue;
				}
				break;
		}
		// Any primary not equal to PlayAgain gets PlayAgain second; a PlayAgain primary, including
		// the customized too-loud one, gets None so it is not offered twice.
		if (primary != SongActionSuggestion.PlayAgain)
		{
			return SongActionSuggestion.PlayAgain;
		}
		return SongActionSuggestion.None;
	}

	protected override SongActionSuggestion GetTertiarySuggestion(SongActionSuggestion primary, SongActionSuggestion secondary)
	{
		// A customized TakeSkillTest still equals the shared one, so a skill-test primary always
		// skips recording and gets Continue instead.
		if (canRecord && wasScored && primary != SongActionSuggestion.TakeSkillTest)
		{
			return hasRecording ? SongActionSuggestion.RecordAgain : SongActionSuggestion.Record;
		}
		if (primary == SongActionSuggestion.TakeSkillTest)
		{
			return SongActionSuggestion.Continue;
		}
		return SongActionSuggestion.None;
	}

	private static DBWBAAA GetSkillTestMission(Song song)
	{
		DBWBAAA currentMission = CurrentState.CurrentMission;
		if (currentMission == null)
		{
			return null;
		}
		DBWBAAA skillTestMission = currentMission.FindNextSkillTest(currentMission.Category, song.Instrument);
		if (skillTestMission == null)
		{
			return null;
		}
		// A skill test with any completion already recorded is not suggested.
		if (skillTestMission.CompletionRate > 0f)
		{
			return null;
		}
		return skillTestMission;
	}

	private bool IsSongBelowUserLevel()
	{
		// Floors the profile level, e.g. 3.7 becomes 3, so a level 2 song counts as below it and a
		// level 3 song does not.
		int num = Mathf.FloorToInt(SingletonBehaviour<ProfileManager>.Instance.Current.MasterLevel);
		int level = songSession.Song.Level;
		return num > level;
	}

	private bool ShouldSuggestSkillTest()
	{
		if (skillTestSuggestionCount >= MaxSkillTestSuggestions)
		{
			return false;
		}
		if (isPartPlay)
		{
			return false;
		}
		if (songSession.Song.Level == 0)
		{
			return false;
		}
		if (IsSongBelowUserLevel())
		{
			return false;
		}
		if (GetSkillTestMission(songSession.Song) == null)
		{
			return false;
		}
		// Songs below level 3 need every part at 3 or more stars and at least one at 4; harder
		// songs need all parts at 4.
		if (songSession.Song.Level < 3)
		{
			return minStars >= 3 && maxStars == 4;
		}
		return minStars == 4;
	}
}
