/// <summary>
/// What a Guitar Pro beat does to the pitch of its notes as a whole: nothing, a weak (plain) or strong (wide)
/// vibrato, or a pitch bend of the whammy bar.
/// </summary>
public enum BeatPitchEffect
{
    None,
    WeakVibrato,
    StrongVibrato,
    PitchBend,
}
