using System;

namespace Drasaren.DSPUtilities
{
    /// <summary>
    /// Conversions between frequency in Hz and (fractional) MIDI note numbers, equal temperament
    /// with A4 = MIDI 69 = 440 Hz.
    /// </summary>
    public static class FrequencyScale
    {
        const float ReferenceFrequency = 440f;
        const float ReferenceMidiNote = 69f;

        /// <summary>
        /// 440 Hz gives 69, 880 Hz gives 81; the result is not rounded.
        /// </summary>
        public static float HzToMidiNote(float frequency)
        {
            return ReferenceMidiNote + 12f * (float)Math.Log(frequency / ReferenceFrequency, 2.0);
        }

        /// <summary>
        /// 69 gives 440 Hz, 57 gives 220 Hz; fractional notes give frequencies in between.
        /// </summary>
        public static float MidiNoteToHz(float midiNote)
        {
            return ReferenceFrequency * (float)Math.Pow(2.0, (midiNote - ReferenceMidiNote) / 12.0);
        }
    }
}
