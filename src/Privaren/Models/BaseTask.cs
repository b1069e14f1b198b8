using System.Collections.Generic;
using System;
using System.Linq;

namespace Privaren.Models
{
    /// <summary>
    /// Base Class for all playable objects (special tasks and song tasks).
    /// </summary>
    public class BaseTask : ProgressItem, IRateable
    {
        /// <summary>
        /// Tutorial video task type.
        /// </summary>
        public const string TaskTypeTutorialVideo = "tutorial_video";
        
        /// <summary>
        /// Play song type.
        /// </summary>
        public const string TaskTypePlaySong = "play_song";
        
        /// <summary>
        /// Practice songs type.
        /// </summary>
        public const string TaskTypePracticeSongs = "practice_song";

        /// <summary>
        /// MiniGame task type.
        /// </summary>
        public const string TaskTypeMiniGame = "minigame";

        /// <summary>
        /// Action task type.
        /// </summary>
        public const string TaskTypeAction = "action";

        /// <summary>
        /// Skilltest type.
        /// </summary>
        public const string TaskTypeSkilltest = "skilltest";

        /// <summary>
        /// Onboarding type.
        /// </summary>
        public const string TaskTypeOnboarding = "onboarding";

        /// <summary>
        /// Interactive Video type.
        /// </summary>
        public const string TaskTypeInteractiveVideo = "interactive_video";

        /// <summary>
        /// Teacher Selection type.
        /// </summary>
        public const string TaskTypeTeacherSelection = "teacher_selection";

        /// <summary>
        /// Start mode types.
        /// </summary>
        public enum StartMode
        {
            /// <summary>
            /// Numbered from 1, so an unset StartMode field defaults to neither Play nor Practice.
            /// </summary>
            Play = 1,
            Practice = 2
        }

        /// <summary>
        /// Base constructor for Tasks.
        /// </summary>
        /// <param name="parentMission">mission this task belongs to.</param>
        /// <param name="type">type of the task.</param>
        public BaseTask(MissionObject parentMission, string type)
        {
            this.Type = type;
            this.ParentMission = parentMission;

            // A new task starts empty and locked; only ForceUnlock or SetProgress clears the lock.
            this.Completion = 0;
            this.IsLocked = true;
            this.Stars = 0;
        }

        /// <summary>
        /// Constructor for tasks with completion data.
        /// </summary>
        /// <param name="parentMission">mission this task belongs to.</param>
        /// <param name="type">type of the task.</param>
        /// <param name="data">dictionary containing the task attributes.</param>
        public BaseTask(MissionObject parentMission, string type, Dictionary<string, object> data)
            : this(parentMission, type)
        {
            // Id, title and text are read without the optional flag, so a missing key here goes to
            // the catch in DeserializeFromDictionary and the task is dropped.
            this.Id = DataAccess.Get<string>(data, "id");
            this.Title = DataAccess.Get<string>(data, "title");
            this.Description = DataAccess.Get<string>(data, "text");
            this.Estimate = DataAccess.Get<int>(data, "estimate", true);
            this.GoldEstimate = DataAccess.Get<int>(data, "gold_estimate", true);
            // -1 marks "no level given", so the task then inherits the mission's level; a task
            // without a mission keeps -1.
            this.Level = DataAccess.Get<int>(data, "level", true, -1);
            this.MetaData = new TaskMetaData(data);
            if (this.Level < 0 && parentMission != null)
            {
                this.Level = parentMission.Level;
            }
            // -1 likewise stands for no recommended notation.
            this.RecommendedNotation = DataAccess.Get<int>(data, "notation", true, -1);
        }

        /// <summary>
        /// Return a instance of a BaseTask from a dictionary.
        /// </summary>
        /// <param name="data">data dictionary to be parsed into the object.</param>
        /// <returns>BaseTask instance.</returns>
        public static BaseTask ParseTaskFromDictionary(Dictionary<string, object> data)
        {
            // Make a deep copy of data dictionary.
            string serializedData = Newtonsoft.Json.JsonConvert.SerializeObject(data);
            // The round trip through JSON text gives the task its own dictionary, so later changes
            // to either copy do not reach the other.
            Dictionary<string, object> clonedData =
                MiniJSON.Json.Deserialize(serializedData) as Dictionary<string, object>;

            // No mission is passed, so a task parsed here has a null ParentMission and saves
            // through NotifyContentRated instead of the mission.
            return DeserializeFromDictionary(clonedData);
        }

