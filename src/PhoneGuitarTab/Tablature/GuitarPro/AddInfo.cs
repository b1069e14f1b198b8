/*
 * Holds header data read for a Guitar Pro tablature: tempo, key, octave, 64 MIDI channel slots,
 * measure and track counts, and optional repeat and jump directions. Key and Octave can only be
 * set; their values stay in private fields.
 */
using System.Linq;

namespace PhoneGuitarTab.Tablature.GuitarPro
{
    public class AddInfo
    {
        public AddInfo()
        {
            // Always 64 slots; each entry stays null until a channel is assigned.
            MidiChannels = new MidiChannel[64];
        }

        public int Tempo { get; set; }

        public Key Key
        {
            set
            {
                key = value;
            }
        }
        private Key key;

        public int Octave
        {
            set
            {
                octave = value;
            }
        }
        private int octave;

        public MidiChannel[] MidiChannels { get; set; }

        public int MeasuresNumber { get; set; }

        public int TracksNumber { get; set; }

        /// <summary>
        /// Null until assigned, so callers check it before asking about directions.
        /// </summary>
        public DirectionMeasures Directions { get; set; }

        /// <summary>
        /// Each property is null when its direction is absent and holds a number when present.
        /// </summary>
        public class DirectionMeasures
        {
            public int? Segno { get; set; }
            public int? DoubleSegno { get; set; }
            public int? Coda { get; set; }
            public int? DoubleCoda { get; set; }
            public int? Fine { get; set; }
            public int? DaCapo { get; set; }
            public int? DaCapoAlCoda { get; set; }
            public int? DaCapoAlDoubleCoda { get; set; }
            public int? DaCapoAlFine { get; set; }
            public int? DaSegno { get; set; }
            public int? DaSegnoAlCoda { get; set; }
            public int? DaSegnoAlDoubleCoda { get; set; }
            public int? DaSegnoAlFine { get; set; }
            public int? DaDoubleSegno { get; set; }
            public int? DaDoubleSegnoAlCoda { get; set; }
            public int? DaDoubleSegnoAlDoubleCoda { get; set; }
            public int? DaDoubleSegnoAlFine { get; set; }
            public int? DaCoda { get; set; }
            public int? DaDoubleCoda { get; set; }

            public bool AnyDirectionsDefined()
            {
                // True when at least one of the 19 direction properties is set.
                return (
                    new int?[]
                {
                    Segno, DoubleSegno, Coda, DoubleCoda, Fine,
                    DaCapo, DaCapoAlCoda, DaCapoAlDoubleCoda, DaCapoAlFine,
                    DaSegno, DaSegnoAlCoda, DaSegnoAlDoubleCoda, DaSegnoAlFine,
                    DaDoubleSegno, DaDoubleSegnoAlCoda, DaDoubleSegnoAlDoubleCoda, DaDoubleSegnoAlFine,
                    DaCoda, DaDoubleCoda
                }.Any(value => value != null));
            }

            public bool DefinesEndingToFine
            {
                get
                {
                    // True when any jump that goes on to Fine is set: da capo, dal segno or dal
                    // double segno.
                    return DaCapoAlFine != null || DaSegnoAlFine != null || DaDoubleSegnoAlFine != null;
                }
            }
         }
    }
}
