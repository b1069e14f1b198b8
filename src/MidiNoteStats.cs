/// <summary>
/// How one chased note went: the seconds the voice was on the note and the seconds it was off
/// while the note was being held.
/// </summary>
public class MidiNoteStats
{
    public MidiNoteStats(float successDuration, float failedDuration)
    {
        SuccessDuration = successDuration;
        FailedDuration = failedDuration;
    }

    public float SuccessDuration { get; private set; }

    public float FailedDuration { get; private set; }
}
