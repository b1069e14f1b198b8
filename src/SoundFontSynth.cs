/// <summary>
/// Native synth loaded from a sound font file through the engine's handle, with the filename
/// encoded by NativeString and a bank and polyphony. Every call uses channel 1. For guitar, each
/// note number is raised by 2 and each bend lowered by 2, and the constructor's bend of 0 sends −2
/// from the start. Example: note 40 with bend 0 goes out as note 42 with a bend of −2.
/// </summary>
internal class SoundFontSynth : NativeSynth, ISynth, System.IDisposable {
    private readonly bool isGuitar;

    [System.Runtime.InteropServices.DllImport("PrivarenDSP", EntryPoint = "SynthInitSF")]
    private static extern System.UIntPtr SynthInitSF(System.UIntPtr engineHandle, byte[] filename, int bank, int polyphony);

    public SoundFontSynth(AudioEngine engine, string filename, int bank, int polyphony, bool isGuitar = false) : base(SynthInitSF(engine.NativeHandle, NativeString.Encode(filename), bank, polyphony)) {
        this.isGuitar = isGuitar;
        if (isGuitar) {
            PitchBend(0f);
        }
    }

    public void PlayMidiNote(int midiNote, System.TimeSpan delay, System.TimeSpan duration, float volume) {
        int note = isGuitar ? midiNote + 2 : midiNote;
        PlayChannelMidiNote(1, note, delay, duration, volume);
    }

    public void PitchBend(float bend) {
        float adjustedBend = isGuitar ? bend - 2f : bend;
        ChannelPitchBend(1, adjustedBend);
    }

    public void NoteOn(int midiNote, float velocity) {
        // Same guitar transpose as PlayMidiNote, so the -2 bend brings it back down.
        int note = isGuitar ? midiNote + 2 : midiNote;
        ChannelNoteOn(1, note, velocity);
    }

    public void AllNotesOff() {
        ChannelAllNotesOff(1);
    }
}
