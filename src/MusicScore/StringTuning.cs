/*
 * Describes a fretted instrument's tuning as open-string MIDI notes plus a capo, with the lowest
 * note, the highest note and the position of the lowest-sounding string worked out once in the
 * constructor. Presets supply guitar, bass and soprano ukulele tunings. The tuning can be written
 * as MusicXML staff details or as a six-entry sbyte array. Equality compares only the notes in
 * order and the capo, since the other fields derive from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MusicXMLUtils.Structure;

namespace MusicScore {
    public class StringTuning : IEquatable<StringTuning> {
        public readonly ReadonlyArray<int> OpenStringMidiNotes;
        public readonly int Capo;

        public readonly int MinOpenString;
        public readonly int MaxOpenString;

        public readonly int LowestSoundingStringIndex;

        /// <summary>
        /// The sequence is enumerated several times and must not be empty, since Min and Max throw
        /// on an empty one. For standard guitar, 40 is at index 5, so LowestSoundingStringIndex is
        /// 5; with a repeated minimum the first index wins.
        /// </summary>
        public StringTuning(IEnumerable<int> openStringMidiNotes, int capo = 0) {
            OpenStringMidiNotes = openStringMidiNotes.ToReadonlyArray();
            Capo = capo;

            MinOpenString = openStringMidiNotes.Min();
            MaxOpenString = openStringMidiNotes.Max();

            LowestSoundingStringIndex = Array.IndexOf(openStringMidiNotes.ToArray(), MinOpenString);
        }

        /// <summary>
        /// The cast selects the IEnumerable overload rather than this one.
        /// </summary>
        public StringTuning(params int[] openStringMidiNotes) : this((IEnumerable<int>)openStringMidiNotes) { }

        public static StringTuning GetStandardGuitarTuning() {
            return new StringTuning(64, 59, 55, 50, 45, 40);
        }

        public static StringTuning GetStandardBassGuitarTuning() {
            return new StringTuning(43, 38, 33, 28);
        }

        public static StringTuning GetDefaultSopranoUkuleleTuning() {
            // g4 c4 e4 a4
            return new StringTuning(69, 64, 60, 67);
        }

        public static StringTuning ForInstrument(Instrument instrument) {
            switch (instrument) {
                case Instrument.Guitar:
                    return GetStandardGuitarTuning();
                case Instrument.Bass:
                    return GetStandardBassGuitarTuning();
                case Instrument.Ukulele:
                    return GetDefaultSopranoUkuleleTuning();
                default:
                    return null;
            }
        }

        public StaffDetails ToStaffDetails(int staffNumber) {
            var tunings = OpenStringMidiNotes.Reverse()
                .Select((midiNote, index) => {
                    var pitch = Utilities.GetPitchForMidiNote(midiNote, false);
                    return new StaffTuning {
                        Line = (index + 1).ToString(),
                        TuningStep = pitch.Step,
                        TuningAlter = pitch.Alter,
                        TuningAlterSpecified = pitch.AlterSpecified,
                        TuningOctave = pitch.OctaveStr
                    };
                }).ToArray();

            return new StaffDetails {
                Number = staffNumber.ToString(),
                StaffTuning = tunings,
                StaffLines = OpenStringMidiNotes.Length.ToString(),
                Capo = Capo > 0 ? Capo.ToString() : null
            };
        }

        public sbyte[] GetOldFormat() {
            // Pads to exactly six entries with -1 or cuts extra strings, adding the capo to each
            // note: bass with capo 2 gives 45, 40, 35, 30, -1, -1.
            var repeatTimes = 6 - OpenStringMidiNotes.Length;
            if (repeatTimes < 0) {
                repeatTimes = 0;
            }

            var frets = OpenStringMidiNotes.Select(midiNote => (sbyte)(midiNote + Capo))
                .Take(6)
                .Concat(Enumerable.Repeat((sbyte)-1, repeatTimes));

            return frets.ToArray();
        }

        public bool Equals(StringTuning other) {
            if (other == null) {
                return false;
            }

            if (!OpenStringMidiNotes.SequenceEqual(other.OpenStringMidiNotes)) {
                return false;
            }

            return Capo == other.Capo;
        }
    }
}
