using System.Collections.Generic;

/// <summary>A task's rating data (the "meta" entry of the task in the syllabus).</summary>
public class TaskMetaData : RatingMeta
{
    public TaskMetaData(Dictionary<string, object> data) : base(data)
    {
    }
}
