/*
 * Works out where the player is in the current syllabus: which mission category to show, how far
 * along that category's mission tree the player has reached, and which task to offer next. The
 * category comes from the last clicked mission, or else from the category with the most stars.
 * GetFurthestMission walks the tree from the start mission and keeps the highest-level unlocked
 * mission that fits. FindNextTask and GetFollowingTask pick tasks inside a mission, climbing to
 * parents or descending to children when none fits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public static class MissionProgress
{
	public const MissionCategory DefaultCategory = MissionCategory.Lead;
	public const int SufficientStars = 2;

	public static Mission GetCurrentMission()
	{
		return GetFurthestMission(GetCurrentCategory(), stopAtIncomplete: false);
	}

	public static MissionCategory GetCurrentCategory()
	{
		var lastMissionCategory = GetLastClickedCategory();
		// A recorded click wins, unless it is absent or resolves to None; only then are stars
		// compared.
		var currentCategory = lastMissionCategory != null && lastMissionCategory != MissionCategory.None
			? lastMissionCategory.Value : GetBestCategory();

		// Knowledge is for extra practice
		if (currentCategory == MissionCategory.Knowledge && SingletonBehaviour<ProfileManager>.Instance.Current.MasterLevel >= 1.0f ) {
			// Once master level reaches 1.0, a Knowledge choice is redirected: BassKnowledge for
			// bass and Lead for any other instrument.
			return ProfileManager.CurrentInstrument == Instrument.Bass ? MissionCategory.BassKnowledge : MissionCategory.Lead;
		}

		return currentCategory;
	}

	public static Mission GetFurthestMission(MissionCategory category, bool stopAtIncomplete = false)
	{
		Mission startMission = Syllabi.CurrentSyllabus.StartUpMission;
		Mission furthest = null;

		FindFurthestMission(category.ToString(), startMission, ref furthest, stopAtIncomplete );
		// FindFurthestMission seeds furthest with the start mission, so the result is the start
		// mission at minimum.
		return furthest ?? startMission;
	}

	public static MissionCategory? GetLastClickedCategory()
	{
		// Null covers both no recorded click and a clicked id the current syllabus no longer has.
		if (string.IsNullOrEmpty(PrivarenSettings.LastMissionClicked)) {
			return null;
		}

		Mission mission = Syllabi.CurrentSyllabus.GetMission(PrivarenSettings.LastMissionClicked);
		if (mission == null)
			return null;

		return ParseCategory(mission.Category);
	}

	public static MissionCategory GetBestCategory()
	{
		var categoryDictionary = new Dictionary<string, float>();
		var missions = Syllabi.CurrentSyllabus.Missions.Values.Select(m => m.Category).Distinct();

		var profile = SingletonBehaviour<ProfileManager>.Instance.Current;
		foreach (var mission in missions)
		{
			categoryDictionary.Add(mission, profile.GetCategoryStars(mission));
		}

		// OrderByDescending is stable, so on a tie the category met first in the syllabus wins; a
		// best score of zero or less returns None.
		var maxStars = categoryDictionary.OrderByDescending(pair => pair.Value).First();
		return maxStars.Value <= 0f ? MissionCategory.None : ParseCategory(maxStars.Key);
	}

	public static bool HasPlayableMissions(Syllabus syllabus)
	{
		// A playable mission is one that is not a start or knowledge mission, not a skill test,
		// and not locked.
		return syllabus.Missions.Values.Any(mission => !mission.IsStartOrKnowledge && !mission.IsSkillTest && !mission.IsLocked);
	}

	public static IEnumerable<MissionCategory> GetAllCategories()
	{
		var enums = Enum.GetValues(typeof(MissionCategory));

		return enums.Cast<MissionCategory>();
	}

	public static IEnumerable<MissionCategory> GetAllCategoriesExcept(params MissionCategory[] excluded)
	{
		return GetAllCategories().Except(excluded);
	}

	public static float? GetCategoryStars(MissionCategory category)
	{
		return GetCategoryStars(category.ToString());
	}

	public static float? GetCategoryStars(string category)
	{
		// Null means no profile is active, which callers can tell apart from a real score of zero
		// stars.
		return string.IsNullOrEmpty(ProfileManager.CurrentProfileId) ? null :
			(float?)SingletonBehaviour<ProfileManager>.Instance.Current.GetCategoryStars(category);
	}

	public static MissionCategory ParseCategory(string name)
	{
		try
		{
			// Enum.Parse is case-sensitive here, so "lead" fails to parse; any failure, including
			// a null name, falls back to Lead.
			return (MissionCategory)Enum.Parse(typeof(MissionCategory), name);
		}
		catch
		{
			return MissionCategory.Lead;
		}
	}

	private static void FindFurthestMission(string category, Mission mission, ref Mission furthest, bool stopAtIncomplete = false)
	{
		// Only the first call seeds furthest, which gives the level comparison below a base.
		if (furthest == null)
			furthest = mission;

		// A locked or missing mission ends this branch, so nothing below it is visited.
		if (mission == null || mission.IsLocked)
			return;

		// Level-0 start or knowledge missions and skill tests of level 1 or lower count as part of
		// every category.
		var isRightCategory = mission.Category == category ||
			(mission.IsStartOrKnowledge && mission.Level == 0) || (mission.IsSkillTest && mission.Level <= 1);
		// A skill test can only take over when it, or the current furthest mission, is fully
		// complete.
		var isEqualOrHigherLevel = mission.Level >= furthest.Level &&
			(!mission.IsSkillTest || mission.CompletionRate >= 1f || furthest.CompletionRate >= 1f );

		if (isRightCategory && isEqualOrHigherLevel) {
			furthest = mission;

			// With stopAtIncomplete set, the walk stops at the first matching mission that is not
			// fully complete.
			if ( stopAtIncomplete && furthest.CompletionRate < 1f )
			    return;

			// Children are walked depth-first, and furthest carries across branches. For example,
			// with children at levels 3 and 2, once the level-3 subtree has raised furthest to 3
			// or more, the level-2 child fails the level check.
			foreach (var child in furthest.GetChildren(false))
			{
				FindFurthestMission(category, child, ref furthest, stopAtIncomplete);
			}
		}
	}

	public static Task FindNextTask(Mission mission, List<string> playedSongIds = null, Task fallback = null)
	{
		if (mission == null)
		{
			return fallback;
		}

		var lastChildIndex = mission.Tasks.Count - 1;
		Task nextTask = null;
		// The scan runs from the last task to the first, so the latest task with enough stars is
		// the one chosen.
		for (var i = lastChildIndex ; i >= 0 ; --i)
		{
			var childTask = mission.GetTask(i);

			switch (childTask.Type)
			{
				case "tutorial_video":
				case "onboarding":
					// Videos and onboarding steps are never candidates, not even as the fallback.
					continue;
				case "skilltest":
					if (childTask.IsCompleted)
						continue;
					break;
				case "play_song":
					// If the child is the song that was just played, skip it
					// and return to query the parent.
					if (playedSongIds != null && playedSongIds.Contains(((SongTask) childTask).SongId))
					    return fallback;
					break;
			}

			// Because the scan runs backwards, fallback ends as the earliest eligible task. For
			// tasks [video, song 1 star, song 0 stars], no task qualifies and fallback becomes the
			// 1-star song.
			fallback = childTask;

			if (childTask.Stars >= SufficientStars)
			{
				nextTask = childTask;
				break;
			}
		}

		// With no match, the search moves to the nearest ancestor that is not an incomplete skill
		// test; once no parent is left, the call with a null mission returns the fallback.
		return nextTask ?? FindNextTask(FindParentMission(mission, parent => !parent.IsSkillTest || parent.CompletionRate >= 1f), playedSongIds, fallback);
	}

	public static Task GetFollowingTask(string taskId, string category)
	{
		if (taskId == null)
			return null;

		var currentTask = SingletonBehaviour<SyllabusManager>.Instance.Syllabus.Tasks[taskId];
		var parentMission = currentTask.ParentMission;

		var index = parentMission.Tasks.FindIndex(task => task.Id == currentTask.Id);
		// If the id is not in the list, FindIndex gives -1 and the first task is examined.
		if (index < parentMission.Tasks.Count - 1)
		{
			var nextTask = parentMission.Tasks[index + 1];

			// A completed skill test as the next task is passed over in favour of a child mission.
			if (nextTask.Type != "skilltest" || !nextTask.IsCompleted)
				return nextTask;
		}

		var children = parentMission.GetChildren(false);

		// Only the first child mission in the given category is considered, and only its first
		// task, which must be unlocked.
		var maybeTask = children.FirstOrDefault(mission => mission.Category == category);
		if (maybeTask != null && maybeTask.Tasks.Count > 0 && !maybeTask.Tasks[0].IsLocked )
			return maybeTask.Tasks[0];

		return null;
	}

	public static Mission FindParentMission(Mission mission, Func<Mission, bool> predicate)
	{
		var parent = mission.ParentMission;
		// The predicate is tested on ancestors only, never on the starting mission; null means no
		// ancestor matched.
		if (parent == null || predicate(parent))
			return parent;

		return FindParentMission(parent, predicate);
	}

	public static MissionCategory GetTaskCategory(string taskId)
	{
		// A null or empty id gives Lead without a syllabus lookup.
		return string.IsNullOrEmpty(taskId) ? MissionCategory.Lead :
		 	ParseCategory(SingletonBehaviour<SyllabusManager>.Instance.Syllabus.Tasks[taskId].ParentMission.Category);
	}
}
