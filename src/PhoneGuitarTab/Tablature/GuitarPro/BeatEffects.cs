// Part of the game's Guitar Pro model (PhoneGuitarTab.Tablature.GuitarPro), filled by GpReader from .gp3/.gp4/.gp5 files.
namespace PhoneGuitarTab.Tablature.GuitarPro
{
    /// <summary>Effects of a whole beat: strokes, pick stroke, vibrato, tremolo bar.</summary>
    public class BeatEffects
    {
        public BeatEffects()
        {
            DownStroke = Duration.Unknown;
            UpStroke = Duration.Unknown;
        }

        /// <summary>Speed of a downward stroke, Unknown when the beat has none.</summary>
        public Duration DownStroke { get; set; }

        /// <summary>Speed of an upward stroke, Unknown when the beat has none.</summary>
        public Duration UpStroke { get; set; }

        public PickStroke PickStroke { get; set; }

        public bool Vibrato { get; set; }

        public bool WideVibrato { get; set; }

        public bool FadeIn { get; set; }

        public bool Rasgueado { get; set; }

        /// <summary>0 none, 1 tapping, 2 slapping, 3 popping.</summary>
        public int SlapEffect { get; set; }

        public Bend TremoloBar { get; set; }
    }
}
