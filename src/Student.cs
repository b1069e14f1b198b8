/*
 * Describes a student mapped from JSON, including their instruments, assignments and progression.
 * It can also add up the seconds recorded in active_time into one time span.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public class Student
{
    [JsonProperty("uid")]
    public string UserId { get; set; }
    public string Username { get; set; }
    public string Name { get; set; }
    [JsonProperty("instrument")]
    public Instrument CurrentInstrument { get; set; }
    public List<Instrument> Instruments { get; set; }
    public float Level { get; set; }
    public string Avatar { get; set; }
    [JsonProperty("active_time")]
    public List<Dictionary<string, int>> ActiveTime { get; set; }

    /// <summary>
    /// Each dictionary value counts as seconds, summed over every entry; values 90 and 30 give two
    /// minutes, an empty list gives zero, a null ActiveTime throws.
    /// </summary>
    public TimeSpan GetTotalActiveTime()
    {
        var timeSpan = new TimeSpan();
        foreach (var activeTimeInstrument in ActiveTime)
            foreach (var activeTime in activeTimeInstrument)
                timeSpan += new TimeSpan(0, 0, activeTime.Value);

        return timeSpan;
    }

    public List<Assignment> Assignments { get; set; }

    public GuitarFreaksMissionCollection Progression { get; set; }
}
