using System.Collections.Generic;

/// <summary>A syllabus task that runs a scripted action ("action").</summary>
public class ActionTask : Task
{
    public ActionTask(Mission parentMission, string type, Dictionary<string, object> data) : base(parentMission, type, data)
    {
    }
}
