using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>A syllabus task that asks the player to choose a teacher ("teacher_selection").</summary>
public class TeacherTask : Task
{
    public TeacherTask(Mission parentMission, string type, Dictionary<string, object> data) : base(parentMission, type, data)
    {
        object gameData;
        data.TryGetValue("gameData", out gameData);
        TaskData = gameData == null ? null : JsonConvert.DeserializeObject<VoiceTeachersList>(JsonConvert.SerializeObject(gameData));
    }

    /// <summary>The teachers to choose from ("gameData"); null when the task has none.</summary>
    public VoiceTeachersList TaskData { get; private set; }
}
