/*
 * Holds practice activity read from JSON: an instance keeps an array of weeks, oldest first, and
 * each week keeps a dictionary of days, while static members hold the daily goals, per-type
 * targets and the current week, day and date that the weeks and days compare against. After
 * deserialization each week fills in its seven days and links them back to itself, and the
 * instance publishes this week's active-day count and records the load date. AddProgress adds new
 * counts to today and this week, and PrependHistory puts older weeks in front of the loaded ones.
 * The last week must be the current week, since TodayActivity, ThisWeekActivity and AddProgress
 * read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using UniRx;
using UnityEngine;
using Newtonsoft.Json;

public partial class ActivityData {
    public class ActivityHistory {
        /// <summary>
        /// Shared instance with no weeks, so Length is 0 and RemoveWeeksFrom returns without
        /// changing it.
        /// </summary>
        public static readonly ActivityData.ActivityHistory Empty = new ActivityData.ActivityHistory();

        [JsonProperty("weeks")]
        public ActivityData.WeekActivity[] WeeklyActivity {
            get; private set;
        }

        public ActivityData.WeekActivity this[int index] {
            get { return this.WeeklyActivity[index]; }
        }

        public int Length {
            get { return this.WeeklyActivity != null ? this.WeeklyActivity.Length : 0; }
        }

        /// <summary>
        /// Keeps only weeks dated strictly before date. For example, with weeks starting at days 0,
        /// 7 and 14 and date at day 7, only the day-0 week remains. The early return skips
        /// rebuilding the array when nothing would be removed.
        /// </summary>
        public void RemoveWeeksFrom(DateTime date) {
            if (this.Length == 0 || !this.WeeklyActivity.Any(week => week.Date >= date)) {
                return;
            }
            this.WeeklyActivity = this.WeeklyActivity.Where(week => week.Date < date).ToArray();
        }
    }

    public class WeekActivity : ActivityData.ActivityHunk {
        [JsonProperty("week_number"), JsonConverter(typeof(FloatToIntJsonConverter))]
        public int WeekNumber {
            get; private set;
        }

        [JsonProperty("active_days_target"), JsonConverter(typeof(FloatToIntJsonConverter))]
        public int ActiveDaysTarget {
            get; private set;
        }

        [JsonProperty("days")]
        public Dictionary<int, ActivityData.DayActivity> DailyActivity {
            get; private set;
        }

        public override bool IsActive {
            // A target of 0 makes every week active. With a target of 3, a week with exactly three
            // active days counts.
            get { return this.ActiveDaysTotal >= this.ActiveDaysTarget; }
        }

        public override bool IsOngoing {
            get {
                // The week must have the current week number and also start CurrentWeekDayNumber
                // days before CurrentDate. For example, with day number 2 the week's date must be
                // two days before the current date.
                return this.WeekNumber == ActivityData.CurrentWeekNumber && this.Date == ActivityData.CurrentDate.AddDays(-ActivityData.CurrentWeekDayNumber);
            }
        }

        public int ActiveDaysTotal {
            // Counts days by their own IsActive, so it depends on per-day targets, not on the
            // week's totals.
            get { return this.DailyActivity.Count(day => day.Value.IsActive); }
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context) {
            for (int i = 0; i < 7; ++i) {
                if (!this.DailyActivity.ContainsKey(i))
                    this.DailyActivity[i] = new ActivityData.DayActivity();

                this.DailyActivity[i].ParentWeeklyActivity = this;
                this.DailyActivity[i].IndexInWeek = i;
            }
        }
    }

    public class DayActivity : ActivityData.ActivityHunk {
        /// <summary>
        /// Caches one progress object per type, so a progress object's remembered completion count
        /// lasts across calls for this day.
        /// </summary>
        private readonly Dictionary<ActivityType, ActivityData.DailyGoalProgress> goalProgress;

        private int? indexInWeek;

        public DayActivity() {
            this.goalProgress = new Dictionary<ActivityType, ActivityData.DailyGoalProgress>();
        }

        public int IndexInWeek {
            // Reading this before it is set throws, because the nullable has no value.
            get { return this.indexInWeek.Value; }
            set {
                // Only the first assignment takes effect; later ones are ignored, so a day's index
                // and date are fixed once linked.
                if (this.indexInWeek.HasValue) {
                    return;
                }
                this.indexInWeek = Mathf.Clamp(value, 0, 7);
                this.Date = this.ParentWeeklyActivity.Date.AddDays(this.indexInWeek.Value);
            }
        }

        public override bool IsActive {
            // The day is active if any type with a target in ActivityTargets meets it; for
            // example, a Stars target of 5 is met by 5 stars. Types without a target are skipped.
            // An exception, such as the indexer throwing for an unhandled type, ends the whole
            // loop and leaves the base result, false.
            get {
                try {
                    foreach (ActivityType type in Enum.GetValues(typeof(ActivityType))) {
                        int? target = ActivityData.GetActivityTarget(type);
                        if (target == null) {
                            continue;
                        }
                        if (this[type] >= target.Value) {
                            return true;
                        }
                    }
                }
                catch (Exception) {
                    // ignore
                }

                return base.IsActive;
            }
        }

        public override bool IsOngoing {
            // The day must be inside the ongoing week and fall on CurrentDate.
            get { return this.ParentWeeklyActivity.IsOngoing && this.Date == ActivityData.CurrentDate; }
        }

        public ActivityData.WeekActivity ParentWeeklyActivity { get; set; }

        /// <summary>
        /// Returns null for types with no daily goal. Otherwise it creates the progress object on
        /// the first request and returns that same object afterwards.
        /// </summary>
        public ActivityData.DailyGoalProgress GetGoalProgress(ActivityType type) {
            if (!ActivityData.DailyGoals.ContainsKey(type)) {
                return null;
            }

            if (!this.goalProgress.ContainsKey(type)) {
                this.goalProgress[type] = new ActivityData.DailyGoalProgress(type, ActivityData.DailyGoals[type], this);
            }

            return this.goalProgress[type];
        }
    }

    /// <summary>
    /// Base for weeks and days. It holds the date and the counters read from JSON, and both
    /// subclasses override IsActive and IsOngoing.
    /// </summary>
    public class ActivityHunk {
        [JsonProperty("date")]
        public DateTime Date {
            get; protected set;
        }

        public virtual bool IsActive {
            get { return false; }
        }

        public virtual bool IsOngoing {
            get { return false; }
        }

        public TimeSpan Duration {
            get { return TimeSpan.FromSeconds(this.Seconds); }
        }

        [JsonProperty("stars"), JsonConverter(typeof(FloatToIntJsonConverter))]
        public int StarCount {
            get; private set;
        }

        [JsonProperty("time"), JsonConverter(typeof(FloatToIntJsonConverter))]
        public int Seconds {
            get; private set;
        }

        [JsonProperty("notes"), JsonConverter(typeof(FloatToIntJsonConverter))]
        public int NoteCount {
            get; private set;
        }

        [JsonProperty("chords"), JsonConverter(typeof(FloatToIntJsonConverter))]
        public int ChordCount {
            get; private set;
        }

        /// <summary>
        /// NotesAndChords can be read as the sum of notes and chords but cannot be set: the setter
        /// has no case for it and throws. A compound assignment such as "+=" on that type therefore
        /// throws at the write, after the read succeeds.
        /// </summary>
        public int this[ActivityType type] {
            get {
                switch (type) {
                case ActivityType.Stars:
                    return StarCount;

                case ActivityType.Time:
                    return Seconds;

                case ActivityType.Notes:
                    return NoteCount;

                case ActivityType.Chords:
                    return ChordCount;

                case ActivityType.NotesAndChords:
                    return NoteCount + ChordCount;

                default: 
                    throw new ArgumentException(string.Format("[ActivityHunk] No source defined for the activity type '{0}'.", type));
                }
            }
            set {
                switch (type) {
                case ActivityType.Stars:
                    StarCount = value;
                    break;

                case ActivityType.Time:
                    Seconds = value;
                    break;

                case ActivityType.Notes:
                    NoteCount = value;
                    break;

                case ActivityType.Chords:
                    ChordCount = value;
                    break;
                default:
                    throw new ArgumentException(string.Format("[ActivityHunk] No source defined for the activity type '{0}'.", type));
                }
            }
        }

        /// <summary>
        /// Time is given in whole minutes rounded up; for example, 61 seconds gives 2, while 0
        /// gives 0. Other types return the raw count.
        /// </summary>
        public float GetScaledValue(ActivityType type) {
            switch (type) {
            case ActivityType.Time:
                return (float) Math.Ceiling(TimeSpan.FromSeconds(this.Seconds).TotalMinutes);
            
            default: 
                return this[type];
            }
        }
    }

    public class DailyGoal {
        [JsonProperty("target"), JsonConverter(typeof(FloatToIntJsonConverter))]
        public int Target {
            get; private set;
        }

        [JsonProperty("best"), JsonConverter(typeof(FloatToIntJsonConverter))]
        public int Best {
            // Settable so that DailyGoalProgress.Best can raise the stored record.
            get; set;
        }

        [JsonProperty("is_enabled")]
        public bool IsEnabled {
            get; set;
        }
    }

    public class DailyGoalProgress {
        private ActivityData.ActivityHunk activity;
        private int lastTimesReached;

        /// <summary>
        /// activity and Goal are assigned before TimesReached is read, because it uses both.
        /// Starting lastTimesReached at the current value means completions already reached before
        /// creation do not trigger a notification.
        /// </summary>
        public DailyGoalProgress(ActivityType type, ActivityData.DailyGoal goal, ActivityData.ActivityHunk activity) {
            this.activity = activity;
            this.Goal = goal;
            this.Type = type;
            this.lastTimesReached = this.TimesReached;
        }

        public ActivityData.DailyGoal Goal { get; private set; }

        public ActivityType Type { get; private set; }

        public int CurrentCount {
            get { return this.activity[this.Type]; }
        }

        public int CurrentCountScaled {
            get { return (int) this.activity.GetScaledValue(this.Type); }
        }

        public int Target {
            get { return this.Goal.Target; }
        }

        public int TargetScaled {
            get {
                switch (this.Type) {
                case ActivityType.Time:
                    // Truncates, unlike the rounded-up current count; for example, a 90-second
                    // target shows as 1 minute.
                    return (int) TimeSpan.FromSeconds(this.Goal.Target).TotalMinutes;

                default: 
                    return this.Target;
                }
            }
        }

        public int Best {
            // Reading this has a side effect. A higher current count is written into the
            // DailyGoal, which the static DailyGoals dictionary holds and every day's progress for
            // this type shares.
            get {
                int currentCount = this.CurrentCount;
                if (currentCount > this.Goal.Best) {
                    this.Goal.Best = currentCount;
                }
                return this.Goal.Best;
            }
        }

        public int TimesReached {
            get {
                if (!this.Goal.IsEnabled) {
                    return 0;
                }
                // Integer division counts whole completions; for example, a target of 300 with a
                // count of 650 gives 2. An enabled goal needs a nonzero target, or the division
                // throws.
                return this.CurrentCount / this.Goal.Target;
            }
        }

        public bool WasTargetReached {
            get { return this.TimesReached > 0; }
        }

        public bool ShouldNotifyCompletion {
            // Each read updates the remembered count, so a crossing is reported once. For example,
            // if the remembered count is 1 and it is now 2, the first read returns true and a
            // second read returns false.
            get {
                int timesReached = this.TimesReached;
                bool shouldNotify = timesReached > this.lastTimesReached;
                this.lastTimesReached = timesReached;
                return shouldNotify;
            }
        }
    }

    [JsonProperty("daily_goals")]
    public static Dictionary<ActivityType, ActivityData.DailyGoal> DailyGoals {
        get; private set;
    }

    [JsonProperty("activity_targets")]
    public static Dictionary<ActivityType, int> ActivityTargets {
        get; private set;
    }

    [JsonProperty("active_days_target"), JsonConverter(typeof(FloatToIntJsonConverter))]
    public static int ActiveDaysTarget {
        get; private set;
    }

    [JsonProperty("current_day"), JsonConverter(typeof(FloatToIntJsonConverter))]
    public static int CurrentWeekDayNumber {
        get; private set;
    }

    [JsonProperty("current_week"), JsonConverter(typeof(FloatToIntJsonConverter))]
    public static int CurrentWeekNumber {
        get; private set;
    }

    [JsonProperty("current_date")]
    public static DateTime CurrentDate {
        get; private set;
    }

    [JsonProperty("active_weeks_total"), JsonConverter(typeof(FloatToIntJsonConverter))]
    public static int ActiveWeeksTotal {
        get; private set;
    }

    [JsonProperty("activity_earliest_date")]
    public static DateTime EarliestWeekDate {
        get; private set;
    }

    /// <summary>
    /// Created in the static constructor and updated on load and after AddProgress, so observers
    /// receive this week's active-day count.
    /// </summary>
    public static ReactiveProperty<int> ActiveDayCountThisWeek {
        get; private set;
    }

    /// <summary>
    /// Ordered so that a day's IndexInWeek selects its label.
    /// </summary>
    public static readonly string[] DayStringKeys;

    /// <summary>
    /// Oldest week first; the last entry is treated as the current week. An empty array makes
    /// Last() throw in the members that read it.
    /// </summary>
    [JsonProperty("weeks")]
    private ActivityData.WeekActivity[] weeks;

    private DateTime loadedDate;

    static ActivityData() {
        DayStringKeys = new[] { "Mo", "Tu", "We", "Th", "Fr", "Sa", "Su" };

        ActiveDayCountThisWeek = new ReactiveProperty<int>();
    }

    public static bool HasMoreHistory {
        get; private set;
    }

    public ActivityData.DayActivity TodayActivity {
        // CurrentWeekDayNumber is used as a key into the last week's days.
        get { return this.weeks.Last().DailyActivity[CurrentWeekDayNumber]; }
    }

    public ActivityData.WeekActivity ThisWeekActivity {
        get { return this.weeks.Last(); }
    }

    public ActivityData.WeekActivity FirstWeek {
        get { return this.weeks.FirstOrDefault(); }
    }

    public bool HasExpired {
        // Compares local dates, so the data counts as expired once the local day changes after
        // loading.
        get { return DateTime.Now.Date != this.loadedDate; }
    }
    
    public static int? GetActivityTarget(ActivityType type) {
        return ActivityTargets.ContainsKey(type) ? (int?) ActivityTargets[type] : null;
    }

    /// <summary>
    /// Flattens the chosen weeks into their days, sorted by date.
    /// </summary>
    public ActivityData.DayActivity[] GetDailyActivities(int count, int skip = 0) {
        return ActivityDataExtensions.ToDailyActivities(this.GetWeeks(count, skip));
    }

    public ActivityData.WeekActivity[] GetAllWeeks() {
        // Returns the stored array itself, not a copy.
        return this.weeks;
    }

    public ActivityData.WeekActivity[] GetWeeks(int count, int skip = 0) {
        // Counts from the oldest week; for example, with ten weeks, count 4 and skip 2 return
        // weeks 2 to 5.
        return this.weeks.Skip(skip).Take(count).ToArray();
    }

    public void AddProgress(params UniRx.Tuple<ActivityType, int>[] progress) {
        ActivityData.DayActivity activityToday = this.TodayActivity;
        ActivityData.WeekActivity activityThisWeek = this.ThisWeekActivity;
        // Taken before adding, so ActiveWeeksTotal grows only when this call turns the week from
        // inactive to active.
        bool wasAlreadyActive = activityThisWeek.IsActive;

        foreach (UniRx.Tuple<ActivityType, int> entry in progress) {
            try {
                // Negative amounts are treated as 0. The day is updated before the week, and each
                // entry has its own try, so one throwing entry leaves the others applied.
                int additionalValue = Math.Max(0, entry.Item2);
                activityToday[entry.Item1] += additionalValue;
                activityThisWeek[entry.Item1] += additionalValue;
            }
            catch (Exception) {
            }
        }
        
        if (!wasAlreadyActive && activityThisWeek.IsActive) {
            ++ActiveWeeksTotal;
        }

        ActiveDayCountThisWeek.Value = this.ThisWeekActivity.ActiveDaysTotal;
    }

    public void PrependHistory(ActivityData.ActivityHistory history) {
        // Weeks in history on or after the first loaded week are dropped so no week appears twice;
        // note that this changes the history object passed in.
        ActivityData.WeekActivity firstWeek = this.FirstWeek;
        if (firstWeek != null) {
            history.RemoveWeeksFrom(firstWeek.Date);
        }

        if (history.Length == 0) {
            return;
        }

        var combinedWeeks = history.WeeklyActivity.ToList();
        combinedWeeks.AddRange(this.weeks.ToList());
        this.weeks = combinedWeeks.ToArray();

        // More history exists while the earliest loaded week is still later than the earliest date
        // the data reports.
        HasMoreHistory = this.weeks.Length != 0 && this.weeks[0].Date > EarliestWeekDate;
    }

    [OnDeserialized]
    private void OnDeserialized(StreamingContext context) {
        // The days are already complete here, because each WeekActivity's callback runs when that
        // week finishes deserializing, before this object's.
        ActiveDayCountThisWeek.Value = this.ThisWeekActivity.ActiveDaysTotal;
        this.loadedDate = DateTime.Now.Date;
        HasMoreHistory = this.weeks.Length != 0 && this.weeks[0].Date > EarliestWeekDate;
    }
}
