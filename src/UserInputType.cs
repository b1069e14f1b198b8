/// <summary>
/// Source of the user's playing: none, audio input or MIDI.
/// </summary>
public enum UserInputType
{
    None,
    Audio,
    MIDI,
    Mono, // monophonic pitch tracking of the audio input
    Poly, // polyphonic (per string) salience analysis of the audio input
    TapOnce // a single tap on the screen
}
