/// <summary>
/// A MIDI note and a velocity, each stored as a byte, with a DSPTime stamp.
/// </summary>
public struct NativeMidiEvent {
    public DSPTime TimeStamp;

    public byte MidiNote;

    public byte Velocity;
}
