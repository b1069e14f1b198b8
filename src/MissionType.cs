/// <summary>The kind of a syllabus mission (its "missionType", "regular" when missing; parsed ignoring case).</summary>
public enum MissionType
{
    Regular,
    SkillTest,
}
