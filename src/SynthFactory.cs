/// <summary>
/// Picks and builds sound font synths. For a single voice note, note 54 or below maps to
/// Synth_Voice and anything higher to Voice_Oohs. For an array of notes, the overlaps with the
/// ranges 0–54 and 54–127 are compared, and a tie goes to Voice_Oohs. SynthForInstrument maps the
/// instrument, then the fallback, to a font name, returning NullSynth if neither maps. The guitar
/// flag always comes from the primary instrument. Fonts live at streaming
/// assets/Soundfonts/name/000_name.sfz, for example Bass/000_Bass.sfz. Each call builds a new synth
/// on bank 0.
/// </summary>
public static class SynthFactory {
    private static readonly SynthRange MaleVoiceRange = new SynthRange(0, 54);

    private static readonly SynthRange FemaleVoiceRange = new SynthRange(54, 127);

    public struct SynthRange {
        public int Top;

        public int Bottom;

        public SynthRange(int bottom, int top) {
            Bottom = bottom;
            Top = top;
        }
    }

    public static MidiUtilities.MidiInstrument MidiInstrumentForVoice(int midiNote) {
        if (midiNote <= FemaleVoiceRange.Bottom) {
            return MidiUtilities.MidiInstrument.Synth_Voice;
        }
        return MidiUtilities.MidiInstrument.Voice_Oohs;
    }

    public static MidiUtilities.MidiInstrument MidiInstrumentForVoice(int[] midiNotes) {
        float maleOverlap = MidiUtilities.GetRangeOverlapPercentage(midiNotes, new int[]{
                MaleVoiceRange.Bottom,
                MaleVoiceRange.Top
            });
        float femaleOverlap = MidiUtilities.GetRangeOverlapPercentage(midiNotes, new int[]{
                FemaleVoiceRange.Bottom,
                FemaleVoiceRange.Top
            }); MidiUtilities.MidiInstrument instrument = maleOverlap > femaleOverlap ? MidiUtilities.MidiInstrument.Synth_Voice: MidiUtilities.MidiInstrument.Voice_Oohs;
        return instrument;
    }

    public static ISynth SynthForClick() {
        return CreateSynth("Click", 2, false);
    }

    public static ISynth SynthForInstrument(MidiUtilities.MidiInstrument instrument, int polyphony, MidiUtilities.MidiInstrument? fallbackInstrument = default(MidiUtilities.MidiInstrument?)) {
        string soundFontName = SoundFontName(instrument) ?? SoundFontName(fallbackInstrument);
        if (soundFontName == null) {
            return NullSynth.Instance;
        }
        bool isGuitar = MidiUtilities.InstrumentIsGuitar((int)instrument);
        return CreateSynth(soundFontName, polyphony, isGuitar);
    }

    public static string SFZFilename(string soundFontName) {
        return string.Format("{0}/Soundfonts/{1}/000_{1}.sfz", (object)UnityEngine.Application.streamingAssetsPath, (object)soundFontName);
    }

    private static string SoundFontName(MidiUtilities.MidiInstrument? instrument) {
        if (instrument.HasValue) {
            switch (instrument.Value) {
                case MidiUtilities.MidiInstrument.Acoustic_Grand_Piano:
                case MidiUtilities.MidiInstrument.Bright_Acoustic_Piano:
                case MidiUtilities.MidiInstrument.Electric_Grand_Piano:
                case MidiUtilities.MidiInstrument.Honky_tonk_Piano: {
                        return "PianoLight";
                    }
                case MidiUtilities.MidiInstrument.Electric_Piano_1:
                case MidiUtilities.MidiInstrument.Electric_Piano_2: {
                        return "ElectricPiano";
                    }
                case MidiUtilities.MidiInstrument.Acoustic_Guitar_Nylon:
                case MidiUtilities.MidiInstrument.Acoustic_Guitar_Steel: {
                        return "Guitar";
                    }
                case MidiUtilities.MidiInstrument.Electric_Guitar_Jazz:
                case MidiUtilities.MidiInstrument.Electric_Guitar_Clean:
                case MidiUtilities.MidiInstrument.Electric_Guitar_Muted: {
                        return "CleanGuitar";
                    }
                case MidiUtilities.MidiInstrument.Electric_Guitar_Overdrive: {
                        return "DistortionGuitar";
                    }
                case MidiUtilities.MidiInstrument.Electric_Guitar_Distortion:
                case MidiUtilities.MidiInstrument.Electric_Guitar_Harmonics: {
                        return "FullDistortionGuitar";
                    }
                case MidiUtilities.MidiInstrument.Acoustic_Bass:
                case MidiUtilities.MidiInstrument.Electric_Bass_Finger:
                case MidiUtilities.MidiInstrument.Electric_Bass_Pick:
                case MidiUtilities.MidiInstrument.Electric_Bass_Fretless:
                case MidiUtilities.MidiInstrument.Slap_Bass_1:
                case MidiUtilities.MidiInstrument.Slap_Bass_2:
                case MidiUtilities.MidiInstrument.Synth_Bass_1:
                case MidiUtilities.MidiInstrument.Synth_Bass_2: {
                        return "Bass";
                    }
                case MidiUtilities.MidiInstrument.Lead_1_Square:
                case MidiUtilities.MidiInstrument.Lead_2_Sawtooth:
                case MidiUtilities.MidiInstrument.Lead_3_Calliope:
                case MidiUtilities.MidiInstrument.Lead_4_Chiff:
                case MidiUtilities.MidiInstrument.Lead_5_Charang:
                case MidiUtilities.MidiInstrument.Lead_7_Fifths:
                case MidiUtilities.MidiInstrument.Lead_8_Bass_me_Lead: {
                        return "LeadSynth";
                    }
                case MidiUtilities.MidiInstrument.Violin:
                case MidiUtilities.MidiInstrument.Viola:
                case MidiUtilities.MidiInstrument.Cello:
                case MidiUtilities.MidiInstrument.Contrabass:
                case MidiUtilities.MidiInstrument.Tremolo_Strings:
                case MidiUtilities.MidiInstrument.Pizzicato_Strings:
                case MidiUtilities.MidiInstrument.String_Ensemble_1:
                case MidiUtilities.MidiInstrument.String_Ensemble_2:
                case MidiUtilities.MidiInstrument.Synth_Strings_1:
                case MidiUtilities.MidiInstrument.Synth_Strings_2: {
                        return "Strings";
                    }
                case MidiUtilities.MidiInstrument.Electric_Guitar_Ukulele_I:
                case MidiUtilities.MidiInstrument.Shamisen: {
                        return "Ukulele";
                    }
                case MidiUtilities.MidiInstrument.Electric_Guitar_Ukulele_II: {
                        return "Ukulele";
                    }
                case MidiUtilities.MidiInstrument.Banjo: {
                        return "Banjo";
                    }
                case MidiUtilities.MidiInstrument.Electric_Guitar_Ukulele_III: {
                        return "Ukulele";
                    }
                case MidiUtilities.MidiInstrument.Choir_Aahs:
                case MidiUtilities.MidiInstrument.Synth_Voice:
                case MidiUtilities.MidiInstrument.Lead_6_Voice: {
                        return "VoiceMale";
                    }
                case MidiUtilities.MidiInstrument.Voice_Oohs: {
                        return "VoiceFemale";
                    }
            }
        }
        return null;
    }

    private static ISynth CreateSynth(string soundFontName, int polyphony, bool isGuitar) {
        return new SoundFontSynth(AudioEngine.Instance, SFZFilename(soundFontName), 0, polyphony, isGuitar);
    }
}
