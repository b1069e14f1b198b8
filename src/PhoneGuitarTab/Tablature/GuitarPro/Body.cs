// Part of the game's Guitar Pro model (PhoneGuitarTab.Tablature.GuitarPro), filled by GpReader from .gp3/.gp4/.gp5 files.
namespace PhoneGuitarTab.Tablature.GuitarPro
{
    /// <summary>
    /// The tracks, the measure headers and the beats. MeasureTrackPairs holds one entry per measure
    /// and track, measure-major: pair = measure * Tracks.Length + track.
    /// </summary>
    public class Body
    {
        public Body()
        {
            Tracks = new Track[0];
            Measures = new Measure[0];
            MeasureTrackPairs = new MeasureTrackPair[0];
        }

        public Track[] Tracks { get; set; }

        public Measure[] Measures { get; set; }

        public MeasureTrackPair[] MeasureTrackPairs { get; set; }
    }
}
