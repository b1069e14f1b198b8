/*
 * Base class for syllabus tasks, holding id, title, level, completion, stars and lock state read
 * from a JSON dictionary. ParseTask reads the type field, looks up the class in TasksType and
 * creates it through reflection, and ParseTasks gathers the results for a mission. SetTaskStatus,
 * SetCompletion and SetStars apply progress changes, notify the parent mission, forward values to
 * the daily lesson while a stage runs and may save the profile. SetTaskValues assigns loaded
 * progress without those side effects. All of them end by raising OnChange, SetTaskValues through
 * its lock change.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Threading;
using Random = UnityEngine.Random;

public class Task : Rateable, IProfileProperty, IContentData
{
    public Task(Mission parentMission, string type)
    {
        Type = type;
        ParentMission = parentMission;
        Completion = 0;
        IsLocked = true;
        Stars = 0;
    }

    public Task(Mission parentMission, string type, Dictionary<string, object> data) : this(parentMission, type)
    {
        // Load common stuff
        Id = ConversionHelper.Get<string>(data, "id");
        Title = ConversionHelper.Get<string>(data, "title");
        Description = ConversionHelper.Get<string>(data, "text");
        Estimate = ConversionHelper.Get<int>(data, "estimate", true, 0);
        GoldEstimate = ConversionHelper.Get<int>(data, "gold_estimate", true, 0);

        // Level -1 means the data gave none, and it is then taken from the parent mission; a task
        // without a parent and without a level keeps -1.
        Level = ConversionHelper.Get<int>(data, "level", true, -1);
        MetaData = new TaskMetaData(data);
        if (Level < 0 && parentMission != null)
        {
            Level = parentMission.Level;
        }

        // Stays -1 when the data names no notation.
        RecommendedNotation = ConversionHelper.Get<int>(data, "notation", true, -1);
    }

    public string Id { get; protected set; }
    public string Type { get; protected set; }
    public string Title { get; protected set; }
    public string Description { get; protected set; }
    public int Stars { get; protected set; }
    public Mission ParentMission { get; protected set; }
    public float Completion { get; set; }
    
    /// <summary>
    /// Completions above 1 also count as complete.
    /// </summary>
    public bool IsCompleted { get { return Completion >= 1.0f; } }
    public bool IsLocked { get; protected set; }

    /// <summary>How many running activities depend on this task (a minigame adds one once it is set up).</summary>
    public int DependencyCount { get; private set; }

    public void AddDependency()
    {
        DependencyCount++;
    }

    public int Estimate { get; protected set; }
    public int GoldEstimate { get; protected set; }
    public TaskMetaData MetaData { get; set; }

    public override string RateableId { get { return Id; } }

    protected override RatingMeta RatingMetaData { get { return MetaData; } }
    public bool HasGoldStars { get { return Stars == 4; } }
    public int Level { get; protected set; }
    public int RecommendedNotation { get; protected set; }

    /// <summary>
    /// Keys are the JSON type strings. ParseTask creates each class through its (Mission, string,
    /// Dictionary) constructor, so every class listed needs one. Play and practice songs share
    /// SongTask.
    /// </summary>
    public static readonly Dictionary<string, Type> TasksType = new Dictionary<string, Type>()
    {
        { TaskTypeTutorialVideo, typeof(TutorialVideoTask) },
        { TaskTypePlaySong, typeof(SongTask) },
        { TaskTypePracticeSongs, typeof(SongTask) },
        { TaskTypeMiniGame, typeof(MinigameTask) },
        { TaskTypeAction, typeof(ActionTask) },
        { TaskTypeSkilltest, typeof(SkilltestMissionTask) },
        { TaskTypeOnboarding, typeof(OnboardingTask) },
        { TaskTypeInteractiveVideo, typeof(InteractiveTutorialVideoTask) },
        { TaskTypeTeacherSelection, typeof(TeacherTask) }
    };

    public enum PartType
    {
        Play = 1,
        Practice = 2
    }

    public const string TaskTypeTutorialVideo = "tutorial_video";
    public const string TaskTypePlaySong = "play_song";
    public const string TaskTypePracticeSongs = "practice_song";
    public const string TaskTypeMiniGame = "minigame";
    public const string TaskTypeAction = "action";
    public const string TaskTypeSkilltest = "skilltest";
    public const string TaskTypeOnboarding = "onboarding";
    public const string TaskTypeInteractiveVideo = "interactive_video";
    public const string TaskTypeTeacherSelection = "teacher_selection";

    /**
     * Read task data from JSON, and instantiate the correct task type. ParentMission can be null, e.g. for
     * standalone lessons.
     */
    public static Task ParseTask(Dictionary<string, object> data, Mission parentMission = null)
    {
        string taskId = string.Empty;
        string taskTitle = string.Empty;
        try
        {
            // The argument order must match that constructor.
            object[] paramList = { parentMission, ConversionHelper.Get<string>(data, "type"), data };

            string type = ConversionHelper.Get<string>(data, "type");
            // A missing type gives a null key, which makes ContainsKey throw; the catch below logs
            // it and returns null, as for an unknown type.
            if (!TasksType.ContainsKey(type))
            {
                Debug.LogError("The task type '" + type + "' does not exist!");
                return null;
            }
            // Exceptions thrown inside the constructor arrive wrapped by Activator and are also
            // caught below.
            Task task = (Task)Activator.CreateInstance(TasksType[type], paramList);

            return task;
        }
        catch (Exception e)
        {
            Debug.LogError("Task ID: " + taskId + ", title: " + taskTitle + " has invalid data: " + e.ToString());
            return null;
        }
    }

    /// <summary>
    /// Entries that fail to parse are skipped, so outTasks can receive fewer tasks than data holds.
    /// </summary>
    public static void ParseTasks(Mission mission, List<Task> outTasks, List<object> data)
    {
        foreach (var taskData in data)
        {
            var task = ParseTask(ConversionHelper.Get<Dictionary<string, object>>(taskData), mission);
            if (task == null)
                continue;

            outTasks.Add(task);
        }
    }

    public void SetTaskStatus(float newCompletion, int newStars, bool saveProfile = true, bool notifyMission = true, bool storeOldValues = false)
    {
        // This must run before the setters change the values, because saving happens only when
        // stars or completion differ. Example: with 0.5 and 2 stars stored, a call with 0.5 and 2
        // saves nothing.
        saveProfile &= (Stars != newStars || Completion != newCompletion);

        // Both setters run with saving off, so at most one save follows.
        SetCompletion(newCompletion, false, notifyMission);
        SetStars(newStars, false);

        if (saveProfile)
        {
            // A task without a parent mission is saved through the standalone-task path.
            if (ParentMission == null)
            {
                List<Task> standAloneTasks = new List<Task>();
                standAloneTasks.Add(this);
                ProfileManager.Instance.SaveProfileAndStandAloneTasks(standAloneTasks);
            }
            else
            {
                ProfileManager.Instance.SaveProfile(ProfileManager.ProfileSaveMode.UpdateProgress);
            }
        }
    }

    /// <summary>
    /// The parent mission hears of completion only when the value changes and reaches 1 or more, so
    /// repeating 1 does not notify it again. The daily lesson update and OnChange run even when
    /// nothing changed.
    /// </summary>
    public virtual void SetCompletion(float newCompletion, bool saveProfile = true, bool notifyMission = true)
    {
        if (Completion != newCompletion)
        {
            Completion = newCompletion;

            if (IsCompleted && ParentMission != null)
            {
                ParentMission.OnTaskCompleted(this, notifyMission);
            }

            if (saveProfile)
            {
                ProfileManager.Instance.SaveProfile(ProfileManager.ProfileSaveMode.UpdateProgress);
            }
        }

        if (DailyLesson.IsStageRunning)
        {
            DailyLesson.TaskRepository.ProvideDataForProperty(this).Update(newCompletion);
        }

        OnChange();
    }

    public void SetStars(int newStars, bool saveProfile = true)
    {
        if (Stars != newStars)
        {
            Stars = newStars;

            if (ParentMission != null)
            {
                // A change in stars refreshes the parent mission's badge.
                ParentMission.RefreshBadge();
            }

            if (saveProfile)
            {
                ProfileManager.Instance.SaveProfile(ProfileManager.ProfileSaveMode.UpdateProgress);
            }
        }

        if (DailyLesson.IsStageRunning)
        {
            DailyLesson.TaskRepository.ProvideDataForProperty(this).Update(newStars);
        }

        OnChange();
    }

    /// <summary>
    /// Values are assigned directly, without mission notification, daily lesson update or saving,
    /// and the lock change raises the single OnChange.
    /// </summary>
    public void SetTaskValues(float completion, int stars, bool changeState)
    {
        Completion = completion;
        Stars = stars;

        if (changeState)
        {
            SetUnlocked();
        }
        else
        {
            Lock();
        }
    }

    public void Lock()
    {
        IsLocked = true;
        OnChange();
    }

    public void SetUnlocked()
    {
        IsLocked = false;
        OnChange();
    }

    public virtual List<Privaren.Models.TaskPart> GetParts()
    {
        // A single part at index 0 carrying the stars and completion state.
        return new List<Privaren.Models.TaskPart>() { new Privaren.Models.TaskPart(0, HasGoldStars ? 4 : Stars, IsCompleted) };
    }

    string IProfileProperty.RateableId
    {
        get { return Id; }
    }
}
