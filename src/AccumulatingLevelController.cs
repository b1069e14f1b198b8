/*
 * Caches the player's master level and per-category levels from the current profile, and decides
 * after play whether to show a level-up popup or a certificate request. The cache is refreshed
 * when a syllabus load succeeds or the profile updates. CheckLevelUp snapshots the category
 * levels, refreshes them and compares the gains. A shared flag is set when a popup opens and
 * cleared on each mission task change, so the certificate page is offered at most once per task.
 * Initialize must run before any of this reacts to events.
 */
using System;
using UniRx;
using UnityEngine;
using Zenject;

public static class AccumulatingLevelController
{
	public static int CurrentMasterLevel
	{
		get { return currentMasterLevel; }
		// The event fires only when the value really changes, so refreshing from an unchanged
		// profile raises nothing.
		private set
		{
			if (currentMasterLevel != value)
			{
				currentMasterLevel = value;
				CurrentMasterLevelChanged?.Invoke();
			}
		}
	}

	public static int CurrentLeadLevel { get; private set; }

	public static int CurrentRhythmLevel { get; private set; }

	public static int CurrentKnowledgeLevel { get; private set; }

	public static event Action CurrentMasterLevelChanged;

	/// <summary>
	/// Cleared only in OnTaskChanged; while it is set, CheckLevelUp skips the certificate check and
	/// just runs the callback.
	/// </summary>
	private static bool displayingAnyPopups;

	public static void Initialize()
	{
		// Removing each handler before adding it means repeated Initialize calls leave exactly one
		// subscription per event.
		SyllabusManager.OnSyllabusLoadFinished -= OnSyllabusLoad;
		SyllabusManager.OnSyllabusLoadFinished += OnSyllabusLoad;
		ProfileManager.OnProfileUpdated -= OnProfileUpdated;
		ProfileManager.OnProfileUpdated += OnProfileUpdated;
		MissionManager.OnTaskChanged -= OnTaskChanged;
		MissionManager.OnTaskChanged += OnTaskChanged;
	}

	private static void OnSyllabusLoad(bool success)
	{
		if (success)
		{
			UpdateCurrentLevels();
		}
	}

	private static void OnProfileUpdated(Profile profile)
	{
		UpdateCurrentLevels();
	}

	private static void OnTaskChanged(Task task)
	{
		displayingAnyPopups = false;
	}

	private static void UpdateCurrentLevels()
	{
		var profile = SingletonBehaviour<ProfileManager>.Instance.Current;
		CurrentMasterLevel = (int)profile.MasterLevel;
		CurrentLeadLevel = (int)profile.GetCategoryLevel("Lead");
		CurrentRhythmLevel = (int)profile.GetCategoryLevel("Rhythm");
		CurrentKnowledgeLevel = (int)profile.GetCategoryLevel("Knowledge");
	}

	/// <summary>
	/// Returns the current mission only if it is a fully completed skill test above level 1, the
	/// current task belongs to it and the song was not failed; otherwise it returns null.
	/// </summary>
	private static Mission CanJustReachedCertificationLevel()
	{
		var mission = MissionManager.CurrentMission;
		if (mission == null || !mission.IsSkillTest || mission.Level <= 1 || mission.CompletionRate < 1f)
		{
			return null;
		}

		var currentTask = MissionManager.CurrentTask;

		if (currentTask == null || !mission.HasTask(currentTask))
		{
			return null;
		}

		if (SingletonBehaviour<ScoringHandler>.Instance.PlayerFailedInSong())
		{
			return null;
		}

		return mission;
	}

	private static void ShowLevelUpPopup(int oldLevel, int newLevel, string syllabusPath = null, Action callback = null)
	{
		displayingAnyPopups = true;
		LevelUpPopup.Show(oldLevel, newLevel, syllabusPath, callback);
	}

	public static void CheckLevelUp(Action callback = null)
	{
		var oldLeadLevel = CurrentLeadLevel;
		var oldRhythmLevel = CurrentRhythmLevel;
		var oldKnowledgeLevel = CurrentKnowledgeLevel;
		// Taken before the refresh, because afterwards the old values exist only in these locals.
		var initialLevelZero = oldLeadLevel == 0 && oldRhythmLevel == 0 && oldKnowledgeLevel == 0;

		UpdateCurrentLevels();

		var diffLead = CurrentLeadLevel - oldLeadLevel;
		var diffRhythm = CurrentRhythmLevel - oldRhythmLevel;
		var diffKnowledge = CurrentKnowledgeLevel - oldKnowledgeLevel;

		// Only a strictly largest gain picks a category. For example, Lead +1, Rhythm +1 and
		// Knowledge 0 match none of the three branches, so control falls through to the later
		// cases.
		if (diffKnowledge > diffRhythm && diffKnowledge > diffLead)
		{
			ShowLevelUpPopup(oldKnowledgeLevel, CurrentKnowledgeLevel, "Knowledge", callback);
		}
		else if (diffLead > diffKnowledge && diffLead > diffRhythm)
		{
			ShowLevelUpPopup(oldLeadLevel, CurrentLeadLevel, "Lead", callback);
		}
		else if (diffRhythm > diffKnowledge && diffRhythm > diffLead)
		{
			ShowLevelUpPopup(oldRhythmLevel, CurrentRhythmLevel, "Rhythm", callback);
		}
		else if (initialLevelZero && diffKnowledge >= 1)
		{
			ShowLevelUpPopup(oldKnowledgeLevel, CurrentKnowledgeLevel, string.Empty, callback);
		}
		else if (!displayingAnyPopups)
		{
			var skillTestMission = CanJustReachedCertificationLevel();
			if (skillTestMission != null)
			{
				displayingAnyPopups = true;
				RequestCertificateMenuPage.Show("levelup", ProfileManager.CurrentInstrument, skillTestMission.Category, skillTestMission.Level, callback);
			}
			else
			{
				callback?.Invoke();
			}
		}
		else
		{
			callback?.Invoke();
		}
	}

	/// <summary>
	/// Starts at 0, so the first refresh that yields a nonzero master level raises
	/// CurrentMasterLevelChanged.
	/// </summary>
	private static int currentMasterLevel = 0;
}
