// Part of the game's Guitar Pro model (PhoneGuitarTab.Tablature.GuitarPro), filled by GpReader from .gp3/.gp4/.gp5 files.
namespace PhoneGuitarTab.Tablature.GuitarPro
{
    /// <summary>The document header: format version, song information, lyrics and the additional (playback) information.</summary>
    public class Header
    {
        public Header()
        {
            Tablature = new Tablature();
            AdditionalInfo = new AddInfo();
        }

        /// <summary>The version text at the start of the file, e.g. "FICHIER GUITAR PRO v5.00".</summary>
        public string Version { get; set; }

        /// <summary>3, 4 or 5.</summary>
        public int MajorVersion { get; set; }

        public Tablature Tablature { get; set; }

        /// <summary>Null when the file carries no lyrics.</summary>
        public Lyrics Lyrics { get; set; }

        public bool TripletFeel { get; set; }

        public AddInfo AdditionalInfo { get; set; }
    }
}
