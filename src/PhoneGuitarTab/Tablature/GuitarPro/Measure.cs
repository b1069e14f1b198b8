// Part of the game's Guitar Pro model (PhoneGuitarTab.Tablature.GuitarPro), filled by GpReader from .gp3/.gp4/.gp5 files.
using System.Collections.Generic;
using MusicRepresentations;
using MusicScore;

namespace PhoneGuitarTab.Tablature.GuitarPro
{
    /// <summary>A measure header: time signature, key, repeat signs, alternative endings and marker.</summary>
    public class Measure : ITimeSignature
    {
        public Measure()
        {
            Numerator = 4;
            Denominator = 4;
            Jumps = new List<RepeatsResolver.MeasureJump>();
        }

        public int Numerator { get; set; }

        public int Denominator { get; set; }

        public bool BeginRepeat { get; set; }

        /// <summary>How many times playing goes back from this measure to the begin-repeat sign (0: no end-repeat sign).</summary>
        public int NumberOfRepetitions { get; set; }

        /// <summary>The alternative endings this measure belongs to, one bit each (bit 0 = first ending); 0 for none.</summary>
        public byte NumberAltEnding { get; set; }

        public Marker PresenceMarker { get; set; }

        public Key TonalityMeasure { get; set; }

        public bool IsMinorKey { get; set; }

        public bool DoubleBar { get; set; }

        /// <summary>Jumps (D.C., D.S., to coda) leaving from this measure; filled while repeats are resolved.</summary>
        public List<RepeatsResolver.MeasureJump> Jumps { get; private set; }
    }
}
