// Part of the game's Guitar Pro model (PhoneGuitarTab.Tablature.GuitarPro), filled by GpReader from .gp3/.gp4/.gp5 files.
namespace PhoneGuitarTab.Tablature.GuitarPro
{
    /// <summary>A section marker (rehearsal mark) of a measure.</summary>
    public class Marker
    {
        public string Name { get; set; }

        public Color Color { get; set; }
    }
}
