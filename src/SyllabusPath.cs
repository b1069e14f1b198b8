public class SyllabusPath : InstrumentPath
{
    /// <summary>
    /// "syllabus/&lt;instrument&gt;/mission/&lt;missionId&gt;" gives the arguments (instrument,
    /// missionId).
    /// </summary>
    public SyllabusPath(string instrumentName) : base(instrumentName) { }
    public SyllabusPath(string instrumentName, string missionId) : base(instrumentName) { MissionId = missionId; }
    public SyllabusPath(string instrumentName, string missionId, string taskId) : this(instrumentName, missionId) { TaskId = taskId; }

    /// <summary>
    /// The API form of a syllabus path (a mission category such as "Rhythm"): lower case, as the
    /// server names categories ("rhythm"); with withInstrument, led by the instrument's API name
    /// ("guitar/rhythm").
    /// </summary>
    public static string ToApiString(string path, Instrument instrument, bool withInstrument)
    {
        if (string.IsNullOrEmpty(path))
        {
            return path;
        }
        string apiPath = path.ToLowerInvariant();
        return withInstrument ? instrument.ApiString() + "/" + apiPath : apiPath;
    }

    public string MissionId { get; protected set; }
    public string TaskId { get; protected set; }

    public override void Follow(string origin)
    {
        if (string.IsNullOrEmpty(MissionId))
        {
            // If a switch starts, OnStartUpCompleted follows this path again once the new syllabus
            // is up, and this branch then shows the page.
            if (!SwitchInstrumentIfNeeded(Instrument))
            {
                TopMenuPage<SyllabusMenuPage>.Show();
            }
        }
        else
        {
            if (!SwitchInstrumentIfNeeded(Instrument))
            {
                ShowMission(MissionId, TaskId);
            }
        }
    }
}
