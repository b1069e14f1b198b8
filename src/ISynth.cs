/// <summary>
/// Disposable synth driven by MIDI note numbers: timed notes, held notes, pitch bend,
/// all-notes-off.
/// </summary>
public interface ISynth : System.IDisposable {
    void PlayMidiNote(int midiNote, System.TimeSpan delay, System.TimeSpan duration, float velocity);

    void PitchBend(float bend);

    void NoteOn(int midiNote, float velocity);

    void AllNotesOff();
}
