// Part of the game's Guitar Pro model (PhoneGuitarTab.Tablature.GuitarPro), filled by GpReader from .gp3/.gp4/.gp5 files.
namespace PhoneGuitarTab.Tablature.GuitarPro
{
    /// <summary>The song information of a Guitar Pro file.</summary>
    public class Tablature
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public string Words { get; set; }
        public string Music { get; set; }
        public string Copyright { get; set; }
        public string Tab { get; set; }
        public string Instructions { get; set; }
        public string[] Notice { get; set; }
    }
}
