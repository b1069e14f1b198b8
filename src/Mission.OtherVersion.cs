/*
 * A mission node in a syllabus graph, built from a parsed dictionary, holding its tasks, the ids
 * of the missions it unlocks, and derived state such as lock status, completion rate and badge.
 * CreateGraphFromDictonary builds every mission, registers their tasks with the syllabus, and then
 * links each child back to its parent through the unlock ids. When a task's completion changes,
 * TaskCompletionChanged saves progress, unlocks the next task or the first task of each child
 * mission, recomputes badge and completion, and raises PropertyChanged. Children can be returned
 * as placeholder clones for category or skill-test branching, and the continue helpers walk the
 * graph to pick the next mission or task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Utilities;

public class Mission: IRateable, ISyllabusNode, Graph.Acceptor<Mission>, ITreeNode<Mission>
{
    /// <summary>
    /// Signature of FocusEvent subscribers; TriggerFocusEvent passes its arguments through
    /// unchanged.
    /// </summary>
    public delegate void FocusHandler(bool instant, bool goToPlaybackPage, Action onCompleted);

    const string STARTUP_CATEGORY = "Start";
    const string STARTUP_UNLOCK_STATE = "Locked";
    public const string MissionStartStateUnlocked = "Unlocked";

    /// <summary>
    /// Explicit implementation, so rating code sees the mission id only through IRateable.
    /// </summary>
    string IRateable.RateableId {
        get {
            return Id;
        }
    }
        
    public Syllabus Syllabus { get; private set; }

    public string Id { get; private set; }
    public Mission ParentMission { get; private set; }
    public int Level { get; private set; }
    public string Category { get; private set; }
    public string FormattedCategory {
        get {
            return Category.AddSpaceBetweenCapitals();
        }
    }
    public string CoverImage { get; private set; }
    public string Title { get; private set; }
    public string Description { get; private set; }
    public List<string> Learnings { get; private set; }
    public string StartState { get; private set; }
    public MissionType MissionType { get; private set; }
    public List<Task> Tasks { get; private set; }
    public float CompletionRate { get; private set; }
    public MissionBadgeType Badge { get; set; }

    /// <summary>
    /// Startup is decided by the category "Start" alone, and CreateGraphFromDictonary uses this to
    /// pick the root.
    /// </summary>
    public bool IsStartup { get {
            return Category == STARTUP_CATEGORY;
        }
    }

    public bool IsCategoryPlaceholder { get; private set; }

    public bool IsSkillTestPlaceholder { get; private set; }

    public bool PreliminaryUnlocked { get; private set; }

    /// <summary>
    /// With no tasks the raw start state decides, and a mission is locked only when StartState
    /// equals "Locked"; otherwise the first task's lock state decides.
    /// </summary>
    public bool IsLocked
    {
        get
        {
            if (Tasks.Count == 0)
            {
                return StartState == STARTUP_UNLOCK_STATE;
            }
            
            Task firstTask = GetTaskAt(0);
            if(firstTask != null)
            {
                return firstTask.IsLocked;
            }
            
            return true;
        }
    }

    public bool IsSkillTest
    {
        get
        {
            return MissionType == MissionType.SkillTest;
        }
    }

    public bool IsStartOrKnowledge
    {
        get
        {
            return Category == STARTUP_CATEGORY || Category == "Knowledge";
        }
    }

    /// <summary>
    /// Follows only the first child at each level: it returns that child if it is not fully
    /// complete, otherwise it recurses into it, e.g. A→B (1.0)→C (0.5) gives C; the result is null
    /// once a node has no children.
    /// </summary>
    public Mission NextMissionToPlay
    {
        get
        {
            List<Mission> children = GetChildren();
            if (children.Count > 0)
            {
                if (children[0].CompletionRate < 1f)
                {
                    return children[0];
                }

                return children[0].NextMissionToPlay;
            }
               
            return null;
        }
    }

    /// <summary>
    /// True when no task is locked; a skill test also needs more than one task, so a single-task
    /// skill test never counts as fully unlocked.
    /// </summary>
    public bool IsFullyUnlocked
    {
        get
        {
            return !Tasks.Any(t => t.IsLocked) && (IsSkillTest ? Tasks.Count > 1 : true);
        }
    }

    [JsonProperty("meta")]
    public MissionMetaData MetaData { get; set; }

    public event Action PropertyChanged;
    public event FocusHandler FocusEvent;

	/// <summary>
	/// Ids of the missions this one unlocks, resolved through the syllabus by GetChildren and
	/// Accept; ids the syllabus does not know are skipped.
	/// </summary>
	List<object> _unlocks;


    /// <summary>
    /// Used only by CloneMissionDetails, so placeholders built through it have Tasks left null.
    /// </summary>
    private Mission()
    {        
    }

    public Mission(Syllabus syllabus, string id, Dictionary<string, object> data)
    {        
        Syllabus = syllabus;

        _unlocks = Web.Response.Get<List<object> >(data, "unlocks");

        Id = id;
        Category = Web.Response.Get<string>(data, "category");
        Description = Web.Response.Get<string>(data, "description");
        // Learnings come from one optional newline-separated string.
        Learnings = ParseLearnings(Web.Response.Get<string>(data, "learnings", isOptional: true));
        Level = Web.Response.Get<int>(data, "level", defaultValue: 0);
        CoverImage = Web.Response.Get<string>(data, "coverImg", isOptional: true, defaultValue: string.Empty);
        Title = Web.Response.Get<string>(data, "title");
        StartState = Web.Response.Get<string>(data, "startState");
        MissionType = EnumHelpers.ParseEnumOrDefault<MissionType>(Web.Response.Get<string>(data, "missionType", isOptional: true, defaultValue: "regular"), true);

        Tasks = new List<Task>();

        Badge = MissionBadgeType.None;
        CompletionRate = 0;

        Task.ParseTasks(this, Tasks, Web.Response.Get<List<object>>(data, "tasks"));

        // The first task is unlocked only after all tasks are parsed and only when StartState is
        // "Unlocked"; any other start state leaves the tasks as parsed.
        PreliminaryUnlocked = false;
        if (StartState == MissionStartStateUnlocked && Tasks.Count > 0)
        {
            // If the first task is already complete, UnlockTask calls back into
            // TaskCompletionChanged, which saves progress through the syllabus before MetaData is
            // assigned below.
            UnlockTask(0);
        }

        MetaData = new MissionMetaData(data);
    }

	/// <summary>
	/// Fills missions keyed by id and returns the first startup-category mission met in dictionary
	/// order, or null if there is none. An entry whose construction throws is dropped with no
	/// error. If a task registration throws after construction, m is already set, so the mission is
	/// still kept with only some of its tasks registered.
	/// </summary>
	public static Mission CreateGraphFromDictonary(Dictionary<string, Mission> missions, Syllabus syllabus, Dictionary<string, object> data)
	{
		Mission rootNode = null;
		foreach(KeyValuePair<string, object> entry in data)
		{
            Mission m = null;
			try
			{
				m = new Mission(syllabus, entry.Key, Web.Response.Get<Dictionary<string, object>>(entry.Value));
				foreach(var task in m.Tasks)
				{
				    syllabus.Tasks.Add(task.Id, task);
				}
			}
			catch(Exception )
			{
			}

			if(m != null)
			{
	            missions[entry.Key] = m;

	            if(rootNode == null && m.IsStartup)
				{
					rootNode = m;
				}
			}
		}

        // Parent links are set in a second pass so that children listed after their parent in data
        // are already built; a child unlocked by several missions keeps whichever parent is
        // visited last.
        foreach (var m in missions.Values)
        {
            foreach(var child in m.GetChildren())
            {
				child.ParentMission = m;
			}
		}

		return rootNode;
	}
		
    /// <summary>
    /// Unlocking acts only on a locked mission and opens its first task. Clearing acts only if this
    /// flag was set here, and then calls ResetProgress on the first task.
    /// </summary>
    public void SetPreliminaryUnlocked(bool unlocked)
    {
        if (unlocked)
        {
            if (!IsLocked)
            {
                return;
            }
            PreliminaryUnlocked = true;
            UnlockTask (0);
            CallPropertyChanged ();
            return;
        }

        if (PreliminaryUnlocked)
        {
            PreliminaryUnlocked = false;

            if (Tasks.Count > 0)
            {
                GetTaskAt(0).ResetProgress();
                CallPropertyChanged ();
            }
        }
    }


    /// <summary>
    /// Unlock links are followed only when Visit returns true, so already-visited missions and any
    /// that Visiting rejects end that branch, which keeps cycles in the unlock graph from recursing
    /// forever.
    /// </summary>
    public void Accept(Graph.Visitor<Mission> visitor)
    {
        if(visitor.Visit(this))
        {
            foreach (var id in _unlocks)
            {
                var c = Syllabus.GetMissionById((string)id);
                if (c != null)
                {
                    c.Accept(visitor);
                }
            }
        }
    }

    /// <summary>
    /// With traverseDownCategories, more than one child yields category placeholders. A single
    /// child of a higher level that is not a skill test yields a skill-test placeholder, e.g. a
    /// level 1 mission with one regular level 2 child. Each placeholder is a new clone whose only
    /// unlock is the real child.
    /// </summary>
    public List<Mission> GetChildren(bool traverseDownCategories = false)
    {
        var children =  _unlocks.Select ((m) => Syllabus.GetMissionById (m as string))
		                        .Where (m => m != null)
		                        .ToList ();
        
        if (traverseDownCategories)
        {
            if (children.Count > 1)
            {
                return (from m in children select ToCategoryPlaceholder (m)).ToList ();
            }

            if (children.Any (c => c.Level > Level && !c.IsSkillTest))
            {
                return (from m in children select ToSkillTestPlaceholder (m)).ToList ();
            }
        }

        return children;
    }

    private static Mission ToCategoryPlaceholder(Mission src)
    {
        Mission m = CloneMissionDetails(src);
        m.IsCategoryPlaceholder = true;
        return m;
    }

    private static Mission ToSkillTestPlaceholder(Mission src)
    {
        Mission m = CloneMissionDetails(src);
        m.IsSkillTestPlaceholder = true;
        return m;
    }

    /// <summary>
    /// Copies only category, level and syllabus, and points _unlocks at the source id; Id, Title,
    /// Tasks and every other member stay at their defaults.
    /// </summary>
    private static Mission CloneMissionDetails(Mission src)
    {
        var m = new Mission
        {
            Category = src.Category,
            _unlocks = new List<object> { src.Id },
            Level = src.Level,
            Syllabus = src.Syllabus,
        };
        return m;
    }
        
    /// <summary>
    /// True when task is the last in Tasks; a task not in the list gives index -1, which counts as
    /// last only when Tasks is empty.
    /// </summary>
    public bool IsLastInSkillTest(Task task)
    {
        return Tasks.Count == GetTaskIndexFrom(task) + 1;
    }
        
    /// <summary>
    /// The order matters: progress is saved, the preliminary flag is cleared and follow-on tasks
    /// are unlocked before badge and completion are recomputed, so PropertyChanged subscribers see
    /// the final state. Mission completion is tracked only when the completed task is the last one.
    /// </summary>
    public void TaskCompletionChanged(Task task, bool isCompleted)
    {
        if (isCompleted)
        {
            var taskIndex = GetTaskIndexFrom(task);

            // Track metrics
            TrackingServices.Tasks.TaskCompleted(task);

            // Some tasks may trigger the completion of a mission
            if (taskIndex >= 0 && taskIndex + 1 >= Tasks.Count)
            {
                TrackingServices.Missions.MissionCompleted(this);
            }
        }

        Syllabus.SaveTaskProgress(task);

        // Make sure the preliminary unlock state is false anymore
        PreliminaryUnlocked = false;

        // Unlock necessary tasks
        UnlockNextTaskIfNecessary(task);

        RecalculateBadge();

        RecalculateCompletion();

        // Make sure the updates are propagated
        CallPropertyChanged();
    }

    /// <summary>
    /// Completion is the fraction of completed tasks, e.g. 2 of 5 gives 0.4. A skill test reports
    /// to the syllabus only at 1.0, while any other mission reports once its first task is
    /// complete, and it reports again on every later recalculation.
    /// </summary>
    public void RecalculateCompletion()
    {
        if (Tasks == null || Tasks.Count == 0)
        {
            CompletionRate = 0f;
        }
        else
        {
            CompletionRate = Tasks.Count(t => t.IsCompleted) / (float) Tasks.Count;

            if ((IsSkillTest && CompletionRate >= 1.0f) || (!IsSkillTest && Tasks[0].IsCompleted))
            {
                SubmitTestResult();
            }
        }
    }

    /// <summary>
    /// Skill tests are unlocked by completing all their tasks; other missions only have their first
    /// task opened, and only if they are locked.
    /// </summary>
    public void DevForceUnlock()
    {        
        if (IsSkillTest)
        {
            DevForceComplete();
        }
        else if (IsLocked)
        {
            UnlockTask(0);
        }
    }

    void SubmitTestResult()
    {
        Syllabus.CompleteMission(Level, Category);
    }

    /// <summary>
    /// Does nothing for a task that is still locked. Otherwise it opens the next task, or after the
    /// last task it opens the first task of every direct child, never of placeholders.
    /// </summary>
    void UnlockNextTaskIfNecessary(Task progressed)
    {
        if (progressed.IsLocked)
        {
            return;
        }
        
        var taskIndex = GetTaskIndexFrom(progressed);
        if (taskIndex >= 0)
        {
            if (taskIndex+1 < Tasks.Count)
            {
                UnlockTask(taskIndex + 1);
            }
            else
            {
                var next = GetChildren(false);
                foreach (var m in next)
                {
                    if (m.Tasks.Count > 0)
                    {
                        m.UnlockTask(0);
                    }
                }
            }
        }
    }

    void UnlockTask(int taskIndex)
    {
        var task = GetTaskAt(taskIndex);
        if (task != null)
        {
            task.UnlockTask();

            // An already complete task re-enters TaskCompletionChanged, which unlocks the task
            // after it, so a run of completed tasks is unlocked in one cascade that can reach
            // child missions.
            if (task.IsCompleted)
            {
                TaskCompletionChanged(task, false);
            }
            
            CallPropertyChanged();
         }
    }

    public void DevForceComplete()
    {
        for (int i = 0; i < Tasks.Count; i++)
        {
            Tasks[i].CompleteProgress(1f, false, false);
        }
    }

    /// <summary>
    /// The badge stays None until every task is complete. Then the lowest star count among song
    /// tasks decides: 4 or no song tasks gives Gold, 3 gives Silver and anything lower gives None,
    /// e.g. stars 4, 3, 4 give Silver.
    /// </summary>
    void RecalculateBadge()
    {
        int completionIndex = 4;
        foreach (Task t in Tasks)
        {
            if (!t.IsCompleted)
            {
                Badge = MissionBadgeType.None;
                return;
            }

            if (t is SongTask && t.Stars < completionIndex)
            {
                completionIndex = t.Stars;
            }
        }
            
        if (completionIndex == 4)
        {
            Badge = MissionBadgeType.Gold;
        }
        else if (completionIndex == 3)
        {
            Badge = MissionBadgeType.Silver;
        }
        else
        {
            Badge = MissionBadgeType.None;
        }
    }
        
    public void RecalculateStars()
    {
        RecalculateBadge();
        CallPropertyChanged();
    }
        
    public bool HasLongSongTask()
    {
        if (Tasks == null)
        {
            return false;
        }
            
        int count = Tasks.Count;
        for (int i = 0; i < count; i++)
        {
            if (Tasks[i] is LongSongTask)
            {
                return true;
            }
        }
            
        return false;
    }
        
    /// <summary>
    /// Song tasks whose song is not found are skipped. Each part of a found song adds 3 possible
    /// stars and up to 3 earned, and a score above 3 adds 3 to numGolds, e.g. parts scoring 4 and 2
    /// give totalStars 6, currentStars 5 and numGolds 3.
    /// </summary>
    public void GetStarSummary(out int totalStars, out int currentStars, out int numGolds)
    {
        totalStars = 0;
        currentStars = 0;
        numGolds = 0;
            
        foreach (Task t in Tasks)
        {
            SongTask songTask = t as SongTask;
            if (songTask == null)
            {
                continue;
            }
                
            var song  = SongDataManager.Instance.GetSong(songTask.SongId);
            if (song == null)
            {
                continue;
            }

            for (int i = 0; i < song.AuxData.PartCount; i++)
            {
	            var jukeboxScore = JukeBoxSongData.GetTrackScore(songTask.SongId, i);
	            totalStars += 3;
	            currentStars += Math.Min(3, jukeboxScore);
	            if (jukeboxScore > 3)
	            {
	                numGolds += 3;
	            }
            }
        }
    }
        
    /// <summary>
    /// Picks, in priority order, the first incomplete task, then the first song task under 3 stars,
    /// then the first under 4; it returns -1 when there are no tasks or all are complete with no
    /// song task under 4 stars.
    /// </summary>
    public int GetContinueTaskIndex()
    {
        for (int i = 0; i < Tasks.Count; i++)
        {
            if (!Tasks[i].IsCompleted)
            {
                return i;
            }
        }    

        for (int i = 0; i < Tasks.Count; i++)
        {
            if (Tasks[i] is SongTask && Tasks[i].Stars < 3)
            {
                return i;
            }
        }
            
        for (int i = 0; i < Tasks.Count; i++)
        {
            if (Tasks[i] is SongTask && Tasks[i].Stars < 4)
            {
                return i;
            }
        }
            
        return -1;
    }
        

    /// <summary>
    /// Walks down the children from this mission. At each step a child in firstCategoryToScan wins
    /// at once; otherwise it takes the last child whose category matches this starting mission's
    /// category. It returns only a skill test that is not yet complete, or null when a complete
    /// skill test is reached, children run out or none match. An incomplete skill test as the start
    /// returns null.
    /// </summary>
    public Mission GetContinueMission(string firstCategoryToScan = null)
    {
        if (IsSkillTest && CompletionRate < 1f)
        {
            return null;
        }

        var m = this;
        while (true)
        {
            if (m != this && m.IsSkillTest)
            {
                return m.CompletionRate >= 1f ? null : m;
            }
            var children = m.GetChildren();
            if (children.Count == 0)
            {
                return null;
            }
            Mission unlockedWithFirstCategory = null;
            Mission unlocked = null;
            foreach(var child in children)
            {            
                if (child.Category == Category)
                {
                    unlocked = child;
                }
                if (firstCategoryToScan != null && child.Category == firstCategoryToScan)
                {
                    unlockedWithFirstCategory = child;
                    break;
                }
            }
            if (unlockedWithFirstCategory == null && unlocked == null) 
            {
                return null;
            }
            m = unlockedWithFirstCategory ?? unlocked;
        }
    }

    /// <summary>
    /// A mission under a skill test returns that parent directly, whatever its completion.
    /// </summary>
    public Mission GetContinueMissionPage()
    {
        if (ParentMission != null && ParentMission.IsSkillTest)
        {
            return ParentMission;
        }
        return GetContinueMission();
    }

    /// <summary>
    /// Integer halving, e.g. 5 stars give 2.
    /// </summary>
    public static int GetStarCountForProgression(int numStars)
    {
        return numStars / 2;
    }

    public Task GetTaskAt(int taskIndex)
    {
        Task task = null;
        if (Tasks.Count > taskIndex && taskIndex >= 0)
        {
            task = Tasks[taskIndex];
        }

        return task;
    }

    public int GetTaskIndexFrom(Task task)
    {
        var index = Tasks.IndexOf(task);

        return index;
    }

    /// <summary>
    /// Skill tests and their placeholders sit at even depths and other missions one below them,
    /// e.g. level 2 gives 4 for a skill test and 5 otherwise.
    /// </summary>
    public int GetDepth()
    {
        return 2 * Level + (IsSkillTest || IsSkillTestPlaceholder ? 0 : 1);
    }

    /// <summary>
    /// The id is stored as last clicked even when there are no subscribers.
    /// </summary>
    public void TriggerFocusEvent(bool instanceTransition, bool goToPlaybackPage, Action onCompleted = null)
    {
        MissionPreferences.LastMissionClicked = Id;
        FocusHandler handler = FocusEvent;
        if (handler != null)
        {
            handler (instanceTransition, goToPlaybackPage, onCompleted);
        }
    }
        
    /// <summary>
    /// Splits on '\n' only and trims each line, so blank lines become empty entries; null or empty
    /// input gives an empty list.
    /// </summary>
    private List<string> ParseLearnings(string learningText)
    {
        var learnings = new List<string>();
        if (!string.IsNullOrEmpty(learningText))
        {          
            var splitLearnings = learningText.Split(new[] { '\n' });
            learnings = (from l in splitLearnings select l.Trim ()).ToList ();
        }

        return learnings;
    }
        
    /// <summary>
    /// The delegate is copied to a local before the null check, so an unsubscribe between the check
    /// and the call cannot leave a null handler.
    /// </summary>
    public void CallPropertyChanged()
    {
        Action handler = PropertyChanged;
        if (handler != null)
        {
            handler();
        }
    }
}
