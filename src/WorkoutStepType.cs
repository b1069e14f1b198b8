/// <summary>
/// What a step of a chase-the-note workout does: play its notes, wait for the singer to sing them,
/// play them and then wait for them, show a message, or hold the root notes and wait for the
/// harmony notes above them.
/// </summary>
public enum WorkoutStepType
{
    PlayMidi,
    WaitForMidi,
    PlayAndWaitForMidi,
    InfoMessage,
    PlayRootAndWaitHarmony
}
