/// <summary>
/// The skill categories of the syllabus missions (Mission.Category names them as text; MissionProgress
/// parses them). None: no category has stars yet; Start: the beginners' start-up missions.
/// </summary>
public enum MissionCategory
{
    None,
    Knowledge,
    Lead,
    Rhythm,
    BassKnowledge,
    Start,
}
