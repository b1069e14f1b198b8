using System.Collections.Generic;

/// <summary>A syllabus task that asks the player to choose a teacher ("teacher_selection").</summary>
public class TeacherTask : Task
{
    public TeacherTask(Mission parentMission, string type, Dictionary<string, object> data) : base(parentMission, type, data)
    {
    }
}
