using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>A tutorial video task the player interacts with while it plays ("interactive_video").</summary>
public class InteractiveTutorialVideoTask : TutorialVideoTask
{
    public InteractiveTutorialVideoTask(Mission parentMission, string type, Dictionary<string, object> data) : base(parentMission, type, data)
    {
        object gameData;
        data.TryGetValue("gameData", out gameData);
        TaskData = gameData == null ? null : JsonConvert.DeserializeObject<InteractiveVideoMetaData>(JsonConvert.SerializeObject(gameData));
    }

    /// <summary>The interactive video's scenes and events ("gameData"); null when the task has none.</summary>
    public InteractiveVideoMetaData TaskData { get; private set; }
}
