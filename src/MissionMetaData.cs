using System.Collections.Generic;

/// <summary>A mission's rating data (the "meta" entry of the mission in the syllabus).</summary>
public class MissionMetaData : RatingMeta
{
    public MissionMetaData(Dictionary<string, object> data) : base(data)
    {
    }
}
