/// <summary>
/// How a melody-list note's MIDI number is found (MelodyListNote.GetMidiValue): C builds on middle C
/// (MIDI 60), OffsetFromBase on the C nearest the centre of the singer's range; MidiOffset is added
/// to either.
/// </summary>
public enum MelodyListNoteType
{
    C,
    OffsetFromBase
}
