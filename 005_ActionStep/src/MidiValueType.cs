/// <summary>
/// How a chase-the-note step's TrainingPianoRollMidiValue gives its note: not set yet (Invalid), a fraction of
/// the singer's range (Normalized), semitones from the range's bottom, middle or top or from the
/// best-fitting C, or an absolute MIDI note.
/// </summary>
public enum MidiValueType
{
    Invalid,
    Normalized,
    OffsetFromBase,
    OffsetFromMiddle,
    OffsetFromTop,
    OffsetFromBestC,
    Absolute
}
