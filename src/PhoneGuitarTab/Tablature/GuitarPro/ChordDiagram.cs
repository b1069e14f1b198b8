// Part of the game's Guitar Pro model (PhoneGuitarTab.Tablature.GuitarPro), filled by GpReader from .gp3/.gp4/.gp5 files.
namespace PhoneGuitarTab.Tablature.GuitarPro
{
    /// <summary>A chord diagram on a beat: its name and the fret of each string (string 1 first; -1 not played).</summary>
    public class ChordDiagram
    {
        public ChordDiagram()
        {
            Frets = new int[0];
        }

        public string Name { get; set; }

        /// <summary>The fret the diagram starts at.</summary>
        public int BaseFret { get; set; }

        public int[] Frets { get; set; }
    }
}
