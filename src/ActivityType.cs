/// <summary>
/// What a player's activity is counted in (time played, stars, notes, chords); NotesAndChords is the
/// sum of notes and chords, only read.
/// </summary>
public enum ActivityType
{
    Time,
    Stars,
    Notes,
    Chords,
    NotesAndChords,
}
