/*
 * Holds constants, the program-number enum and small pure helpers for MIDI notes and instruments;
 * nothing here keeps state. The Instrument* checks take raw program ints and compare them against
 * enum values, so they accept any int. The octave and range helpers work on plain note numbers and
 * never check that those lie in 0-127.
 */
using System.Linq;

/// <summary>
/// MIDI note and General MIDI instrument helpers: note numbers 0-127, octaves counted so that
/// note 60 (middle C) is in octave 4.
/// </summary>
public static class MidiUtilities
{
    /// <summary>
    /// Nothing in this class clamps notes to this value.
    /// </summary>
    public const int MaximumMidiNoteNumber = 127;
    /// <summary>
    /// The divisor GetMidiNoteOctave uses to group notes into octaves.
    /// </summary>
    public const int MidiNotesPerOctave = 12;

    /// <summary>
    /// General MIDI program numbers (0-127), then the game's own programs above 127. The
    /// names after those are other spellings of the same programs, as callers write them.
    /// </summary>
    public enum MidiInstrument
    {
        Acoustic_Grand_Piano = 0,
        Bright_Acoustic_Piano = 1,
        Electric_Grand_Piano = 2,
        Honky_tonk_Piano = 3,
        Electric_Piano_1 = 4,
        Electric_Piano_2 = 5,
        Harpsichord = 6,
        Clavinet = 7,
        Celesta = 8,
        Glockenspiel = 9,
        Music_Box = 10,
        Vibraphone = 11,
        Marimba = 12,
        Xylophone = 13,
        Tubular_Bells = 14,
        Dulcimer = 15,
        Drawbar_Organ = 16,
        Percussive_Organ = 17,
        Rock_Organ = 18,
        Church_Organ = 19,
        Reed_Organ = 20,
        Accordion = 21,
        Harmonica = 22,
        Tango_Accordion = 23,
        Acoustic_Guitar_Nylon = 24,
        Acoustic_Guitar_Steel = 25,
        Electric_Guitar_Jazz = 26,
        Electric_Guitar_Clean = 27,
        Electric_Guitar_Muted = 28,
        Electric_Guitar_Overdrive = 29,
        Electric_Guitar_Distortion = 30,
        Electric_Guitar_Harmonics = 31,
        Acoustic_Bass = 32,
        Electric_Bass_Finger = 33,
        Electric_Bass_Pick = 34,
        Electric_Bass_Fretless = 35,
        Slap_Bass_1 = 36,
        Slap_Bass_2 = 37,
        Synth_Bass_1 = 38,
        Synth_Bass_2 = 39,
        Violin = 40,
        Viola = 41,
        Cello = 42,
        Contrabass = 43,
        Tremolo_Strings = 44,
        Pizzicato_Strings = 45,
        Orchestral_Harp = 46,
        Timpani = 47,
        String_Ensemble_1 = 48,
        String_Ensemble_2 = 49,
        Synth_Strings_1 = 50,
        Synth_Strings_2 = 51,
        Choir_Aahs = 52,
        Voice_Oohs = 53,
        Synth_Voice = 54,
        Orchestra_Hit = 55,
        Trumpet = 56,
        Trombone = 57,
        Tuba = 58,
        Muted_Trumpet = 59,
        French_Horn = 60,
        Brass_Section = 61,
        Synth_Brass_1 = 62,
        Synth_Brass_2 = 63,
        Soprano_Sax = 64,
        Alto_Sax = 65,
        Tenor_Sax = 66,
        Baritone_Sax = 67,
        Oboe = 68,
        English_Horn = 69,
        Bassoon = 70,
        Clarinet = 71,
        Piccolo = 72,
        Flute = 73,
        Recorder = 74,
        Pan_Flute = 75,
        Blown_Bottle = 76,
        Shakuhachi = 77,
        Whistle = 78,
        Ocarina = 79,
        Lead_1_Square = 80,
        Lead_2_Sawtooth = 81,
        Lead_3_Calliope = 82,
        Lead_4_Chiff = 83,
        Lead_5_Charang = 84,
        Lead_6_Voice = 85,
        Lead_7_Fifths = 86,
        Lead_8_Bass_me_Lead = 87,
        Pad_1_New_Age = 88,
        Pad_2_Warm = 89,
        Pad_3_Polysynth = 90,
        Pad_4_Choir = 91,
        Pad_5_Bowed = 92,
        Pad_6_Metallic = 93,
        Pad_7_Halo = 94,
        Pad_8_Sweep = 95,
        FX_1_Rain = 96,
        FX_2_Soundtrack = 97,
        FX_3_Crystal = 98,
        FX_4_Atmosphere = 99,
        FX_5_Brightness = 100,
        FX_6_Goblins = 101,
        FX_7_Echoes = 102,
        FX_8_Sci_Fi = 103,
        Sitar = 104,
        Banjo = 105,
        Shamisen = 106,
        Koto = 107,
        Kalimba = 108,
        Bagpipe = 109,
        Fiddle = 110,
        Shanai = 111,
        Tinkle_Bell = 112,
        Agogo = 113,
        Steel_Drums = 114,
        Woodblock = 115,
        Taiko_Drum = 116,
        Melodic_Tom = 117,
        Synth_Drum = 118,
        Reverse_Cymbal = 119,
        Guitar_Fret_Noise = 120,
        Breath_Noise = 121,
        Seashore = 122,
        Bird_Tweet = 123,
        Telephone_Ring = 124,
        Helicopter = 125,
        Applause = 126,
        Gunshot = 127,

