using System.Collections.Generic;

/// <summary>A tutorial video task the player interacts with while it plays ("interactive_video").</summary>
public class InteractiveTutorialVideoTask : TutorialVideoTask
{
    public InteractiveTutorialVideoTask(Mission parentMission, string type, Dictionary<string, object> data) : base(parentMission, type, data)
    {
    }
}
