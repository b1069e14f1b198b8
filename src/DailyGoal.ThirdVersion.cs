/*
 * Keeps a history of weekly and daily activity read from JSON and tracks progress toward one
 * chosen daily goal. After Json.NET fills the fields, the OnDeserialized hooks give each week its
 * seven days, linked to the week and dated, then build the goal index and an ActiveGoal bound to
 * today's DayActivity. AddToTodaysProgress adds amounts to both today's and this week's totals,
 * updates the active-week and active-day counts, and broadcasts when the goal is reached again.
 * AddActivity puts weeks older than the first tracked one in front, so the last array element is
 * treated as the current week. The static targets and current day, week and date are shared by
 * every instance and read by the nested types.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using Newtonsoft.Json;

using UniRx;

/// <summary>
/// A daily goal is set to achieve a goal and win stars.
/// </summary>
public class DailyGoal
{
    /// <summary>
    /// The list of weeks for which model is tracked.
    /// </summary>
    [JsonProperty("weeks")]
    WeeklyActivity[] trackedWeeks;
    
    #region Properties
    /// <summary>
    /// Goal definitions that can be picked; Initialize copies them into ActivityGoalIndex keyed by
    /// type, a later entry of the same type replacing an earlier one.
    /// </summary>
    [JsonProperty("activity_goals")]
    BaseGoalActivity[] activityCatalog;
    [JsonProperty("activity_goal_selection")]
    public GoalActivityPick goalPick;

    /// <summary>
    /// Local date taken in Initialize; HasExpired compares today's date against it.
    /// </summary>
    DateTime lastWatchedTimestamp;

    #region Summary
    /// <summary>
    /// Static, so every instance and every DayActivity.IsActive check reads the same per-type
    /// thresholds; a type missing here never makes a day active.
    /// </summary>
    [JsonProperty("activity_targets")]
    public static Dictionary<ActivityType, int> ActivityTargets
    {
        get;
        private set;
    }
    [JsonConverter(typeof(FloatToIntJsonConverter))]
    [JsonProperty("active_days_target")]
    public static int ActiveDaysTarget
    {
        get;
        private set;
    }
    /// <summary>
    /// Getter for the current week day number. The week starts from Monday [0] to Sunday [6].
    /// </summary>
    [JsonProperty("current_day")]
    [JsonConverter(typeof(FloatToIntJsonConverter))]
    public static int CurrentWeekDayNumber
    {
        get;
        private set;
    }
    [JsonConverter(typeof(FloatToIntJsonConverter))]
    [JsonProperty("current_week")]
    public static int CurrentWeekNumber
    {
        get;
        private set;
    }
    [JsonProperty("current_date")]
    public static DateTime CurrentDate
    {
        get;
        private set;
    }
    [JsonProperty("active_weeks_total")]
    [JsonConverter(typeof(FloatToIntJsonConverter))]
    public int ActiveWeeksTotal
    {
        get;
        private set;
    }
    [JsonProperty("activity_earliest_date")]
    public DateTime EarliestWeekDateInHistory
    {
        get;   
        private set;
    }

    public ReactiveProperty<int> ActiveDayCountThisWeek
    {
        get;
        private set;
    }
    
    /// <summary>
    /// A symbol indexer for the goal activites.
    /// </summary>
    public Dictionary<ActivityType, BaseGoalActivity> ActivityGoalIndex
    {
        get;
        private set;
    }
    #endregion

    /// <summary>
    /// Indexed like CurrentWeekDayNumber, Monday at 0 through Sunday at 6.
    /// </summary>
    public static readonly string[] DayStringKeys = new string[] { "Mo", "Tu", "We", "Th", "Fr", "Sa", "Su" };
    public ActiveGoal GoalActivity
    {
        get;
        private set;
    }
    public DayActivity TodayActivity
    {
        // Uses the static day number as a key into the newest week's day dictionary;
        // WeeklyActivity.Initialize ensures keys 0 to 6 exist.
        get => trackedWeeks.Last().DailyActivity[CurrentWeekDayNumber];
    }
    public WeeklyActivity ThisWeekActivity
    {
        get => trackedWeeks.Last();
    }
    public WeeklyActivity FirstWeek
    {
        get => trackedWeeks.FirstOrDefault();
    }
    public bool HasExpired
    {
        // Becomes true once the local calendar day moves past the one captured at deserialization,
        // for example when the app stays open past midnight.
        get => DateTime.Now.Date != lastWatchedTimestamp;
    }
    #endregion
    #region Functions
    public static int? GetActiveThresholdFor(ActivityType activityType)
    {
        // Null means no threshold is defined for the type; if ActivityTargets itself is null this
        // throws, which DayActivity.IsActive catches.
        return ActivityTargets.ContainsKey(activityType)
            ? ActivityTargets[activityType]
            : null as int?;
    }
    /// <summary>
    /// Get daily activities
    /// </summary>
    /// <param name="weekCount"></param>
    /// <param name="weekNumberOffset"></param>
    /// <returns></returns>
    public DayActivity[] GetDaysActivity(
        int weekCount,
        int weekNumberOffset = 0)
    {
        return GoalActivityUtility.ToDailyActivity(GetWeeksActivity(weekCount, weekNumberOffset));
    }
    public WeeklyActivity[] GetWeeksActivity()
    {
        return trackedWeeks;
    }
    public WeeklyActivity[] GetWeeksActivity(
        int weekCount,
        int weekNumberOffset = 0)
    {
        // Counts from the oldest week: with 5 weeks, offset 1 and count 2 return the weeks at
        // positions 1 and 2; an offset past the end yields an empty array.
        return trackedWeeks
            .Skip(weekNumberOffset)
            .Take(weekCount)
            .ToArray();
    }

    public void AddToTodaysProgress(params UniRx.Tuple<ActivityType, int>[] hunks)
    {
        var todyaActivity = TodayActivity;
        var thisWeekActivity = ThisWeekActivity;
        // Captured before adding so a week that only now meets its target is counted once in
        // ActiveWeeksTotal.
        bool wasActive = thisWeekActivity.IsActive;
        // Reach count before the update; comparing it afterwards detects a newly crossed multiple
        // of the target.
        int oldReachCount = GoalActivity.TimesReached;
        foreach (var hunk in hunks)
        {
            try
            {
                // Negative amounts are clamped to zero, so progress can only grow.
                int value = Math.Max(0, hunk.Item2);
                todyaActivity[hunk.Item1] += value;
                thisWeekActivity[hunk.Item1] += value;
            }
            catch (Exception) { }
        }
        if (!wasActive && thisWeekActivity.IsActive)
        {
            ActiveWeeksTotal++;
        }
        // Set on every call so subscribers see the week's current active-day count.
        ActiveDayCountThisWeek.Value = ThisWeekActivity.ActiveDaysTotal;

        // Example: target 600 seconds and 500 already done, adding 200 gives 700 / 600 = 1 against
        // 0 before, so a completion is broadcast.
        if (oldReachCount < GoalActivity.TimesReached)
        {
            DailyGoalEvents.BroadcastActivityCompleted(GoalActivity);
        }
    }
    public void AddActivity(WeeklyActivityCollection addedActivity)
    {
        var firstWeek = FirstWeek;
        if (firstWeek != null)
        {
            // Mutates the passed collection, dropping any incoming week dated on or after the
            // first tracked week so no week is stored twice.
            addedActivity.RemoveOverlapWith(firstWeek.Date);
        }
        if (addedActivity.Length == 0)
        {
            // Do nothing
            return;
        }

        // Incoming weeks go in front, keeping older history first and the current week last.
        var weekActivity = addedActivity.WeeklyActivity.ToList();
        weekActivity.AddRange(trackedWeeks.ToList());
        trackedWeeks = weekActivity.ToArray();
    }
    #endregion

    [OnDeserialized]
    void Initialize(StreamingContext context)
    {
        // Json.NET completes nested objects before this hook, so the weeks already hold their
        // seven linked days here.
        ActiveDayCountThisWeek = new ReactiveProperty<int>(ThisWeekActivity.ActiveDaysTotal);
        lastWatchedTimestamp = DateTime.Now.Date;
        ActivityGoalIndex = new Dictionary<ActivityType, BaseGoalActivity>();
        foreach(var option in activityCatalog)
        {
            ActivityGoalIndex[option.Type] = option;
        }
        // Throws if the picked type has no catalog entry or its target key is missing; the goal
        // follows the DayActivity that is today's at this moment.
        GoalActivity = new ActiveGoal(ActivityGoalIndex[goalPick.Type], goalPick, TodayActivity);
    }

    public class WeeklyActivityCollection
    {
        public WeeklyActivityCollection() { }
        /// <summary>
        /// Data object containing activity progress of each weekday.
        /// </summary>
        [JsonProperty("weeks")]
        public WeeklyActivity[] WeeklyActivity
        {
            get;
            private set;
        }
        /// <summary>
        /// A quick access to a weekly activity by week number
        /// </summary>
        /// <param name="weekNumber"></param>
        /// <returns></returns>
        public WeeklyActivity this[int weekNumber]
        {
            // The index is a position in the array, not matched against WeekNumber.
            get => WeeklyActivity[weekNumber];
        }
        /// <summary>
        /// The number of weeks tracked.
        /// </summary>
        public int Length
        {
            // A collection whose array was never set, such as Empty, reports zero length.
            get => WeeklyActivity != null ? WeeklyActivity.Length : 0;
        }

        public void RemoveOverlapWith(DateTime dateTime)
        {
            if(Length == 0
                || !WeeklyActivity.Any(activity => activity.Date >= dateTime))
            {
                // Do nothing if it's empty
                // Do nothing if there's no candidate for deletion
                return;
            }
            // Keeps only weeks dated strictly before the given date.
            WeeklyActivity = WeeklyActivity.Where(activity => activity.Date < dateTime).ToArray();
            // Remove all overlaped or outdated activities
        }

        /// <summary>
        /// Shared instance with no weeks; RemoveOverlapWith returns early on it, so that path
        /// leaves it untouched.
        /// </summary>
        public static readonly WeeklyActivityCollection Empty = new WeeklyActivityCollection();
    }

    public class WeeklyActivity : ActivityHunk
    {
        /// <summary>
        /// The week number
        /// </summary>
        [JsonConverter(typeof(FloatToIntJsonConverter))]
        [JsonProperty("week_number")]
        public int WeekNumber
        {
            get;
            private set;
        }
        [JsonConverter(typeof(FloatToIntJsonConverter))]
        [JsonProperty("active_days_target")]
        public int ActiveDaysTarget
        {
            get;
            private set;
        }
        /// <summary>
        /// A symbolic array of JSON object. Used for parsing in by JsonConvert.DeserializeObject
        /// </summary>
        [JsonProperty("days")]
        public Dictionary<int, DayActivity> DailyActivity
        {
            get;
            private set;
        }
        public override bool IsActive
        {
            // Uses this week's own target, not the static ActiveDaysTarget.
            get => ActiveDaysTotal >= ActiveDaysTarget;
        }
        public override bool IsOngoing
        {
            // Ongoing only when the week number matches and the week starts on the current date
            // minus the day number, e.g. a Thursday (3) needs a week dated three days earlier.
            get => WeekNumber == CurrentWeekNumber && Date == CurrentDate.AddDays(-CurrentWeekDayNumber);
        }
        public int ActiveDaysTotal
        {
            // Counts every dictionary entry, including any deserialized key outside 0 to 6.
            get => DailyActivity.Count(entry => entry.Value.IsActive);
        }
        [OnDeserialized]
        void Initialize(StreamingContext context)
        {
            for(int i = 0; i < 7; ++i)
            {
                if (!DailyActivity.ContainsKey(i))
                {
                    // Fills gaps so every weekday from 0 to 6 has an entry.
                    DailyActivity[i] = new DayActivity();
                }
                // Parent must be set before IndexInWeek, whose setter reads the parent's date.
                DailyActivity[i].ParentWeeklyActivity = this;
                DailyActivity[i].IndexInWeek = i;
            }
        }
    }

    /// <summary>
    /// The activity of a single day within a week.
    /// </summary>
    public class DayActivity : ActivityHunk
    {
        /// <summary>
        /// Null until first assigned; the getter throws while it is still null.
        /// </summary>
        int? indexInWeek;

        public DayActivity() { }

        public int IndexInWeek
        {
            get => indexInWeek.Value;
            set
            {
                // Only the first assignment counts; later ones are ignored, so Date stays fixed.
                if (indexInWeek.HasValue)
                {
                    return;
                }
                indexInWeek = Mathf.Clamp(value, 0, 7);
                // Replaces any deserialized day date with the week's start plus the index.
                Date = ParentWeeklyActivity.Date.AddDays(indexInWeek.Value);
            }
        }
        public override bool IsActive
        {
            get
            {
                try
                {
                    // A day is active as soon as any type with a threshold meets it, e.g. Time
                    // threshold 600 and 900 seconds recorded.
                    foreach (ActivityType activityType in Enum.GetValues(typeof(ActivityType)))
                    {
                        int? threshold = GetActiveThresholdFor(activityType);
                        if (!threshold.HasValue)
                        {
                            continue;
                        }
                        if (this[activityType] >= threshold.Value)
                        {
                            return true;
                        }
                    }
                }
                catch (Exception) { }
                // Reached when no threshold is met or an exception ends the loop; the base value
                // is false.
                return base.IsActive;
            }
        }
        public override bool IsOngoing
        {
            get => ParentWeeklyActivity.IsOngoing && Date == CurrentDate;
        }
        public WeeklyActivity ParentWeeklyActivity
        {
            get;
            set;
        }
    }

    /// <summary>
    /// The activity summary.
    /// </summary>
    public class ActivityHunk
    {
        public ActivityHunk() { }

        /// <summary>
        /// A star-based index indicating the improvement and knowledge recall.
        /// </summary>
        [JsonConverter(typeof(FloatToIntJsonConverter))]
        [JsonProperty("stars")]
        public int StarCount
        {
            get;
            private set;
        }
        [JsonConverter(typeof(FloatToIntJsonConverter))]
        [JsonProperty("time")]
        public int Seconds
        {
            get;
            private set;
        }
        [JsonConverter(typeof(FloatToIntJsonConverter))]
        [JsonProperty("notes")]
        public int NoteCount
        {
            get;
            private set;
        }
        [JsonProperty("chords")]
        [JsonConverter(typeof(FloatToIntJsonConverter))]
        public int ChordCount
        {
            get;
            private set;
        }
        [JsonProperty("date")]
        public DateTime Date
        {
            get;
            protected set;
        }

        /// <summary>
        /// Track if a day is active. An active day is one in which the user performs a daily activity
        /// such as studying, practicing, etc.
        /// </summary>
        public virtual bool IsActive
        {
            get => false;
        }
        /// <summary>
        /// Track if a day is still ongoing within the day.
        /// </summary>
        public virtual bool IsOngoing
        {
            get => false;
        }
        public TimeSpan Duration
        {
            get => TimeSpan.FromSeconds(Seconds);
        }
        /// <summary>
        /// An indexer.
        /// </summary>
        /// <param name="activityType"></param>
        /// <returns></returns>
        public int this[ActivityType activityType]
        {
            get
            {
                switch (activityType)
                {
                    case ActivityType.Stars: return StarCount;
                    case ActivityType.Time: return Seconds;
                    case ActivityType.Notes: return NoteCount;
                    case ActivityType.Chords: return ChordCount;
                    // Read-only sum; the setter has no case for it and throws.
                    case ActivityType.NotesAndChords: return NoteCount + ChordCount;
                    default:
                        throw new ArgumentException(string.Format("[ActivityHunk] No source defined for the activity type '{0}'.", activityType));
                }
            }
            set
            {
                switch (activityType)
                {
                    case ActivityType.Stars: StarCount = value; break;
                    case ActivityType.Time: Seconds = value; break;
                    case ActivityType.Notes: NoteCount = value; break;
                    case ActivityType.Chords: ChordCount = value; break;
                    default:
                        throw new ArgumentException(string.Format("[ActivityHunk] No source defined for the activity type '{0}'.", activityType));
                }
            }
        }
        /// <summary>
        /// Delegates the scaling of the raw value to GoalActivityUtility.ScaleActivity.
        /// </summary>
        public float GetActivityScaled(ActivityType activityType)
        {
            return GoalActivityUtility.ScaleActivity(activityType, this[activityType]);
        }
    }

    public class BaseGoalActivity
    {
        public BaseGoalActivity() { }
        [JsonProperty("type")]
        public ActivityType Type
        {
            get;
            private set;
        }
        [JsonProperty("targets")]
        public Dictionary<int, int> TargetCatalog
        {
            get;
            private set;
        }
        [JsonConverter(typeof(FloatToIntJsonConverter))]
        [JsonProperty("best")]
        public int Best
        {
            get;
            private set;
        }
        public KeyValuePair<int, int> GetTarget(int targetKey)
        {
            // Pairs the key with its target value; a missing key throws.
            return new KeyValuePair<int, int>(targetKey, TargetCatalog[targetKey]);
        }
    }

    public class GoalActivityPick
    {
        [JsonConstructor]
        public GoalActivityPick(ActivityType? type, int target_key)
        {
            // A missing or null type falls back to Time; parameter names match the JSON keys.
            Type = type.HasValue ? type.Value : ActivityType.Time;
            TargetKey = target_key;
        }
        public ActivityType Type
        {
            get;
            private set;
        }
        public int TargetKey
        {
            get;
            private set;
        }
    }

    public class ActiveGoal
    {
        readonly BehaviorSubject<ActiveGoal> behaviorSubject;

        int bestCount;
        int numCompletions;
        public ActiveGoal(BaseGoalActivity referenceActivity, GoalActivityPick goalPick, ActivityHunk activityHunk)
        {
            ActivityHunk = activityHunk;
            // A BehaviorSubject starting with this instance, so a new subscriber immediately
            // receives the current goal.
            behaviorSubject = new BehaviorSubject<ActiveGoal>(this);

            // ActivityHunk must be set first because update reads TimesReached, which reads the
            // hunk.
            update(referenceActivity, goalPick.TargetKey);
        }
        public ActivityType Type
        {
            get;
            private set;
        }
        public KeyValuePair<int, int> Target
        {
            get;
            private set;
        }
        /// <summary>
        /// Summary of activity so far through.
        /// </summary>
        public ActivityHunk ActivityHunk
        {
            get;
            private set;
        }
        public KeyValuePair<int, int> TargetScaled
        {
            get => new KeyValuePair<int, int>(Target.Key, GoalActivityUtility.ScaleActivity(Type, Target.Value));
        }
        public int CurrentCount
        {
            get => ActivityHunk[Type];
        }
        public int CurrentCountScaled
        {
            // The scaled float is truncated toward zero.
            get => (int)ActivityHunk.GetActivityScaled(Type);
        }
        public int Best
        {
            get
            {
                // Reading this raises the stored best to the current count, so the getter changes
                // state.
                int cnt = CurrentCount;
                if(cnt > bestCount)
                {
                    bestCount = cnt;
                }
                return bestCount;
            }
        }
        public int TimesReached
        {
            // Integer division: 1300 against a target of 600 gives 2; a target value of 0 throws
            // DivideByZeroException.
            get => CurrentCount / Target.Value;
        }
        public bool WasTargetReached
        {
            get => TimesReached > 0;
        }
        public bool ShouldNotifyCompletion
        {
            get
            {
                var currentReachCount = TimesReached;
                // Consumes the change: returns true once per rise in TimesReached, then records
                // the new count so the next read is false.
                var shouldNotify = currentReachCount > numCompletions;
                numCompletions = currentReachCount;
                return shouldNotify;
            }
        }
        public UniRx.IObservable<ActiveGoal> HasChanged
        {
            get => behaviorSubject.AsObservable();
        }

        public void Reset(BaseGoalActivity referenceActivity, int targetKey)
        {
            // Compared before update overwrites Type and Target; subscribers and the broadcast
            // fire only when type or key really changed, though Best is reloaded either way.
            bool wasChanged = referenceActivity.Type != Type || targetKey != Target.Key;
            update(referenceActivity, targetKey);
            if (wasChanged)
            {
                behaviorSubject.OnNext(this);
                DailyGoalEvents.BroadcastGoalChanged(this);
            }
        }
        void update(BaseGoalActivity referenceActivity, int targetKey)
        {
            Type = referenceActivity.Type;
            Target = referenceActivity.GetTarget(targetKey);
            bestCount = referenceActivity.Best;
            // Starts at the current reach count so switching goals does not report completions
            // already achieved.
            numCompletions = TimesReached;
        }
    }
}