        /// <summary>
        /// These values lie past the 7-bit program range of a MIDI program change, so a standard
        /// program change can't carry them as they stand.
        /// </summary>
        Percussion = 128,
        Electric_Guitar_Ukulele_I = 129,
        Electric_Guitar_Ukulele_II = 130,
        Electric_Guitar_Ukulele_III = 131,

        /// <summary>
        /// Each alias shares its target's value, so casts and comparisons give the same result.
        /// Turning a shared value back into a name with ToString or Enum.GetName may return any one
        /// of its names.
        /// </summary>
        AcousticGrandPiano = Acoustic_Grand_Piano,
        AcousticGuitarNylon = Acoustic_Guitar_Nylon,
        AcousticGuitarSteel = Acoustic_Guitar_Steel,
        Guitar = Acoustic_Guitar_Steel,
        ElectricGuitarClean = Electric_Guitar_Clean,
        AcousticBass = Acoustic_Bass,
        ElectricBass = Electric_Bass_Finger,
        Bass = Electric_Bass_Finger,
        SynthVoice = Synth_Voice,
        VoiceOohs = Voice_Oohs,
        /// <summary>
        /// Enum.Parse is case-sensitive unless told otherwise, and these casings are separate
        /// members, so each of them parses as written.
        /// </summary>
        voice_oohs = Voice_Oohs,
        AcousticUkulele = Electric_Guitar_Ukulele_I,
        Ukulele = Electric_Guitar_Ukulele_I,
        UKULELE = Electric_Guitar_Ukulele_I,
        GUITAR = Acoustic_Guitar_Steel,
        BASS = Electric_Bass_Finger,
        PIANO = Acoustic_Grand_Piano,
        GRAND_PIANO = Acoustic_Grand_Piano,
        ACOUSTIC_BASS = Acoustic_Bass,
        GUITAR_ACOUSTIC = Acoustic_Guitar_Nylon,
        NylonGuitar = Acoustic_Guitar_Nylon,
        AcousticNylonGuitar = Acoustic_Guitar_Nylon,
        OverdrivenGuitar = Electric_Guitar_Overdrive,
        FingeredBass = Electric_Bass_Finger,
        SynthehStrings = Synth_Strings_1,
        Organ = Drawbar_Organ,
        Brass = Brass_Section,
        SynthDrum = Synth_Drum,

        /// <summary>
        /// No program: no sound font answers it, so it plays nothing.
        /// </summary>
        Silence = -1
    }

    /// <summary>
    /// Middle C (60) is in octave 4, A0 (21) in octave 0 and notes 0-11 in octave -1.
    /// </summary>
    public static int GetMidiNoteOctave(int midiNote)
    {
        // Dividing as a double and flooring keeps negative notes right: note -1 gives
        // floor(-0.083) - 1 = -2, where integer division would give 0 - 1 = -1. Note 71 gives
        // floor(5.92) - 1 = 4, and note 72 gives 5.
        return (int)System.Math.Floor(midiNote / (double)MidiNotesPerOctave) - 1;
    }

    /// <summary>
    /// General MIDI guitars: programs 24-31.
    /// </summary>
    public static bool InstrumentIsGuitar(int program)
    {
        // The ukulele programs 129-131 are not counted here, although their names contain
        // Electric_Guitar. Silence (-1) and Percussion (128) fall outside all three checks.
        return program >= (int)MidiInstrument.Acoustic_Guitar_Nylon && program <= (int)MidiInstrument.Electric_Guitar_Harmonics;
    }

    /// <summary>
    /// General MIDI basses: programs 32-39.
    /// </summary>
    public static bool InstrumentIsBass(int program)
    {
        return program >= (int)MidiInstrument.Acoustic_Bass && program <= (int)MidiInstrument.Synth_Bass_2;
    }

    /// <summary>
    /// The game's ukulele programs (General MIDI has none).
    /// </summary>
    public static bool InstrumentIsUkulele(int program)
    {
        // Both ends are included: 129, 130 and 131.
        return program >= (int)MidiInstrument.Electric_Guitar_Ukulele_I && program <= (int)MidiInstrument.Electric_Guitar_Ukulele_III;
    }

    /// <summary>
    /// Percentage (0-100) of the notes that lie in range = {bottom, top}, both ends included.
    /// No notes give 0.
    /// </summary>
    public static float GetRangeOverlapPercentage(int[] midiNotes, int[] range)
    {
        // range must hold at least two entries, bottom first. A bottom above the top counts
        // nothing and gives 0.
        if (midiNotes == null || midiNotes.Length == 0)
        {
            return 0f;
        }
        // Notes {40, 45, 50, 70} with range {40, 60}: 40, 45 and 50 count, so the result is 100 *
        // 3 / 4 = 75.
        int inside = midiNotes.Count(n => n >= range[0] && n <= range[1]);
        // 100f makes the product a float before the division, so 1 note of 3 gives 33.33 rather
        // than an integer 0.
        return 100f * inside / midiNotes.Length;
    }
}
