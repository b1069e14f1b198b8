/*
 * Holds one instrument's mission tree, parsed from server data, and lays a profile's saved task
 * progress over it. The constructor fills Missions through Mission.ParseMissions and keeps the
 * returned start-up mission; a parse error is logged and leaves StartUpMission null. LoadProgress
 * indexes skill-test categories by level, then walks the tree from StartUpMission setting each
 * task's completion, stars and lock state, and finally raises CompletionWasReset.
 * UpdateSkillLevels uses that index to decide when finishing a mission raises a profile skill
 * level, and FindMission walks the same tree to map a level and category back to a mission.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Syllabus
{
    public delegate void CompletionWasResetHandler();

    public event CompletionWasResetHandler CompletionWasReset;

    public readonly Mission StartUpMission;
    public readonly Instrument Instrument;
    public readonly Dictionary<string, Task> Tasks = new Dictionary<string, Task>();
    public readonly Dictionary<string, Mission> Missions = new Dictionary<string, Mission>();

    private bool unlockAllContent;
    /// <summary>
    /// Keyed by one less than a mission's level: a level-2 skill test in category Lead puts Lead
    /// under key 1. Every mission above level 0 adds its key, skill test or not, so
    /// ContainsKey(level) in UpdateSkillLevels tells whether any mission exists one level up.
    /// </summary>
    private Dictionary<int, HashSet<string>> skillTestCategoriesByLevel = new Dictionary<int, HashSet<string>>();

    public Syllabus(Instrument instrument, Dictionary<string, object> data)
    {
        Instrument = instrument;
        StartUpMission = null;

        try
        {
            StartUpMission = Mission.ParseMissions(Missions, this, ConversionHelper.Get<Dictionary<string, object>>(data, "missions"));
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }
    }

    public Mission GetMission(string missionId)
    {
        Mission mission = null;
        Missions.TryGetValue(missionId, out mission);
        return mission;
    }

    public void LoadProgress(Profile profile)
    {
        if (profile != null)
            profile.ReadyForSaving = false;

        foreach (KeyValuePair<string, Mission> pair in Missions)
        {
            Mission mission = pair.Value;
            if (mission.Level == 0)
                continue;

            if (!skillTestCategoriesByLevel.ContainsKey(mission.Level - 1))
                skillTestCategoriesByLevel.Add(mission.Level - 1, new HashSet<string>());

            if (mission.IsSkillTest && mission.Level > 0)
                skillTestCategoriesByLevel[mission.Level - 1].Add(mission.Category);
        }

        DictionaryData tasksData = null;
        if (profile != null)
        {
            profile.RefreshSyllabusData();
            unlockAllContent = profile.CurrentSyllabusData.GetBool("unlockAllContent", false);
            tasksData = profile.CurrentSyllabusData.GetChild("tasks");
        }

        // Without a profile or saved tasks an empty set is used, so every task falls through to
        // the unlocked or locked branches in LoadMissionProgress.
        if (tasksData == null)
            tasksData = new DictionaryData(false);

        // The root starts with unlocked true, so its first task without saved progress is opened.
        if (StartUpMission != null)
            LoadMissionProgress(StartUpMission, tasksData, true);

        if (CompletionWasReset != null)
            CompletionWasReset();

        if (profile != null)
            profile.ReadyForSaving = true;
    }

    /// <summary>
    /// The unlocked flag is carried along the task list and into the children. An onboarding task
    /// or a task with saved progress sets it; the next task without progress is opened and clears
    /// it, unless unlockAllContent keeps every such task open. Example entering with false: A
    /// (saved) gets its values, B (no data) opens at zero, C stays locked.
    /// </summary>
    private void LoadMissionProgress(Mission mission, DictionaryData tasksData, bool unlocked)
    {
        if (mission.StartState == "Unlocked")
            unlocked = true;

        Task lastTaskWithProgress = null;
        foreach (Task task in mission.Tasks)
        {
            if (task is OnboardingTask)
            {
                task.SetTaskValues(ProfileManager.Instance.GetOnboardingCompletedForCurrentInstrument() ? 1f : 0f, 0, true);
                unlocked = true;
            }
            else if (tasksData.ContainsKey(task.Id))
            {
                DictionaryData taskData = tasksData.GetChild(task.Id);
                float completion = taskData.GetFloat("completion", 0f);
                int stars = taskData.GetInt("stars", 0);

                SongTask songTask = task as SongTask;
                // Song tasks may correct the stored completion and stars before they are applied.
                if (songTask != null)
                    songTask.AdjustLoadedProgress(ref completion, ref stars);

                task.SetTaskValues(completion, stars, true);
                lastTaskWithProgress = task;
                unlocked = true;
            }
            else if (unlocked || unlockAllContent)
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

        // Only the last task in this mission with saved progress is passed to UpdateSkillLevels.
        if (lastTaskWithProgress != null)
            UpdateSkillLevels(lastTaskWithProgress);

        // Each child receives the flag as this mission's last task left it.
        foreach (Mission child in mission.GetChildren(false))
            LoadMissionProgress(child, tasksData, unlocked);
    }

    public void UpdateSkillLevels(Task task)
    {
        Profile profile = ProfileManager.Instance.Current;
        Mission mission = task.ParentMission;
        if (profile == null || mission.IsLocked)
            return;

        if (mission.IsSkillTest)
        {
            // A completed skill test sets the profile to the test's own level in its category; the
            // level-1 test first grants level 1 in the three starting categories.
            if (mission.IsCompletedBy(task))
            {
                if (mission.Level == 1)
                    UnlockStartingSkillLevels(profile);

                profile.SetSkillLevel(mission.Level, mission.Category);
            }
            return;
        }

        List<Mission> children = mission.GetChildren(false);
        // Only the first child is checked: the mission is last of its level when it has no
        // children or that child sits on another level.
        bool lastOfLevel = children.Count == 0 || children[0].Level != mission.Level;

        // Example: a Rhythm mission at level 1 that is last of its level is skipped when a level-2
        // Rhythm skill test exists, because key 1 holds Rhythm and that test grants the level
        // instead.
        if (mission.Category != "Start" && mission.Tasks.Count > 0 && skillTestCategoriesByLevel.ContainsKey(mission.Level)
            && !skillTestCategoriesByLevel[mission.Level].Contains(mission.Category) && lastOfLevel && mission.IsCompletedBy(task))
        {
            if (mission.Level == 0)
                UnlockStartingSkillLevels(profile);

            profile.SetSkillLevel(mission.Level + 1, mission.Category);
        }
    }

    /// <summary>
    /// A mission reports the level its category has reached; the current profile's skill level in
    /// that category is raised to it (never lowered).
    /// </summary>
    public void MarkCategoryLevelReached(int level, string category)
    {
        Profile profile = ProfileManager.Instance.Current;
        if (profile != null)
            profile.SetSkillLevel(level, category);
    }

    private void UnlockStartingSkillLevels(Profile profile)
    {
        if (profile != null)
        {
            profile.SetSkillLevel(1f, "Lead");
            profile.SetSkillLevel(1f, "Rhythm");
            profile.SetSkillLevel(1f, "Knowledge");
        }
    }

    public Mission GetMissionForSkillLevel(int level, string category)
    {
        return FindMission(level, category, StartUpMission);
    }

    /// <summary>
    /// Returns the deepest mission reached toward the requested level and category, or the mission
    /// passed in when nothing better is found; it returns null only for a null start.
    /// </summary>
    private static Mission FindMission(int level, string category, Mission mission)
    {
        if (mission == null)
            return null;

        mission.EnsureChildrenLoaded();

        if (mission.Level < level)
        {
            foreach (Mission child in mission.GetChildren(false))
            {
                // Descends into children of the requested category, into start or knowledge
                // children at level 0, and into skill tests up to level 1.
                if (child.Category == category || child.IsStartOrKnowledge && child.Level == 0 || child.IsSkillTest && child.Level <= 1)
                {
                    Mission found = FindMission(level, category, child);
                    // A result replaces the current pick when it has the requested category, or
                    // when it is a start or knowledge mission and the current pick is not in that
                    // category; later children can overwrite earlier ones.
                    if (found.Category == category || mission.Category != category && found.IsStartOrKnowledge)
                        mission = found;
                }
            }
        }
        else if (mission.Level == level && mission.IsSkillTest)
        {
            // At the requested level a skill test is replaced by its last child of the requested
            // category, or by its first child when none matches; a skill test without children is
            // returned as it is.
            List<Mission> children = mission.GetChildren(false);
            Mission selected = null;
            foreach (Mission child in children)
            {
                child.EnsureChildrenLoaded();
                if (child.Category == category)
                    selected = child;
            }

            if (selected == null && children.Count > 0)
                selected = children[0];

            if (selected != null)
                mission = selected;
        }

        return mission;
    }
}
