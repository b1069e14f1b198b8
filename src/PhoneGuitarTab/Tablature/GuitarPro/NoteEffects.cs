// Part of the game's Guitar Pro model (PhoneGuitarTab.Tablature.GuitarPro), filled by GpReader from .gp3/.gp4/.gp5 files.
namespace PhoneGuitarTab.Tablature.GuitarPro
{
    /// <summary>Effects of a note.</summary>
    public class NoteEffects
    {
        public Bend Bend { get; set; }

        /// <summary>Slurred into the next note on the string (hammer-on or pull-off).</summary>
        public bool HammerOnPullOff { get; set; }

        public Slide Slide { get; set; }

        public bool LetRing { get; set; }

        public bool Staccato { get; set; }

        public bool PalmMute { get; set; }

        public bool Vibrato { get; set; }

        public bool Harmonic { get; set; }

        public bool Trill { get; set; }

        public bool TremoloPicking { get; set; }

        /// <summary>The fret of a grace note before this note, null for none.</summary>
        public int? GraceNoteFret { get; set; }
    }
}
