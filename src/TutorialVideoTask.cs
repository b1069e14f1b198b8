using System.Collections.Generic;

/// <summary>A syllabus task that shows a tutorial video ("tutorial_video").</summary>
public class TutorialVideoTask : Task
{
    public TutorialVideoTask(Mission parentMission, string type, Dictionary<string, object> data) : base(parentMission, type, data)
    {
        Url = ConversionHelper.Get<string>(data, "url", true, null);
    }

    /// <summary>The address of the video ("url").</summary>
    public string Url { get; private set; }
}
