using Newtonsoft.Json;

/// <summary>
/// A statistics log of a daily goal as the server sends it: the day it starts from, and the entry of
/// the current day, which the derived log sets up in Initialize.
/// </summary>
public abstract class StatisticsLog
{
    [JsonProperty("start_month")]
    public int StartMonth { get; private set; }

    [JsonProperty("start_day_month")]
    public int StartDayMonth { get; private set; }

    /// <summary>Sets up the entries after the log is read.</summary>
    public abstract void Initialize();

    /// <summary>The entry of the current day.</summary>
    protected abstract HistoryEntry BaseCurrent { get; }
}
