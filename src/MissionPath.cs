/// <summary>
/// Shows a mission by ID. "current", the parameterless default, is replaced by the current
/// mission's ID at follow time, and in that case no task ID is passed on. The base ShowMission
/// picks the guided page for voice and the standard mission page otherwise.
/// </summary>
public class MissionPath : DeepLinkPath
{
    public MissionPath()                                  { MissionId = "current"; }
    public MissionPath(string missionId)                    { MissionId = missionId; }
    public MissionPath(string missionId, string taskId) : this(missionId) { MissionId = missionId; TaskId = taskId; }

    public string MissionId { get; protected set; }
    public string TaskId { get; protected set; }

    public override void Follow(string origin)
    {
        switch (MissionId)
        {
            case "current":
                ShowMission(MissionManager.CurrentMission.Id);
                break;
            default:
                ShowMission(MissionId, TaskId);
                break;
        }
    }
}