        /// <summary>
        /// Appends every entry that parses to the given list; entries with an unknown type or bad
        /// data are logged and skipped, so the list can end up shorter than the data.
        /// </summary>
        public static void ParseTasksFromList(MissionObject mission, List<BaseTask> missionTaskList, List<object> tasksData)
        {
            foreach (object taskData in tasksData)
            {
                BaseTask task =
                    DeserializeFromDictionary(DataAccess.Get<Dictionary<string, object>>(taskData), mission);

                if (task == null)
                {
                    continue;
                }

                missionTaskList.Add(task);
            }
        }

        /// <summary>
        /// Update completion of this BaseTask.
        /// </summary>
        /// <param name="completion">completion 0.0 to 1.0 float.</param>
        /// <param name="stars">number of stars to be gained.</param>
        /// <param name="saveProfile">flag if the profile should be saved.</param>
        /// <param name="updateMissionBecauseProgressChanged">will call updateMissionProgress when needed.</param>
        /// <param name="forceLocalReportingToWebService">unused.</param>
        public void SetData(
            float completion,
            int stars,
            bool saveProfile = true,
            bool updateMissionBecauseProgressChanged = true,
            bool forceLocalReportingToWebService = false)
        {
            // If the completion stays same as it was before, do not update mission progress.
            saveProfile &= this.Stars != stars || this.Completion != completion;

            // The setters get saveProfile false so the profile is saved at most once below, not
            // once per changed value.
            SetCompletion(completion, false, updateMissionBecauseProgressChanged);
            this.SetStars(stars, false);

            if (saveProfile)
            {
                if (this.ParentMission == null)
                {
                    // A task without a mission has no mission progress to save, so it is reported
                    // on its own as rated content.
                    List<BaseTask> singleRateableItemList = new List<BaseTask> { this };
                    LegacySingleton<ProfileManager>.Instance.NotifyContentRated(singleRateableItemList);
                }
                else
                {
                    LegacySingleton<ProfileManager>.Instance.SaveProfile(ProfileManager.SaveReason.UpdateProgress);
                }
            }
        }

        /// <summary>
        /// Update completion of the BaseTask.
        /// </summary>
        /// <param name="completion">completion 0.0f to 1.0f float.</param>
        public virtual void SetCompletion(float completion, bool saveProfile = true, bool updateMissionBecauseProgressChanged = true)
        {
            // Equal completion skips the unlock and save step, so setting the same value twice
            // triggers nothing; the percentage is still refreshed.
            if (this.Completion != completion)
            {
                this.Completion = completion;
                // Any value of 1.0 or more counts as completed and lets the mission update locking
                // of its videos.
                if (this.IsCompleted && this.ParentMission != null)
                {
                    this.ParentMission.UpdateVideoLockingAfterTaskCompleted(this, updateMissionBecauseProgressChanged);
                }
                if (saveProfile)
                {
                    LegacySingleton<ProfileManager>.Instance.SaveProfile(ProfileManager.SaveReason.UpdateProgress);
                }
            }
            this.UpdatePercComplete();
        }

        /// <summary>
        /// Set stars for this task.
        /// </summary>
        /// <param name="stars">Number of stars to be set.</param>
        /// <param name="saveProfile">flag if the profile should be saved.</param>
        public void SetStars(int stars, bool saveProfile = true)
        {
            // Only a real change of stars pushes mission progress, so repeated calls with the same
            // stars send nothing.
            if (this.Stars != stars)
            {
                this.Stars = stars;
                if (this.ParentMission != null)
                {
                    this.ParentMission.UpdateAndSendMissionProgress();
                }
                if (saveProfile)
                {
                    LegacySingleton<ProfileManager>.Instance.SaveProfile(ProfileManager.SaveReason.UpdateProgress);
                }
            }
            this.UpdatePercComplete();
        }

        /// <summary>
        /// Sets completion and stars and locks or unlocks the task.
        /// </summary>
        public void SetProgress(float completion, int stars, bool isUnlocked)
        {
            // Writes the fields directly, bypassing SetCompletion and SetStars, so no mission
            // update, unlock handling or profile save happens here.
            this.Completion = completion;
            this.Stars = stars;
            if (isUnlocked)
            {
                this.ForceUnlock();
            }
            else
            {
                this.ForceLock();
            }
        }

