using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UniRx;

/// <summary>
/// The activity goal of the profile's activity answer: the kinds of goal the player may set (one per
/// activity type, each with its catalogue of targets) and the goal the player has set, measured
/// against today's activity.
/// </summary>
public partial class ActivityData
{
    /// <summary>
    /// A kind of goal: its activity type, the targets to choose from (catalogue key to target value,
    /// in the type's own unit: seconds for Time) and the best count the player reached.
    /// </summary>
    public class BaseGoalActivity
    {
        [JsonProperty("type")]
        public ActivityType Type { get; private set; }

        [JsonProperty("targets")]
        public Dictionary<int, int> TargetCatalog { get; private set; }

        [JsonProperty("best"), JsonConverter(typeof(FloatToIntJsonConverter))]
        public int Best { get; set; }
    }

    /// <summary>
    /// The goal the player has set: one kind of goal and the key of one of its targets. Counts are
    /// read from today's activity. HasChanged gives the goal at once and again after each Reset.
    /// </summary>
    public class WeeklyGoal
    {
        [JsonProperty("type")]
        private ActivityType type;

        [JsonProperty("target_key"), JsonConverter(typeof(FloatToIntJsonConverter))]
        private int targetKey;

        private BaseGoalActivity goal;
        private BehaviorSubject<WeeklyGoal> changed;

        public ActivityType Type
        {
            get { return type; }
        }

        /// <summary>The catalogue key and value of the chosen target; value 0 when the key is not in the catalogue.</summary>
        public KeyValuePair<int, int> Target
        {
            get
            {
                int value;
                if (goal == null || goal.TargetCatalog == null || !goal.TargetCatalog.TryGetValue(targetKey, out value))
                {
                    value = 0;
                }
                return new KeyValuePair<int, int>(targetKey, value);
            }
        }

        /// <summary>The target as shown: Time in whole minutes (truncated), other types as they are.</summary>
        public KeyValuePair<int, int> TargetScaled
        {
            get
            {
                var target = Target;
                return new KeyValuePair<int, int>(target.Key, type == ActivityType.Time ? (int)TimeSpan.FromSeconds(target.Value).TotalMinutes : target.Value);
            }
        }

        /// <summary>Today's activity the goal is measured against.</summary>
        public ActivityHunk ActivityHunk { get; private set; }

        public int CurrentCount
        {
            get { return ActivityHunk != null ? ActivityHunk[type] : 0; }
        }

        public int CurrentCountScaled
        {
            get { return ActivityHunk != null ? (int)ActivityHunk.GetScaledValue(type) : 0; }
        }

        /// <summary>Reading this also raises the kind's best when today's count is higher.</summary>
        public int Best
        {
            get
            {
                if (goal == null)
                {
                    return CurrentCount;
                }
                if (CurrentCount > goal.Best)
                {
                    goal.Best = CurrentCount;
                }
                return goal.Best;
            }
        }

        /// <summary>Whole multiples of the target reached today; 0 without a target.</summary>
        public int TimesReached
        {
            get
            {
                int target = Target.Value;
                return target > 0 ? CurrentCount / target : 0;
            }
        }

        public IObservable<WeeklyGoal> HasChanged
        {
            get { return Changed; }
        }

        /// <summary>Sets the goal to another kind and target.</summary>
        public void Reset(BaseGoalActivity newGoal, int newTargetKey)
        {
            goal = newGoal;
            type = newGoal.Type;
            targetKey = newTargetKey;
            Changed.OnNext(this);
        }

        /// <summary>Ties the goal to its kind in the index and to today's activity.</summary>
        public void Attach(Dictionary<ActivityType, BaseGoalActivity> index, ActivityHunk today)
        {
            if (goal == null && index != null)
            {
                index.TryGetValue(type, out goal);
            }
            ActivityHunk = today;
        }

        private BehaviorSubject<WeeklyGoal> Changed
        {
            get { return changed ?? (changed = new BehaviorSubject<WeeklyGoal>(this)); }
        }
    }

    [JsonProperty("activity_goal")]
    private WeeklyGoal goalActivity;

    /// <summary>The kinds of goal the player may set, by activity type.</summary>
    [JsonProperty("activity_goals")]
    public Dictionary<ActivityType, BaseGoalActivity> ActivityGoalIndex { get; private set; }

    /// <summary>The goal the player has set, measured against today's activity; null when the answer has none.</summary>
    public WeeklyGoal GoalActivity
    {
        get
        {
            if (goalActivity != null)
            {
                goalActivity.Attach(ActivityGoalIndex, TodayActivity);
            }
            return goalActivity;
        }
    }
}
