/// <summary>
/// Shared ISynth whose methods all do nothing. SynthFactory returns it when no sound font matches.
/// Dispose is also empty, so the single instance stays usable after being disposed.
/// </summary>
public class NullSynth : ISynth, System.IDisposable {
    private static NullSynth instance = new NullSynth();

    public static NullSynth Instance {
        get {
            return instance;
        }
    }

    private NullSynth() {
    }

    public void PlayMidiNote(int midiNote, System.TimeSpan delay, System.TimeSpan duration, float volume) {
    }

    public void PitchBend(float bend) {
    }

    public void NoteOn(int midiNote, float velocity) {
    }

    public void AllNotesOff() {
    }

    public void Dispose() {
    }
}