        /// <summary>
        /// Locks the Task.
        /// </summary>
        public void ForceLock()
        {
            this.IsLocked = true;
            this.UpdatePercComplete();
        }

        /// <summary>
        /// Unlocks the Task.
        /// </summary>
        public void ForceUnlock()
        {
            this.IsLocked = false;
            this.UpdatePercComplete();
        }

        /// <summary>
        /// Return parts as list.
        /// </summary>
        /// <returns>list of parts.</returns>
        public virtual List<TaskPart> GetParts()
        {
            List<TaskPart> partList = new List<TaskPart>();
            // A plain task is one part with index 0; gold stars are shown as 4 whatever else is
            // stored.
            partList.Add(new TaskPart(0, HasGoldStars ? 4 : Stars, IsCompleted));
            return partList;
        }

        /// <summary>
        /// Factory is used for converting JSON data to C# objects.
        /// This hashtable maps data keys to helper objects.
        /// </summary>
        public static readonly Dictionary<string, Type> TasksType = new Dictionary<string, Type>()
        {
            { TaskTypeTutorialVideo, typeof(VideoTask) },
            { TaskTypePlaySong, typeof(SongTask) },
            { TaskTypePracticeSongs, typeof(SongTask) },
            { TaskTypeMiniGame, typeof(MiniGameTask) },
            { TaskTypeAction, typeof(ActionTask) },
            { TaskTypeSkilltest, typeof(SkilltestTask) },
            { TaskTypeOnboarding, typeof(OnboardingTask) },
            { TaskTypeInteractiveVideo, typeof(InteractiveVideoTask) },
            { TaskTypeTeacherSelection, typeof(TeacherSelectionTask) }
        };

        #region Data Parsing

        /// <summary>
        /// Deserialize a mission's BaseTask from dictionary format.
        /// </summary>
        /// <param name="data">Deserialized BaseTask JSON dictionary from the server response.</param>
        /// <param name="parentMission">parentMission to overwrite the parent.</param>
        /// <returns>Deserialized BaseTask.</returns>
        public static BaseTask DeserializeFromDictionary(Dictionary<string, object> data, MissionObject parentMission = null)
        {
            // Stay empty, so the error log below shows no id or title.
            string id = string.Empty;
            string title = string.Empty;

            try
            {
                object[] taskCreationArguments = new object[3];
                taskCreationArguments[0] = parentMission;

                // A missing or null type ends in an exception caught below, not in the
                // unknown-type log.
                string taskType = DataAccess.Get<string>(data, "type");
                taskCreationArguments[1] = taskType;
                taskCreationArguments[2] = data;
                if (!TasksType.ContainsKey(taskType))
                {
                    UnityEngine.Debug.LogError($"The task type '{taskType}' does not exist!");
                    return null;
                }
                // Any exception from a task constructor comes back wrapped by Activator and is
                // caught below, so one bad task yields null instead of breaking the whole list.
                BaseTask result = (BaseTask)Activator.CreateInstance(TasksType[taskType], taskCreationArguments);
                return result;
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError($"Task ID: {id}, title: {title} has invalid data: {ex.ToString()}");
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Field declarations.
        /// </summary>
        public string Id { get; protected set; }

        public string Type { get; protected set; }

        public string Description { get; protected set; }

        public int Stars { get; protected set; }

        public MissionObject ParentMission { get; protected set; }

        public float Completion { get; set; }

        public bool IsCompleted
        {
            get
            {
                // 1.0 or more counts as done, so completion above 1 is still complete.
                return this.Completion >= 1.0f;
            }
        }

        public bool IsLocked { get; protected set; }

        public int Estimate { get; protected set; }

        public int GoldEstimate { get; protected set; }

        public TaskMetaData MetaData { get; set; }

        string IRateable.RateableId
        {
            get
            {
                return this.Id;
            }
        }

        public bool HasGoldStars
        {
            get
            {
                // Exactly 4 stars is the gold rating; GetParts reports 4 for every part in that
                // case.
                return this.Stars == 4;
            }
        }

        public int Level { get; protected set; }

        public int RecommendedNotation { get; protected set; }
    }
}
