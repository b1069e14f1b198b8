/// <summary>
/// Shows a mission by id, or the cached current mission for the key current, which a bare mission
/// path also gets.
/// </summary>
public class MissionFollower : Follower
{
    public MissionFollower()
    {
        MissionId = "current";
    }

    public MissionFollower(string missionId)
    {
        MissionId = missionId;
    }

    public MissionFollower(string missionId, string taskId) : this(missionId)
    {
        MissionId = missionId;
        TaskId = taskId;
    }

    public string MissionId { get; protected set; }
    public string TaskId { get; protected set; }

    public override void Follow()
    {
        switch (MissionId)
        {
            case "current":
                // The current mission is looked up from the cache at follow time, not when the
                // follower is built.
                ShowMission(CURRENT_MISSION_CACHE.GetCurrentMission().Id);
                break;

            default:
                ShowMission(MissionId, TaskId);
                break;
        }
    }
}
