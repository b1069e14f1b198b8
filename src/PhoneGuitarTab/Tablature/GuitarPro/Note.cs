// Part of the game's Guitar Pro model (PhoneGuitarTab.Tablature.GuitarPro), filled by GpReader from .gp3/.gp4/.gp5 files.
namespace PhoneGuitarTab.Tablature.GuitarPro
{
    /// <summary>A note of a beat: the string (0 = highest) and fret, tie/dead flags, fingerings and effects.</summary>
    public class Note
    {
        public Note()
        {
            FingeringLeftHand = Fingering.Unknown;
            FingeringRightHand = Fingering.Unknown;
        }

        /// <summary>0-based string index, 0 being the highest string.</summary>
        public int StringIndex { get; set; }

        public int FretNumber { get; set; }

        /// <summary>Continues the previous note on the same string (its fret is not stored).</summary>
        public bool IsTieNote { get; set; }

        public bool IsDeadNote { get; set; }

        public bool IsGhostNote { get; set; }

        public bool IsAccentuated { get; set; }

        /// <summary>Spell the note with the other accidental than the key suggests.</summary>
        public bool IsSwapAccidentals { get; set; }

        /// <summary>Dynamic as stored (1 ppp ... 8 fff), 0 when not stored.</summary>
        public int Dynamic { get; set; }

        public Fingering FingeringLeftHand { get; set; }

        public Fingering FingeringRightHand { get; set; }

        /// <summary>Null when the note has no effects.</summary>
        public NoteEffects Effects { get; set; }
    }
}
