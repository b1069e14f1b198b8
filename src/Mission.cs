/*
 * Models one mission of a syllabus: its config fields, its ordered task list, and the unlock ids
 * that link missions into a tree. ParseMissions builds each mission from a config dictionary,
 * registers its tasks with the syllabus, then sets ParentMission from each mission's children.
 * Progress moves through OnTaskCompleted, which unlocks the next task or, after the last one, the
 * first task of each child mission, then recomputes the badge and completion rate and raises
 * PropertyChanged. Children are resolved by id through the syllabus on every call, so the syllabus
 * must hold them before GetChildren or Accept can find them.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Newtonsoft.Json;

public class Mission : Graph.TreeNode<Mission>, IVisitable<Mission>, IRateable, IDepthNode, IPropertyChangedNotifier
{
    /// <summary>
    /// Signature of FocusEvent handlers; Focus passes its arguments straight through, and
    /// onComplete may be null.
    /// </summary>
    public delegate void FocusHandler(bool animate, bool select, Action onComplete);

    private const string StartCategory = "Start";
    private const string LockedState = "Locked";

    public const string MissionStartStateUnlocked = "Unlocked";

    /// <summary>
    /// Ids of child missions from config; entries are cast with as string, so a non-string entry
    /// becomes a null id.
    /// </summary>
    private List<object> unlockIds;

    public event Action PropertyChanged;

    public event FocusHandler FocusEvent;

    /// <summary>
    /// Used only by CreatePlaceholder, which fills just category, level, syllabus and one unlock
    /// id, leaving Tasks and the other members at their defaults.
    /// </summary>
    private Mission()
    {
    }

    public Mission(Syllabus syllabus, string id, Dictionary<string, object> data)
    {
        Syllabus = syllabus;
        unlockIds = ConversionHelper.Get<List<object>>(data, "unlocks", false, null);
        Id = id;
        Category = ConversionHelper.Get<string>(data, "category", false, null);
        Description = ConversionHelper.Get<string>(data, "description", false, null);
        // The learnings text becomes one trimmed entry per line.
        Learnings = ParseLearnings(ConversionHelper.Get<string>(data, "learnings", true, null));
        Level = ConversionHelper.Get<int>(data, "level", false, 0);
        Title = ConversionHelper.Get<string>(data, "title", false, null);
        StartState = ConversionHelper.Get<string>(data, "startState", false, null);
        // The type string falls back to regular before it is parsed into the enum.
        MissionType = EnumHelpers.ParseEnumOrDefault<MissionType>(ConversionHelper.Get<string>(data, "missionType", true, "regular"), true);
        Tasks = new List<Task>();
        Badge = MissionBadge.None;
        CompletionRate = 0f;

        string coverImageUrl = ConversionHelper.Get<string>(data, "coverImg", true, string.Empty);
        if (!string.IsNullOrEmpty(coverImageUrl))
        {
            CoverImage = new GenreCover(string.Empty, coverImageUrl);
        }

        object alternativeCoverImages = ConversionHelper.Get<object>(data, "alternative_cover_images", true, null);
        // Serializing and deserializing again turns the loosely typed config value into typed
        // GenreCover entries. A missing key yields null, so AlternateCoverImages may be null.
        AlternateCoverImages = JsonConvert.DeserializeObject<List<GenreCover>>(JsonConvert.SerializeObject(alternativeCoverImages));

        // Tasks must be filled before the unlock below, which reads them through GetTask.
        Task.ParseTasks(this, Tasks, ConversionHelper.Get<List<object>>(data, "tasks", false, null));
        PreliminaryUnlocked = false;
        // Unlocking task 0 can cascade: if it is already completed, UnlockTask runs
        // OnTaskCompleted, which unlocks the next task, so several tasks may open and events may
        // fire during construction.
        if (StartState == MissionStartStateUnlocked && Tasks.Count > 0)
        {
            UnlockTask(0);
        }
        MetaData = new MissionMetaData(data);
        IsDirectLaunchEnabled = ConversionHelper.Get<bool>(data, "direct_launch", true, false);
    }

    public Syllabus Syllabus { get; private set; }

    public string Id { get; private set; }

    public Mission ParentMission { get; private set; }

    public int Level { get; private set; }

    public string Category { get; private set; }

    public string FormattedCategory
    {
        get { return StringFormatter.GetCategoryName(Category); }
    }

    public GenreCover CoverImage { get; private set; }

    public List<GenreCover> AlternateCoverImages { get; private set; }

    public string Title { get; private set; }

    public string Description { get; private set; }

    public List<string> Learnings { get; private set; }

    public string StartState { get; private set; }

    public MissionType MissionType { get; private set; }

    public List<Task> Tasks { get; private set; }

    public float CompletionRate { get; private set; }

    public MissionBadge Badge { get; set; }

    public bool IsStartup
    {
        get { return Category == StartCategory; }
    }

    public bool IsCategoryPlaceholder { get; private set; }

    public bool IsSkillTestPlaceholder { get; private set; }

    public bool IsDirectLaunchEnabled { get; set; }

    public bool PreliminaryUnlocked { get; private set; }

    /// <summary>
    /// With no tasks, the config start state decides; otherwise the first task's lock state stands
    /// for the whole mission.
    /// </summary>
    public bool IsLocked
    {
        get
        {
            if (Tasks.Count == 0)
            {
                return StartState == LockedState;
            }
            Task firstTask = GetTask(0);
            if (firstTask != null)
            {
                return firstTask.IsLocked;
            }
            return true;
        }
    }

    public bool IsSkillTest
    {
        get { return MissionType == MissionType.SkillTest; }
    }

    public bool IsStartOrKnowledge
    {
        get { return Category == StartCategory || Category == "Knowledge"; }
    }

    /// <summary>
    /// GetNextTaskIndex returns -1 when nothing is left, GetTask(-1) gives null, and the type test
    /// then fails, so such a mission is not auto playable.
    /// </summary>
    public bool IsAutoPlayable
    {
        get { return !IsLocked && CompletionRate < 1f && GetTask(GetNextTaskIndex()) is SongTask; }
    }

    /// <summary>
    /// Follows only the first child at each level and returns the first mission on that chain that
    /// is not fully completed, or null when the chain ends. Example: a first child at rate 1 whose
    /// own first child is at 0.5 yields that grandchild.
    /// </summary>
    public Mission NextMissionToPlay
    {
        get
        {
            List<Mission> children = GetChildren(false);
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
    /// Any locked task makes this false; a skill test also needs more than one task to count.
    /// </summary>
    public bool IsFullyUnlocked
    {
        get { return !Tasks.Any(task => task.IsLocked) && (!IsSkillTest || Tasks.Count > 1); }
    }

    [JsonProperty("meta")]
    public MissionMetaData MetaData { get; set; }

    RatingMeta IRateable.MetaData { get { return MetaData; } }

    string IRateable.RateableId
    {
        get { return Id; }
    }

    /// <summary>
    /// If the constructor throws for an entry, the exception is swallowed and the entry is skipped;
    /// if registering a task throws instead, mission is already set, so it is still stored. Returns
    /// the first startup mission in the order data is enumerated, or null.
    /// </summary>
    public static Mission ParseMissions(Dictionary<string, Mission> missions, Syllabus syllabus, Dictionary<string, object> data)
    {
        Mission startupMission = null;
        foreach (KeyValuePair<string, object> entry in data)
        {
            Mission mission = null;
            try
            {
                mission = new Mission(syllabus, entry.Key, ConversionHelper.Get<Dictionary<string, object>>(entry.Value, false, null));
                foreach (Task task in mission.Tasks)
                {
                    syllabus.Tasks.Add(task.Id, task);
                }
            }
            catch (Exception)
            {
            }

            if (mission != null)
            {
                missions[entry.Key] = mission;
                if (startupMission == null && mission.IsStartup)
                {
                    startupMission = mission;
                }
            }
        }

        // Runs only after every entry has been built. A child listed by several parents keeps
        // whichever parent is enumerated last.
        foreach (Mission parent in missions.Values)
        {
            foreach (Mission child in parent.GetChildren(false))
            {
                child.ParentMission = parent;
            }
        }
        return startupMission;
    }

    /// <summary>
    /// Only a locked mission is preliminarily unlocked, by opening its first task. Clearing relocks
    /// that first task only while the flag is set, and OnTaskCompleted clears the flag, so a real
    /// completion is not undone here.
    /// </summary>
    public void SetPreliminaryUnlock(bool unlock)
    {
        if (unlock)
        {
            if (!IsLocked)
            {
                return;
            }
            // Set before UnlockTask, because unlocking an already completed first task runs
            // OnTaskCompleted, which clears the flag again.
            PreliminaryUnlocked = true;
            UnlockTask(0);
            NotifyPropertyChanged();
        }
        else if (PreliminaryUnlocked)
        {
            PreliminaryUnlocked = false;
            if (Tasks.Count > 0)
            {
                GetTask(0).Lock();
                NotifyPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Visits this mission and, when the visitor returns true, recurses depth first into each
    /// resolvable unlock id. There is no visited set, so a mission reachable by two paths is
    /// visited once per path.
    /// </summary>
    public void Accept(Graph.IVisitor<Mission> visitor)
    {
        if (visitor.Visit(this))
        {
            foreach (string id in unlockIds)
            {
                Mission child = Syllabus.GetMission(id);
                if (child != null)
                {
                    child.Accept(visitor);
                }
            }
        }
    }

    /// <summary>
    /// The children are the missions named by the unlock ids, all parsed with the syllabus
    /// (ParseMissions), so they are loaded once the syllabus is; an id the syllabus lacks is logged.
    /// </summary>
    public void EnsureChildrenLoaded()
    {
        foreach (object id in unlockIds)
        {
            if (Syllabus.GetMission(id as string) == null)
                UnityEngine.Debug.LogWarning("Mission " + Id + ": unlock id " + id + " is not in the syllabus");
        }
    }

    /// <summary>
    /// Children are resolved anew on each call, and ids the syllabus lacks are dropped. With
    /// placeholders, several children become one category placeholder each; otherwise a child at a
    /// higher level that is not a skill test is wrapped in a skill test placeholder. Each
    /// placeholder's only unlock id is the wrapped child, so its own GetChildren leads back to the
    /// real mission.
    /// </summary>
    public List<Mission> GetChildren(bool withPlaceholders = false)
    {
        List<Mission> children = unlockIds
            .Select(id => Syllabus.GetMission(id as string))
            .Where(mission => mission != null)
            .ToList();

        if (withPlaceholders)
        {
            if (children.Count > 1)
            {
                return children.Select(CreateCategoryPlaceholder).ToList();
            }
            if (children.Any(child => child.Level > Level && !child.IsSkillTest))
            {
                return children.Select(CreateSkillTestPlaceholder).ToList();
            }
        }
        return children;
    }

    /// <summary>
    /// True when this task belongs to the mission and, with it, every task of the mission is done.
    /// </summary>
    public bool IsCompletedBy(Task task)
    {
        return Tasks != null && Tasks.Contains(task) && Tasks.All(t => t.IsCompleted);
    }

    public bool HasTask(Task task)
    {
        return Tasks.Contains(task);
    }

    public bool IsLastTask(Task task)
    {
        // A task not in the list gives index -1, so this is then true only for an empty list.
        // Example: with three tasks and the third passed, 3 == 2 + 1.
        return Tasks.Count == IndexOfTask(task) + 1;
    }

    /// <summary>
    /// UnlockNext runs before the badge and rate updates, and unlocking an already completed next
    /// task re-enters this method, so the chain passes every completed task before this call
    /// finishes.
    /// </summary>
    public void OnTaskCompleted(Task task, bool notify)
    {
        if (notify)
        {
            TaskEvents.TaskCompleted(task);
        }
        Syllabus.UpdateSkillLevels(task);
        PreliminaryUnlocked = false;
        UnlockNext(task);
        UpdateBadge();
        UpdateCompletionRate(notify);
        NotifyPropertyChanged();
    }

    public void UpdateCompletionRate(bool notify = false)
    {
        if (Tasks == null || Tasks.Count == 0)
        {
            CompletionRate = 0f;
            return;
        }

        float previousRate = CompletionRate;
        // Example: 3 tasks with 2 completed give 2/3, about 0.67; the float cast keeps integer
        // division from truncating it to 0.
        CompletionRate = (float)Tasks.Count(task => task.IsCompleted) / Tasks.Count;
        // MissionCompleted fires only when the rate rises to full completion, so repeated calls at
        // rate 1 do not raise it again.
        if (notify && CompletionRate >= 1f && CompletionRate > previousRate)
        {
            MissionEvents.MissionCompleted(this);
        }
        // Skill tests report their category level only when fully done, regular missions as soon
        // as their first task is done; Tasks[0] cannot be out of range because of the empty check
        // above.
        if ((IsSkillTest && CompletionRate >= 1f) || (!IsSkillTest && Tasks[0].IsCompleted))
        {
            ReportCategoryLevel();
        }
    }

    public void OnTaskChanged(Task task)
    {
        NotifyPropertyChanged();
    }

    public void ForceUnlock()
    {
        // A skill test is opened by marking all its tasks complete; any other mission only gets
        // its first task unlocked, and only while it is locked.
        if (IsSkillTest)
        {
            CompleteAllTasks();
        }
        else if (IsLocked)
        {
            UnlockTask(0);
        }
    }

    public GenreCover GetCoverImage(Genre genre = Genre.None)
    {
        if (AlternateCoverImages == null)
        {
            return CoverImage;
        }
        // Alternatives are matched by genre string; SingleOrDefault throws if two share a genre,
        // and no match falls back to the main cover.
        GenreCover image = AlternateCoverImages.SingleOrDefault(alternative => alternative.Genre == GenreConverter.GenreToString(genre));
        if (image != null)
        {
            return image;
        }
        return CoverImage;
    }

    private void ReportCategoryLevel()
    {
        Syllabus.MarkCategoryLevelReached(Level, Category);
    }

    /// <summary>
    /// A task that is still locked unlocks nothing. After the last task, the first task of each
    /// child mission is unlocked instead, which carries progress down the tree.
    /// </summary>
    private void UnlockNext(Task task)
    {
        if (task.IsLocked)
        {
            return;
        }
        int index = IndexOfTask(task);
        if (index >= 0)
        {
            if (index + 1 < Tasks.Count)
            {
                UnlockTask(index + 1);
            }
            else
            {
                List<Mission> children = GetChildren(false);
                foreach (Mission child in children)
                {
                    if (child.Tasks.Count > 0)
                    {
                        child.UnlockTask(0);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Out of range indexes are ignored. An already completed task reruns OnTaskCompleted without
    /// notification, so its follow-on unlocks still happen.
    /// </summary>
    private void UnlockTask(int index)
    {
        Task task = GetTask(index);
        if (task != null)
        {
            task.SetUnlocked();
            if (task.IsCompleted)
            {
                OnTaskCompleted(task, false);
            }
            NotifyPropertyChanged();
        }
    }

    public void CompleteAllTasks()
    {
        for (int i = 0; i < Tasks.Count; i++)
        {
            Tasks[i].SetCompletion(1f, false, false);
        }
    }

    /// <summary>
    /// lowestStars starts at 4 and only song tasks lower it, so a finished mission with no song
    /// tasks gets gold. Any incomplete task gives None at once. Example: star counts 4 and 3 give
    /// silver; 4 and 2 give None.
    /// </summary>
    private void UpdateBadge()
    {
        int lowestStars = 4;
        foreach (Task task in Tasks)
        {
            if (!task.IsCompleted)
            {
                Badge = MissionBadge.None;
                return;
            }
            if (task is SongTask && task.Stars < lowestStars)
            {
                lowestStars = task.Stars;
            }
        }

        if (lowestStars == 4)
        {
            Badge = MissionBadge.Gold;
        }
        else if (lowestStars == 3)
        {
            Badge = MissionBadge.Silver;
        }
        else
        {
            Badge = MissionBadge.None;
        }
    }

    public void RefreshBadge()
    {
        UpdateBadge();
        NotifyPropertyChanged();
    }

    public bool HasExerciseTask()
    {
        if (Tasks == null)
        {
            return false;
        }
        int count = Tasks.Count;
        for (int i = 0; i < count; i++)
        {
            if (Tasks[i] is MinigameTask)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Each part of each song task's syllabus song counts 3 possible stars; earned stars are capped
    /// at 3, and a part scoring above 3 adds 3 bonus stars. Example: parts at 4 and 2 stars give
    /// max 6, earned 5, bonus 3. Non-song tasks and songs that are not found are skipped.
    /// </summary>
    public void GetStarCounts(out int maxStars, out int earnedStars, out int bonusStars)
    {
        maxStars = 0;
        earnedStars = 0;
        bonusStars = 0;
        foreach (Task task in Tasks)
        {
            SongTask songTask = task as SongTask;
            if (songTask == null)
            {
                continue;
            }
            Song song = SingletonBehaviour<SongDataManager>.Instance.GetSyllabusSong(songTask.SongId);
            if (song == null)
            {
                continue;
            }
            for (int part = 0; part < song.AuxData.PartCount; part++)
            {
                int stars = SongProgress.GetPartStars(songTask.SongId, part);
                maxStars += 3;
                earnedStars += Math.Min(3, stars);
                if (stars > 3)
                {
                    bonusStars += 3;
                }
            }
        }
    }

    /// <summary>
    /// Picks the first incomplete task, then the first song task under 3 stars, then the first
    /// under 4, and otherwise returns -1.
    /// </summary>
    public int GetNextTaskIndex()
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
    /// An unfinished skill test has no next test. Otherwise the method walks down from this mission
    /// until it reaches a skill test. At each step it takes the first child in preferredCategory,
    /// or else the last child whose category equals this mission's own category. A completed test,
    /// a leaf, or no matching child gives null.
    /// </summary>
    public Mission FindNextSkillTest(string preferredCategory = null)
    {
        if (IsSkillTest && CompletionRate < 1f)
        {
            return null;
        }

        Mission current = this;
        while (true)
        {
            if (current != this && current.IsSkillTest)
            {
                if (current.CompletionRate >= 1f)
                {
                    return null;
                }
                return current;
            }

            List<Mission> children = current.GetChildren(false);
            if (children.Count == 0)
            {
                return null;
            }

            Mission preferred = null;
            Mission sameCategory = null;
            foreach (Mission child in children)
            {
                if (child.Category == Category)
                {
                    sameCategory = child;
                }
                if (preferredCategory != null && child.Category == preferredCategory)
                {
                    preferred = child;
                    break;
                }
            }

            if (preferred == null && sameCategory == null)
            {
                return null;
            }
            current = preferred != null ? preferred : sameCategory;
        }
    }

    public Mission GetRelatedSkillTest()
    {
        if (ParentMission.IsSkillTest)
        {
            return ParentMission;
        }
        return FindNextSkillTest(null);
    }

    /// <summary>
    /// Inverse of GetDepth: depths 4 and 5 both map to level 2.
    /// </summary>
    public static int LevelFromDepth(int depth)
    {
        return depth / 2;
    }

    public Task GetTask(int index)
    {
        Task task = null;
        if (Tasks.Count > index && index >= 0)
        {
            task = Tasks[index];
        }
        return task;
    }

    public int IndexOfTask(Task task)
    {
        return Tasks.IndexOf(task);
    }

    public int GetDepth()
    {
        // Each level takes two depth slots: skill tests and their placeholders get the even slot,
        // other missions the next one. Example: level 2 gives 4 for a skill test and 5 otherwise.
        return 2 * Level + (IsSkillTest || IsSkillTestPlaceholder ? 0 : 1);
    }

    public void Focus(bool animate, bool select, Action onComplete = null)
    {
        // The id is recorded even when no handler is attached.
        PrivarenSettings.LastMissionClicked = Id;
        if (FocusEvent != null)
        {
            FocusEvent(animate, select, onComplete);
        }
    }

    private static Mission CreateCategoryPlaceholder(Mission mission)
    {
        Mission placeholder = CreatePlaceholder(mission);
        placeholder.IsCategoryPlaceholder = true;
        return placeholder;
    }

    private static Mission CreateSkillTestPlaceholder(Mission mission)
    {
        Mission placeholder = CreatePlaceholder(mission);
        placeholder.IsSkillTestPlaceholder = true;
        return placeholder;
    }

    /// <summary>
    /// Copies only category, level and syllabus; the single unlock id points back to the wrapped
    /// mission.
    /// </summary>
    private static Mission CreatePlaceholder(Mission mission)
    {
        return new Mission
        {
            Category = mission.Category,
            unlockIds = new List<object> { mission.Id },
            Level = mission.Level,
            Syllabus = mission.Syllabus
        };
    }

    private List<string> ParseLearnings(string learnings)
    {
        List<string> result = new List<string>();
        if (!string.IsNullOrEmpty(learnings))
        {
            // Blank lines stay in the list as empty strings after trimming.
            result = learnings.Split('\n').Select(line => line.Trim()).ToList();
        }
        return result;
    }

    public void NotifyPropertyChanged()
    {
        if (PropertyChanged != null)
        {
            PropertyChanged();
        }
    }
}
