using System.Collections.Generic;

/// <summary>
/// The named values sent with an analytics event (e.g. the latency metrics the audio engine
/// reports), copied when made so a later change to the source does not alter a queued event.
/// </summary>
public class EventParameters
{
    private readonly Dictionary<string, object> values;

    public EventParameters(Dictionary<string, object> values)
    {
        this.values = values != null ? new Dictionary<string, object>(values) : new Dictionary<string, object>();
    }

    /// <summary>Sets one named value (added, or replacing the value of that name).</summary>
    public void Set(string name, object value)
    {
        values[name] = value;
    }

    public Dictionary<string, object> ToDictionary()
    {
        return new Dictionary<string, object>(values);
    }
}
