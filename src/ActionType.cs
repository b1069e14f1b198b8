/// <summary>
/// What the player does on one string of an exercise event (one entry a string in
/// ExerciseEventBase.actions). The zero value None is the default of a fresh actions array.
/// S strikes the string; U is the up stroke (Up) and Down the down stroke; M mutes it (Mute);
/// Choke stops a ringing string; Took marks a string still ringing from an earlier event.
/// FretsAndActions.StringHasPitch counts Unspecified, Took and M as unpitched.
/// </summary>
public enum ActionType : sbyte
{
    None = 0,
    Unspecified,
    S,
    U,
    Down,
    M,
    Choke,
    Took,
    Invalid,
    Up = U,
    Mute = M
}
