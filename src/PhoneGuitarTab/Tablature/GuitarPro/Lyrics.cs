// Part of the game's Guitar Pro model (PhoneGuitarTab.Tablature.GuitarPro), filled by GpReader from .gp3/.gp4/.gp5 files.
namespace PhoneGuitarTab.Tablature.GuitarPro
{
    /// <summary>The lyrics of a Guitar Pro file: the track they belong to (1-based) and five lines with their starting measures.</summary>
    public class Lyrics
    {
        public int TrackNumber { get; set; }

        public string[] Lines { get; set; }

        public int[] StartingMeasures { get; set; }
    }
}
