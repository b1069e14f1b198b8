using System.Collections.Generic;

/// <summary>A syllabus task that runs a scripted action ("action").</summary>
public class ActionTask : Task
{
    public ActionTask(Mission parentMission, string type, Dictionary<string, object> data) : base(parentMission, type, data)
    {
        SongId = ConversionHelper.Get<string>(data, "song", true, null);
        Script = new ActionSequence(ConversionHelper.Get<Dictionary<string, object>>(data, "script"));
    }

    /// <summary>The script the task runs ("script").</summary>
    public ActionSequence Script { get; private set; }

    /// <summary>The song the script plays, if any ("song"); null without one.</summary>
    public string SongId { get; private set; }
}
