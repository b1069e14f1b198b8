/// <summary>
/// Source of the user's playing: none, audio input or MIDI.
/// </summary>
public enum UserInputType
{
    None,
    Audio,
    MIDI
}
