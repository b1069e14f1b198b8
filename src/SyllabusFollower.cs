/// <summary>
/// Shows the syllabus, or a mission in it, for the link's instrument. If a switch to that
/// instrument starts instead, nothing opens now; OnStartUpCompleted later calls Follow again, the
/// instruments then match, and the page opens.
/// </summary>
public class SyllabusFollower : InstrumentFollower
{
    public SyllabusFollower(string instrument) : base(instrument)
    {
    }

    public SyllabusFollower(string instrument, string missionId) : base(instrument)
    {
        MissionId = missionId;
    }

    public SyllabusFollower(string instrument, string missionId, string taskId) : this(instrument, missionId)
    {
        TaskId = taskId;
    }

    public string MissionId { get; protected set; }
    public string TaskId { get; protected set; }

    public override void Follow()
    {
        if (string.IsNullOrEmpty(MissionId))
        {
            if (!SwitchInstrumentIfNeeded(Instrument))
            {
                TopMenuPage<SyllabusMenuPage>.Show();
            }
        }
        else if (!SwitchInstrumentIfNeeded(Instrument))
        {
            ShowMission(MissionId, TaskId);
        }
    }
}
