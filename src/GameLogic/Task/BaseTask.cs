/*
 * Builds the tasks of a mission from dictionary data and tracks their progress. Create reads the
 * type string, looks it up in TasksType and builds the matching subclass by reflection with the
 * arguments (mission, type, dict), so each mapped class needs a constructor with that signature.
 * CreateTasks runs Create over a list and drops tasks that fail, and also onboarding tasks unless
 * the toggle is disabled. SetCompletion and SetStars tell the parent mission, may save the profile
 * and notify listeners. SetProgress assigns the values directly and notifies only through Lock or
 * Unlock.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameLogic.Task {
    /// <summary>
    /// Base class of all tasks of a mission.
    /// </summary>
    public class BaseTask : ProgressNode, IRateable {
        /// <summary>
        /// These strings are the keys of TasksType, and both play_song and practice_song map to
        /// TaskPlaySong.
        /// </summary>
        public const string TaskTypeTutorialVideo = "tutorial_video";
        public const string TaskTypePlaySong = "play_song";
        public const string TaskTypePracticeSongs = "practice_song";
        public const string TaskTypeMiniGame = "minigame";
        public const string TaskTypeAction = "action";
        public const string TaskTypeSkilltest = "skilltest";
        public const string TaskTypeOnboarding = "onboarding";

        /// <summary>
        /// Maps the task types to the classes that implement them.
        /// </summary>
        public static readonly Dictionary<string, System.Type> TasksType = new Dictionary<string, System.Type>() {
            { TaskTypeTutorialVideo, typeof(TaskTutorialVideo) },
            { TaskTypePlaySong, typeof(TaskPlaySong) },
            { TaskTypePracticeSongs, typeof(TaskPlaySong) },
            { TaskTypeMiniGame, typeof(TaskMinigame) },
            { TaskTypeAction, typeof(TaskAction) },
            { TaskTypeSkilltest, typeof(TaskSkilltest) },
            { TaskTypeOnboarding, typeof(TaskOnboarding) }
        };

        /// <summary>
        /// Constructor.
        /// </summary>
        public BaseTask(Mission parentMission, string type, Dictionary<string, object> dict) {
            Id = ConversionHelper.Get<string>(dict, "id", false, null);
            Type = type;
            Title = ConversionHelper.Get<string>(dict, "title", false, null);
            Description = ConversionHelper.Get<string>(dict, "text", false, null);
            ParentMission = parentMission;
            // A new task starts locked, with no completion and no stars, and stored progress can
            // be applied afterwards through SetProgress or UpdateProgress.
            Completion = 0f;
            IsLocked = true;
            Stars = 0;
            // A missing level reads as -1, and any negative level takes the parent mission's level
            // when there is a mission. For example, a task with no level in a level 3 mission gets
            // 3.
            Level = ConversionHelper.Get<int>(dict, "level", true, -1);
            if (Level < 0 && parentMission != null) {
                Level = parentMission.Level;
            }
            MetaData = new TaskMetaData(dict);
        }

        /// <summary>
        /// This is an explicit interface implementation, so the task id serves as the rateable id
        /// only through an IRateable reference.
        /// </summary>
        string IRateable.RateableId {
            get {
                return Id;
            }
        }

        public string Id { get; protected set; }

        public string Type { get; protected set; }

        public string Description { get; protected set; }

        public int Stars { get; protected set; }

        public Mission ParentMission { get; protected set; }

        /// <summary>
        /// The completion in percent [0; 1]
        /// </summary>
        public float Completion { get; set; }

        public bool IsCompleted {
            get {
                // Only a completion of 1 or more counts as completed, so 0.99 does not.
                return Completion >= 1f;
            }
        }

        public bool IsLocked { get; protected set; }

        public TaskMetaData MetaData { get; set; }

        public int Level { get; protected set; }

        /// <summary>
        /// Creates the task matching the type given in the data.
        /// </summary>
        public static BaseTask Create(Dictionary<string, object> dict, Mission parentMission = null) {
            string id = string.Empty;
            string title = string.Empty;
            try {
                string type = ConversionHelper.Get<string>(dict, "type", false, null);
                object[] constructorArguments = new object[] { parentMission, type, dict };
                // An unknown type logs an error and returns null. A null type makes ContainsKey
                // throw, which the catch below also turns into null.
                if (!TasksType.ContainsKey(type)) {
                    Debug.LogError("The task type '" + type + "' does not exist!");
                    return null;
                }
                // Any exception thrown by the subclass constructor arrives wrapped by Activator
                // and is caught below, so bad task data yields null instead of propagating.
                return (BaseTask)Activator.CreateInstance(TasksType[type], constructorArguments);
            } catch (Exception exception) {
                Debug.LogError("Task ID: " + id + ", title: " + title + " has invalid data: " + exception.ToString());
                return null;
            }
        }

        /// <summary>
        /// Creates the tasks from the given data and adds them to the list.
        /// </summary>
        public static void CreateTasks(Mission parentMission, List<BaseTask> tasks, List<object> data) {
            foreach (object taskData in data) {
                // Each element must convert to a dictionary, and tasks that fail to build are
                // skipped, so the result can hold fewer tasks than the data.
                BaseTask task = Create(ConversionHelper.Get<Dictionary<string, object>>(taskData, false, null), parentMission);
                if (task != null) {
                    // Onboarding tasks are added only while HideOnboardingTask is disabled, and
                    // all other task types are always added.
                    if (FeatureToggles.HideOnboardingTask.IsDisabled || !(task is TaskOnboarding)) {
                        tasks.Add(task);
                    }
                }
            }
        }

        /// <summary>
        /// Sets completion and stars at once.
        /// </summary>
        public void UpdateProgress(float completion, int stars, bool saveToDisk = true, bool notifyParent = true) {
            // The change check runs before the setters modify the values, and the setters are
            // called with saveToDisk false, so at most one profile save happens. For example,
            // unchanged stars with completion going from 0.5 to 1 saves once.
            saveToDisk &= Stars != stars || Completion != completion;
            SetCompletion(completion, false, notifyParent);
            SetStars(stars, false);
            if (saveToDisk) {
                ProfileManager.Instance.SaveProfile(ProfileManager.SaveReason.UpdateProgress);
            }
        }

        public void SetCompletion(float completion, bool saveToDisk = true, bool notifyParent = true) {
            // The float comparison is exact, and setting the same value returns early, which skips
            // the mission callback, the save and the notification.
            if (Completion == completion) {
                return;
            }
            Completion = completion;
            // The mission is called on every change that leaves completion at 1 or above, so a
            // change from 1 to 1.2 calls it again.
            if (IsCompleted && ParentMission != null) {
                ParentMission.OnTaskCompleted(this, notifyParent);
            }
            if (saveToDisk) {
                ProfileManager.Instance.SaveProfile(ProfileManager.SaveReason.UpdateProgress);
            }
            NotifyChanged();
        }

        public void SetStars(int stars, bool saveToDisk = true) {
            if (Stars == stars) {
                return;
            }
            Stars = stars;
            if (ParentMission != null) {
                // After each change, the mission recalculates its own stars from its tasks.
                ParentMission.RecalculateStars();
            }
            if (saveToDisk) {
                ProfileManager.Instance.SaveProfile(ProfileManager.SaveReason.UpdateProgress);
            }
            NotifyChanged();
        }

        public void SetProgress(float completion, int stars, bool unlocked) {
            // These fields are assigned without the setters, so no mission callback or save
            // happens, and Lock or Unlock sends the only change notification.
            Completion = completion;
            Stars = stars;
            if (unlocked) {
                Unlock();
            } else {
                Lock();
            }
        }

        public void Lock() {
            IsLocked = true;
            NotifyChanged();
        }

        public void Unlock() {
            IsLocked = false;
            NotifyChanged();
        }

        /// <summary>
        /// How a song is started.
        /// </summary>
        public enum StartModes {
            /// <summary>
            /// TaskPlaySong picks Practice only for the start mode string "practice" and uses Play
            /// for everything else.
            /// </summary>
            Play = 1,
            Practice = 2,
        }
    }
}
