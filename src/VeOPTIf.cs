/*
 * Holds a tree of DBWBAAA missions parsed from server data for one instrument, indexed by id.
 * LoadProgress reads saved task results from a profile and walks the tree from the root, deciding
 * for each task whether it is unlocked; completed tasks may raise the profile's skill level in a
 * category. GetMissionForSkillLevel searches the tree for the mission that fits a level and
 * category and stores the result in a static per-category dictionary, which each constructor call
 * replaces.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class VeOPTIf
	{
		public delegate void CompletionWasResetHandler();

		private Instrument _instrument;

		private Dictionary<string, DBWBAAA> _missionsById;

		private DBWBAAA _rootMission;

		private bool _unlockAllContent;

		/// <summary>
		/// Filled by LoadProgress: a skill test at level L adds its category under key L-1, so
		/// "Lead" at level 3 lands under key 2. UpdateSkillLevels uses it to skip raising skill
		/// where a skill test covers the next level.
		/// </summary>
		private Dictionary<int, HashSet<string>> _skillTestCategoriesByLevel = new Dictionary<int, HashSet<string>>();

		public Dictionary<string, EGKTaBB> Tasks;

		private event CompletionWasResetHandler _completionWasReset;

		/// <summary>
		/// Static, so it is shared by all instances and reset to empty whenever an instance is
		/// constructed.
		/// </summary>
		public static Dictionary<string, DBWBAAA> LatestUnlockedMission
		{
			get;
			private set;
		}

		public event CompletionWasResetHandler CompletionWasReset
		{
			// Synchronized accessors lock on the instance while handlers are added or removed.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_completionWasReset += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_completionWasReset -= value;
			}
		}

		public VeOPTIf(Instrument instrument, Dictionary<string, object> data)
		{
			_instrument = instrument;
			_missionsById = new Dictionary<string, DBWBAAA>();
			Tasks = new Dictionary<string, EGKTaBB>();
			_rootMission = null;
			LatestUnlockedMission = new Dictionary<string, DBWBAAA>();
			try
			{
				// A parse failure is logged and leaves the root mission null.
				_rootMission = DBWBAAA.ParseMissions(_missionsById, this, ConversionHelper.Get<Dictionary<string, object>>(data, "missions", false));
			}
			catch (System.Exception ex)
			{
				UnityEngine.Debug.LogError(ex.ToString());
			}
		}

		public static VeOPTIf Create(Instrument instrument, Dictionary<string, object> data)
		{
			return new VeOPTIf(instrument, data);
		}

		public Instrument GetInstrument()
		{
			return _instrument;
		}

		public Dictionary<string, DBWBAAA> GetMissions()
		{
			return _missionsById;
		}

		public DBWBAAA GetRootMission()
		{
			return _rootMission;
		}

		public DBWBAAA GetMission(string missionId)
		{
			DBWBAAA value = null;
			// An unknown id yields null instead of throwing.
			_missionsById.TryGetValue(missionId, out value);
			return value;
		}

		public void LoadProgress(Profile profile)
		{
			if (profile != null)
			{
				// Saving readiness is turned off for the whole load and restored only after all
				// tasks are set and listeners notified.
				profile.ReadyForSaving = false;
			}
			foreach (KeyValuePair<string, DBWBAAA> item in _missionsById)
			{
				if (item.Value.Level == 0)
				{
					continue;
				}
				// Every nonzero level creates a key even without a skill test, so the key check in
				// UpdateSkillLevels holds for each level one below some mission's level.
				if (!_skillTestCategoriesByLevel.ContainsKey(item.Value.Level - 1))
				{
					_skillTestCategoriesByLevel.Add(item.Value.Level - 1, new HashSet<string>());
				}
				if (item.Value.IsSkillTest && item.Value.Level > 0)
				{
					_skillTestCategoriesByLevel[item.Value.Level - 1].Add(item.Value.Category);
				}
			}
			DictionaryData savedTasks = null;
			if (profile != null)
			{
				profile.RefreshSyllabusData();
				_unlockAllContent = profile.CurrentSyllabusData.GetBool("unlockAllContent", false);
				savedTasks = profile.CurrentSyllabusData.GetChild("tasks");
			}
			// Without a profile or saved tasks an empty set is used, so tasks unlock only through
			// start state, onboarding or the unlock-all flag.
			if (savedTasks == null)
			{
				savedTasks = new DictionaryData(false);
			}
			// The root starts as if its parent were unlocked, so its first ordinary task is open.
			ApplySavedCompletion(_rootMission, savedTasks, isAnyParentUnlocked: true);
			if (_completionWasReset != null)
			{
				_completionWasReset();
			}
			if (profile != null)
			{
				profile.ReadyForSaving = true;
			}
		}

		private void ApplySavedCompletion(DBWBAAA mission, DictionaryData savedTasks, bool isAnyParentUnlocked)
		{
			if (mission.StartState == "Unlocked")
			{
				isAnyParentUnlocked = true;
			}
			EGKTaBB lastCompletedTask = null;
			foreach (EGKTaBB task in mission.Tasks)
			{
				if (task is OnboardingTask)
				{
					// Onboarding tasks are always unlocked, complete or not according to the
					// profile, and open the task after them.
					task.SetTaskValues(SingletonBehaviour<ProfileManager>.Instance.GetOnboardingCompletedForCurrentInstrument() ? 1f : 0f, 0, true);
					isAnyParentUnlocked = true;
				}
				else if (savedTasks.ContainsKey(task.Id))
				{
					DictionaryData taskEntry = savedTasks.GetChild(task.Id);
					float completion = taskEntry.GetFloat("completion", 0f);
					int stars = taskEntry.GetInt("stars", 0);
					(task as fNVXEbf)?.AdjustLoadedProgress(ref completion, ref stars);
					task.SetTaskValues(completion, stars, true);
					lastCompletedTask = task;
					isAnyParentUnlocked = true;
				}
				else if (isAnyParentUnlocked || _unlockAllContent)
				{
					// An unsaved task is opened by the task before it but then closes the chain.
					// Example: A saved, B and C unsaved gives A from save, B unlocked at zero, C
					// locked unless all content is unlocked.
					task.SetTaskValues(0f, 0, true);
					isAnyParentUnlocked = false;
				}
				else
				{
					task.SetTaskValues(0f, 0, false);
				}
			}
			mission.RefreshBadge();
			mission.UpdateCompletionRate();
			if (lastCompletedTask != null)
			{
				// Only the last saved task of each mission is checked for skill gains.
				UpdateSkillLevels(lastCompletedTask);
			}
			foreach (DBWBAAA child in mission.GetChildren())
			{
				// Children get the flag as left by the last task; a mission without tasks passes
				// its incoming flag on.
				ApplySavedCompletion(child, savedTasks, isAnyParentUnlocked);
			}
		}

		public void UpdateSkillLevels(EGKTaBB task)
		{
			Profile current = SingletonBehaviour<ProfileManager>.Instance.Current;
			DBWBAAA parentMission = task.ParentMission;
			if (current != null && !parentMission.IsLocked)
			{
				// Completing a skill test sets skill to its own level; a level 1 test also sets
				// Lead and Rhythm to 1.
				if (parentMission.IsSkillTest)
				{
					if (parentMission.IsCompletedBy(task))
					{
						if (parentMission.Level == 1)
						{
							UnlockStartingCategories(current);
						}
						current.SetSkillLevel(parentMission.Level, parentMission.Category);
					}
				}
				else
				{
					List<DBWBAAA> children = parentMission.GetChildren();
					// True when this mission has no children or its first child is on another
					// level.
					bool flag = children.Count == 0 || children[0].Level != parentMission.Level;
					// Example: a completed level 2 "Rhythm" mission with tasks, ending its level,
					// with no level 3 Rhythm skill test, sets Rhythm skill to 3.
					if (parentMission.Category != "Start" && parentMission.Tasks.Count > 0 && _skillTestCategoriesByLevel.ContainsKey(parentMission.Level) && !_skillTestCategoriesByLevel[parentMission.Level].Contains(parentMission.Category) && flag && parentMission.IsCompletedBy(task))
					{
						if (parentMission.Level == 0)
						{
							UnlockStartingCategories(current);
						}
						current.SetSkillLevel(parentMission.Level + 1, parentMission.Category);
					}
				}
			}
		}

		private void UnlockStartingCategories(Profile profile)
		{
			if (profile != null)
			{
				profile.SetSkillLevel(1f, "Lead");
				profile.SetSkillLevel(1f, "Rhythm");
			}
		}

		public DBWBAAA GetMissionForSkillLevel(int level, string category)
		{
			if (!LatestUnlockedMission.ContainsKey(category))
			{
				LatestUnlockedMission.Add(category, null);
			}
			LatestUnlockedMission[category] = FindLatestUnlockedMission(level, category, _rootMission);
			return LatestUnlockedMission[category];
		}

		/// <summary>
		/// Below the target level it recurses into qualifying children, and a later accepted result
		/// replaces an earlier one; at the target level on a skill test it picks a child; otherwise
		/// the mission itself is returned.
		/// </summary>
		private static DBWBAAA FindLatestUnlockedMission(int level, string category, DBWBAAA mission)
		{
			if (mission == null)
			{
				return null;
			}
			mission.EnsureChildrenLoaded();
			if (mission.Level < level)
			{
				foreach (DBWBAAA child in mission.GetChildren())
				{
					// A child is followed if it matches the category, or is start or knowledge
					// content at level 0 or a skill test at level 1 or below.
					if (child.Category != category && (!child.IsStartOrKnowledge || (child.Level != 0 && (!child.IsSkillTest || child.Level > 1))))
					{
						continue;
					}
					DBWBAAA found = FindLatestUnlockedMission(level, category, child);
					// A result is kept if it matches the category, or if the current mission is
					// off-category and the result is start or knowledge content.
					if (found.Category == category || (mission.Category != category && found.IsStartOrKnowledge))
					{
						mission = found;
					}
				}
			}
			else if (mission.Level == level && mission.IsSkillTest)
			{
				List<DBWBAAA> children = mission.GetChildren();
				DBWBAAA selected = null;
				foreach (DBWBAAA item in children)
				{
					item.EnsureChildrenLoaded();
					if (item.Category == category)
					{
						selected = item;
					}
				}
				// With no child in the category, the first child is used.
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
	}
