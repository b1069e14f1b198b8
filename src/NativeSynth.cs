/// <summary>
/// Base for synths backed by a native handle, which a subclass supplies through the protected
/// constructor. Each public method forwards to the matching native function with an explicit
/// channel, so several voices can share one native synth. Delay and duration are converted from
/// TimeSpan to float seconds; for example, 250 ms becomes 0.25 and 2 s becomes 2.0, so very long
/// spans lose sub-sample precision. No GC handles are held, and NativeDispose destroys the native
/// synth.
/// </summary>
internal class NativeSynth : NativeWrapper {
    [System.Runtime.InteropServices.DllImport("PrivarenDSP", EntryPoint = "SynthDestroy")]
    private static extern void SynthDestroy(System.UIntPtr handle);

    [System.Runtime.InteropServices.DllImport("PrivarenDSP", EntryPoint = "SynthPlayMidiNote")]
    private static extern void SynthPlayMidiNote(System.UIntPtr handle, int channel, int midiNote, float delay, float duration, float volume);

    [System.Runtime.InteropServices.DllImport("PrivarenDSP", EntryPoint = "SynthPitchBend")]
    private static extern void SynthPitchBend(System.UIntPtr handle, int channel, float bend);

    [System.Runtime.InteropServices.DllImport("PrivarenDSP", EntryPoint = "SynthNoteOn")]
    private static extern void SynthNoteOn(System.UIntPtr handle, int channel, int midiNote, float velocity);

    [System.Runtime.InteropServices.DllImport("PrivarenDSP", EntryPoint = "SynthAllNotesOff")]
    private static extern void SynthAllNotesOff(System.UIntPtr handle, int channel);

    protected NativeSynth(System.UIntPtr handle) : base(handle, new System.Runtime.InteropServices.GCHandle[0]) {
    }

    protected override void NativeDispose() {
        SynthDestroy(base.NativeHandle);
    }

    public void PlayChannelMidiNote(int channel, int midiNote, System.TimeSpan delay, System.TimeSpan duration, float volume) {
        SynthPlayMidiNote(base.NativeHandle, channel, midiNote, (float)delay.TotalSeconds, (float)duration.TotalSeconds, volume);
    }

    public void ChannelPitchBend(int channel, float bend) {
        SynthPitchBend(base.NativeHandle, channel, bend);
    }

    public void ChannelNoteOn(int channel, int midiNote, float velocity) {
        SynthNoteOn(base.NativeHandle, channel, midiNote, velocity);
    }

    public void ChannelAllNotesOff(int channel) {
        SynthAllNotesOff(base.NativeHandle, channel);
    }
}
