/*
 * Data shapes that Json.NET fills from student records. JsonProperty maps the JSON keys whose
 * names differ from the property names. A student's active time can be summed into one TimeSpan.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public class EduStudent
{
    [JsonProperty("uid")] public string UserId { get; set; }
    public string Username { get; set; }
    public string Name { get; set; }

    [JsonProperty("instrument")] public Instrument CurrentInstrument { get; set; }

    public List<Instrument> Instruments { get; set; }

    public float Level { get; set; }

    public string Avatar { get; set; }

    [JsonProperty("active_time")]
    public List<Dictionary<string, int>> ActiveTime { get; set; }

    /// <summary>
    /// Adds every value in every dictionary as seconds and ignores the keys. For example, entries
    /// 30 and 90 give two minutes. Throws if ActiveTime is null.
    /// </summary>
    public TimeSpan GetTotalActiveTime()
    {
        var result = new TimeSpan();
        foreach (var val in ActiveTime)
        {
            foreach (var kvp in val)
            {
                result += new TimeSpan(0, 0, kvp.Value);
            }
        }

        return result;
    }

    public List<Assignment> Assignments { get; set; }
    public GuitarFreaksMissionCollection Progression { get; set; }
}

public class EduStudentList
{
    public List<EduStudent> Students { get; set; }
}
