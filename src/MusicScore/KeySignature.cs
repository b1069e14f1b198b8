/*
 * Holds a key signature as a count of fifths and a mode string, both fixed at construction. It
 * compares keys by value, builds a MusicXML Attributes element holding the key through
 * MusicXmlFactory, and maps fifths and mode to a root note name through two fixed tables. Nothing
 * checks the range on input, so a bad fifths value only fails when the root name is looked up.
 */
using System;
using MusicXMLUtils.Structure;

namespace MusicScore
{
    public class KeySignature : IEquatable<KeySignature>
    {
        public readonly int Fifths;
        public readonly string Mode;

        /// <summary>
        /// fifths is negative for flats and positive for sharps, valid range -7 to 7.
        /// </summary>
        public KeySignature(int fifths, string mode)
        {
            // No range check here: any int is stored, and a null or unusual mode string is kept as
            // given.
            Fifths = fifths;
            Mode = mode;
        }

        /// <summary>
        /// Copies both fields from another instance; a null reference throws NullReferenceException
        /// before the chained constructor runs.
        /// </summary>
        public KeySignature(KeySignature reference) : this(reference.Fifths, reference.Mode) { }

        public bool Equals(KeySignature other)
        {
            if (other == null)
                return false;
            // Mode uses ordinal, case-sensitive string equality, so "Minor" and "minor" are
            // unequal here even though the root lookup treats them alike; two null modes are
            // equal.
            return Fifths == other.Fifths && Mode == other.Mode;
        }

        /// <summary>
        /// Zero fifths counts as sharps.
        /// </summary>
        public static bool UseSharps(int fifths)
        {
            // Example: -1 (one flat) gives false, 0 and 2 give true.
            return fifths >= 0;
        }

        public override string ToString()
        {
            return string.Format("[Key: Fifths={0}, Mode={1}]"
                , Fifths, Mode);
        }

        Key toKeyElement()
        {
            // The factory builds the MusicXML key element from the two stored values unchanged.
            return MusicXmlFactory.CreateKey(Fifths, Mode);
        }

        public Attributes CreateKeyAttributes()
        {
            // Key is set to a one-element array wrapping the built element; the other Attributes
            // members keep their defaults.
            return new Attributes()
            {
                Key = toKeyElement().WrapToArray()
            };
        }

        /// <summary>
        /// A minor mode, in any letter case, uses the minor table, which is three fifths below the
        /// major one. Example: 0 gives A minor, C major.
        /// </summary>
        public string GetKeySignatureRootNoteName()
        {
            // A null, empty or non-minor mode such as "dorian" falls through to the major table.
            // Example: Fifths -3 gives "C" with mode "MINOR" and "Eb" with mode "major".
            if (!string.IsNullOrEmpty(Mode) && Mode.ToLower() == "minor")
            {
                switch (Fifths)
                {
                    case -7:
                        return "Ab";
                    case -6:
                        return "Eb";
                    case -5:
                        return "Bb";
                    case -4:
                        return "F";
                    case -3:
                        return "C";
                    case -2:
                        return "G";
                    case -1:
                        return "D";
                    case 0:
                        return "A";
                    case 1:
                        return "E";
                    case 2:
                        return "B";
                    case 3:
                        return "F#";
                    case 4:
                        return "C#";
                    case 5:
                        return "G#";
                    case 6:
                        return "D#";
                    case 7:
                        return "A#";
                }
            }
            else
            {
                switch (Fifths)
                {
                    case -7:
                        return "Cb";
                    case -6:
                        return "Gb";
                    case -5:
                        return "Db";
                    case -4:
                        return "Ab";
                    case -3:
                        return "Eb";
                    case -2:
                        return "Bb";
                    case -1:
                        return "F";
                    case 0:
                        return "C";
                    case 1:
                        return "G";
                    case 2:
                        return "D";
                    case 3:
                        return "A";
                    case 4:
                        return "E";
                    case 5:
                        return "B";
                    case 6:
                        return "F#";
                    case 7:
                        return "C#";
                }
            }
            // Reached when Fifths is outside -7 to 7.
            throw new IndexOutOfRangeException("Unexpected amount of fifths");
        }
    }
}
