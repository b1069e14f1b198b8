using System;

/// <summary>
/// Keeps a set of child synthesizers and routes each voice to one of them.
/// </summary>
public class PolyphonicBendSynth : IDisposable
{
    private ISynth[] bendSynths;

    public bool IsPercussion { get; private set; }

    /// <summary>
    /// Creates a polyphonic bendsynth.
    /// </summary>
    /// <param name="numBendSynths">The number of child synthesizers.</param>
    /// <param name="isPercussion">Whether this synthesizer is for percussion.</param>
    /// <param name="createSynth">Delegate to create the child synthesizers.</param>
    public PolyphonicBendSynth(int numBendSynths, bool isPercussion, Func<ISynth> createSynth)
    {
        IsPercussion = isPercussion;
        bendSynths = new ISynth[numBendSynths];
        for (int i = 0; i < numBendSynths; i++)
        {
            bendSynths[i] = createSynth();
        }
    }

    /// <summary>
    /// Finalizer calls Dispose so child synths are released even if Dispose was never called.
    /// </summary>
    ~PolyphonicBendSynth()
    {
        Dispose();
    }

    public void Dispose()
    {
        if (bendSynths != null)
        {
            foreach (ISynth synth in bendSynths)
            {
                synth.Dispose();
            }
            // Cleared after disposing so a second Dispose, such as from the finalizer, does
            // nothing.
            bendSynths = null;
        }
    }

    private ISynth GetSynth(int voiceNo)
    {
        // Voice numbers past the last child all share the last synth, so extra voices bend
        // together; a negative voice number is not clamped.
        int outputIndex = Math.Min(voiceNo, bendSynths.Length - 1);
        return bendSynths[outputIndex];
    }

    public void PlayMidiNote(int voiceNo, int midiNote, TimeSpan durationSeconds, TimeSpan relativeStartTimeInSeconds, float volume)
    {
        var synth = GetSynth(voiceNo);
        synth.PlayMidiNote(midiNote, durationSeconds, relativeStartTimeInSeconds, volume);
    }

    public void PitchBend(int voiceNo, float differenceInSemitones)
    {
        var synth = GetSynth(voiceNo);
        synth.PitchBend(differenceInSemitones);
    }
}
