// Part of the game's Guitar Pro model (PhoneGuitarTab.Tablature.GuitarPro), filled by GpReader from .gp3/.gp4/.gp5 files.
namespace PhoneGuitarTab.Tablature.GuitarPro
{
    /// <summary>A beat: its duration, the notes struck on it (string order), a chord diagram, text and effects.</summary>
    public class Beat
    {
        public Beat()
        {
            Notes = new Note[0];
            Strings = new bool[7];
            Duration = Duration.Quarter;
        }

        /// <summary>Which of the seven strings (string 1 first) the beat strikes.</summary>
        public bool[] Strings { get; set; }

        public Duration Duration { get; set; }

        public bool DottedNotes { get; set; }

        /// <summary>The tuplet (3 for a triplet); 0 or 1 for none.</summary>
        public int NTuplet { get; set; }

        /// <summary>An empty beat (no notes, not a rest).</summary>
        public bool EmptyBit { get; set; }

        public bool RestBit { get; set; }

        public Note[] Notes { get; set; }

        public ChordDiagram ChordDiagram { get; set; }

        public string Text { get; set; }

        public BeatEffects Effects { get; set; }

        /// <summary>The beat's vibrato: strong for a wide vibrato, weak for a plain one.</summary>
        public BeatPitchEffect Vibrato => Effects == null ? BeatPitchEffect.None : Effects.WideVibrato ? BeatPitchEffect.StrongVibrato : Effects.Vibrato ? BeatPitchEffect.WeakVibrato : BeatPitchEffect.None;

        /// <summary>Whether the beat has a whammy (tremolo) bar bend.</summary>
        public bool WhammyBarExtended => Effects != null && Effects.TremoloBar != null;

        public bool WhammyOrVibratoOrPickstrokeExists => WhammyBarExtended || Vibrato != BeatPitchEffect.None || (Effects != null && Effects.PickStroke != PickStroke.None);

        public MixTableChange MixTableChange { get; set; }

        /// <summary>0 for the first voice, 1 for the second (Guitar Pro 5).</summary>
        public int Voice { get; set; }
    }
}
