/*
 * Holds a tree of missions parsed from syllabus data and replays a profile's saved task progress
 * onto it. The constructor passes the "missions" map and the Missions dictionary to
 * DBWBAAA.ParseMissions and keeps the returned root as StartUpMission; if parsing throws, the
 * exception is logged and the root stays null. LoadProgress must run after construction. It first
 * builds the per-level skill-test category index, then walks the tree from the root through
 * ApplyProgress, which sets each task's completion, stars and unlocked flag and calls
 * UpdateSkillLevels to raise the profile's skill levels. GetMissionForSkillLevel searches the same
 * tree by level and category.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Privaren.Models;

public class FXQSCCf
{
	/// <summary>
	/// Raised once at the end of LoadProgress, after progress has been applied to the whole tree.
	/// </summary>
	public event FXQSCCf.CompletionWasResetHandler CompletionWasReset;

	/// <summary>
	/// Returns null for an unknown id; a null id throws, as Dictionary.TryGetValue does.
	/// </summary>
	public DBWBAAA GetMission(string missionId)
	{
		DBWBAAA result;
		if (this.Missions.TryGetValue(missionId, out result))
		{
			return result;
		}
		return null;
	}

	public void LoadProgress(Profile profile)
	{
		if (profile != null)
		{
			// Held false while progress is being applied and set back to true only at the end of
			// the load.
			profile.ReadyForSaving = false;
		}
		foreach (KeyValuePair<string, DBWBAAA> keyValuePair in this.Missions)
		{
			// Level-0 missions get no key and add no category.
			if (keyValuePair.Value.Level == 0)
			{
				continue;
			}
			// Keys are Level - 1, so a skill test at level 2 is recorded under key 1. A key is
			// added for every level from 1 up, even with no skill test, because UpdateSkillLevels only
			// advances missions whose level has a key.
			if (!this.skillTestCategoriesByLevel.ContainsKey(keyValuePair.Value.Level - 1))
			{
				this.skillTestCategoriesByLevel.Add(keyValuePair.Value.Level - 1, new HashSet<string>());
			}
			if (keyValuePair.Value.IsSkillTest && keyValuePair.Value.Level > 0)
			{
				this.skillTestCategoriesByLevel[keyValuePair.Value.Level - 1].Add(keyValuePair.Value.Category);
			}
		}
		DictionaryData taskData = null;
		if (profile != null)
		{
			profile.RefreshSyllabusData();
			this.unlockAllContent = profile.CurrentSyllabusData.GetBool("unlockAllContent", false);
			taskData = profile.CurrentSyllabusData.GetChild("tasks");
		}
		// Without a profile or saved task data, an empty map is used, so every task is treated as
		// having no saved entry.
		if (taskData == null)
		{
			taskData = new DictionaryData(null);
		}
		// The walk starts with unlocked set to true, so the first unsaved task under the root is
		// playable.
		this.ApplyProgress(this.StartUpMission, taskData, true);
		if (this.CompletionWasReset != null)
		{
			this.CompletionWasReset();
		}
		if (profile != null)
		{
			profile.ReadyForSaving = true;
		}
	}

	/// <summary>
	/// Example with unlocked false on entry: A (saved), B, C (no entries). A gets its saved values
	/// and sets unlocked; B is unlocked with zero progress and clears the flag; C stays locked. The
	/// flag is passed by value, so each child starts from this mission's final flag, not from a
	/// sibling's.
	/// </summary>
	private void ApplyProgress(DBWBAAA mission, DictionaryData taskData, bool unlocked)
	{
		if (mission.StartState == "Unlocked")
		{
			unlocked = true;
		}
		Task lastCompletedTask = null;
		foreach (Task task in mission.Tasks)
		{
			// These tasks are always unlocked. Their completion is 1 or 0 depending on
			// GetOnboardingCompletedForCurrentInstrument.
			if (task is OnboardingTask)
			{
				task.SetTaskValues((!SingletonBehaviour<ProfileManager>.Instance.GetOnboardingCompletedForCurrentInstrument()) ? 0f : 1f, 0, true);
				unlocked = true;
			}
			else if (taskData.ContainsKey(task.Id))
			{
				DictionaryData taskEntry = taskData.GetChild(task.Id);
				float completion = taskEntry.GetFloat("completion", 0f);
				int stars = taskEntry.GetInt("stars", 0);
				SongTask adjustableTask = task as SongTask;
				if (adjustableTask != null)
				{
					adjustableTask.AdjustLoadedProgress(ref completion, ref stars);
				}
				task.SetTaskValues(completion, stars, true);
				lastCompletedTask = task;
				unlocked = true;
			}
			else if (unlocked || this.unlockAllContent)
			{
				task.SetTaskValues(0f, 0, true);
				unlocked = false;
			}
			else
			{
				task.SetTaskValues(0f, 0, false);
			}
		}
		mission.RefreshBadge();
		mission.UpdateCompletionRate(false);
		// Skill levels are checked only for the last task in this mission that had saved data.
		if (lastCompletedTask != null)
		{
			this.UpdateSkillLevels(lastCompletedTask);
		}
		foreach (DBWBAAA child in mission.GetChildren(false))
		{
			this.ApplyProgress(child, taskData, unlocked);
		}
	}

	/// <summary>
	/// A completed skill test sets the category to the mission's own level. An ordinary mission at
	/// level L sets L+1 only if key L exists and lists no skill test for its category at L+1. It
	/// must also be the last of its level in its chain, which means it has no children or its first
	/// child is at another level. Example: a completed "Lead" level-2 mission with no level-3 Lead
	/// test sets Lead to 3.
	/// </summary>
	public void UpdateSkillLevels(Task task)
	{
		Profile current = SingletonBehaviour<ProfileManager>.Instance.Current;
		DBWBAAA parentMission = task.ParentMission;
		// Nothing changes when there is no current profile or when the mission is locked.
		if (current == null || parentMission.IsLocked)
		{
			return;
		}
		if (parentMission.IsSkillTest)
		{
			if (parentMission.IsCompletedBy(task))
			{
				// Completing the level-1 test also sets the three basic categories to 1 before the
				// specific one is set.
				if (parentMission.Level == 1)
				{
					this.UnlockBasicSkills(current);
				}
				current.SetSkillLevel(parentMission.Level, parentMission.Category);
			}
		}
		else
		{
			List<DBWBAAA> children = parentMission.GetChildren(false);
			bool flag = children.Count == 0 || children[0].Level != parentMission.Level;
			if (parentMission.Category != "Start" && parentMission.Tasks.Count > 0 && this.skillTestCategoriesByLevel.ContainsKey(parentMission.Level) && !this.skillTestCategoriesByLevel[parentMission.Level].Contains(parentMission.Category) && flag && parentMission.IsCompletedBy(task))
			{
				if (parentMission.Level == 0)
				{
					this.UnlockBasicSkills(current);
				}
				current.SetSkillLevel(parentMission.Level + 1, parentMission.Category);
			}
		}
	}

	private void UnlockBasicSkills(Profile profile)
	{
		if (profile != null)
		{
			profile.SetSkillLevel(1f, "Lead");
			profile.SetSkillLevel(1f, "Rhythm");
			profile.SetSkillLevel(1f, "Knowledge");
		}
	}

	public DBWBAAA GetMissionForSkillLevel(int level, string category)
	{
		return FXQSCCf.FindMission(level, category, this.StartUpMission);
	}

	/// <summary>
	/// Below the target level, the search recurses into children that match the category, level-0
	/// start/knowledge missions, or skill tests at level 1 or below. A later qualifying child
	/// replaces an earlier one, and the mission itself is returned if no child qualifies.
	/// </summary>
	private static DBWBAAA FindMission(int level, string category, DBWBAAA mission)
	{
		if (mission == null)
		{
			return null;
		}
		mission.EnsureChildrenLoaded();
		if (mission.Level < level)
		{
			using (List<DBWBAAA>.Enumerator enumerator = mission.GetChildren(false).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					DBWBAAA child = enumerator.Current;
					if (child.Category == category || (child.IsStartOrKnowledge && child.Level == 0) || (child.IsSkillTest && child.Level <= 1))
					{
						DBWBAAA found = FXQSCCf.FindMission(level, category, child);
						// A child's result replaces the current mission if its category matches,
						// or if it is a start/knowledge mission and the current mission is of
						// another category.
						if (found.Category == category || (mission.Category != category && found.IsStartOrKnowledge))
						{
							mission = found;
						}
					}
				}
				return mission;
			}
		}
		// At the target level a skill test resolves to its last child of the category, or else to
		// its first child; with no children it stays itself.
		if (mission.Level == level && mission.IsSkillTest)
		{
			List<DBWBAAA> children = mission.GetChildren(false);
			DBWBAAA selected = null;
			foreach (DBWBAAA child in children)
			{
				child.EnsureChildrenLoaded();
				if (child.Category == category)
				{
					selected = child;
				}
			}
			if (selected == null && children.Count > 0)
			{
				selected = children[0];
			}
			if (selected != null)
			{
				mission = selected;
			}
		}
		return mission;
	}

	public FXQSCCf(Instrument instrument, Dictionary<string, object> data)
	{
		this.Instrument = instrument;
		this.StartUpMission = null;
		try
		{
			this.StartUpMission = DBWBAAA.ParseMissions(this.Missions, this, ConversionHelper.Get<Dictionary<string, object>>(data, "missions", false, null));
		}
		catch (Exception ex)
		{
			Debug.LogError(ex.ToString());
		}
	}

	public delegate void CompletionWasResetHandler();

	private bool unlockAllContent;

	/// <summary>
	/// Filled by LoadProgress and never cleared in this class, so each load adds to the same sets.
	/// </summary>
	private Dictionary<int, HashSet<string>> skillTestCategoriesByLevel = new Dictionary<int, HashSet<string>>();

	public readonly Dictionary<string, Task> Tasks = new Dictionary<string, Task>();

	public readonly Dictionary<string, DBWBAAA> Missions = new Dictionary<string, DBWBAAA>();

	public readonly DBWBAAA StartUpMission;

	public readonly Instrument Instrument;
}
