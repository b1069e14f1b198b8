/// <summary>
/// How one step of a chase-the-note workout went: the stats of each of its notes and whether the
/// step was finished.
/// </summary>
public class ExerciseStepStats
{
    public ExerciseStepStats(MidiNoteStats[] noteStats, bool completed)
    {
        NoteStats = noteStats ?? new MidiNoteStats[0];
        Completed = completed;
    }

    public MidiNoteStats[] NoteStats { get; private set; }

    public bool Completed { get; private set; }
}
