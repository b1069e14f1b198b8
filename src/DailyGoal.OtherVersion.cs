using Newtonsoft.Json;

// An abstract type to seperate different DailyGoals
public abstract class DailyGoal {
    // Sets the base DailyGoal reference(s) in derived classes for better code access.
    // e.g. BaseCurrent = Highscore or BaseCurrent = Quest
    public abstract void Initialize();

    [JsonProperty("start_month")]
    public int StartMonth { get; private set; }

    [JsonProperty("start_day_month")]
    public int StartDayMonth { get; private set; }


    public bool CurrentWasReached { get; set; }
    public string LatestUpdateStamp { get; set; }
    /// <summary>
    /// The stamp uses the current culture's short date format, so a goal counts as outdated once
    /// the day changes or the stamp was never set.
    /// </summary>
    public bool IsOutdated { get { return System.DateTime.Today.ToString("d") != LatestUpdateStamp; } }

    /// <summary>
    /// Stays null until a derived class assigns it in Initialize, so both getters below fall back
    /// to 0.
    /// </summary>
    protected virtual DailyGoalProgress BaseCurrent { get; private set; }
    public float GetCompletion() { return BaseCurrent != null ? BaseCurrent.Completion : 0f; }
    public int GetTimesReached() { return BaseCurrent != null ? BaseCurrent.TimesReached : 0; }
}
