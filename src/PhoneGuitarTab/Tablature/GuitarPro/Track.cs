// Part of the game's Guitar Pro model (PhoneGuitarTab.Tablature.GuitarPro), filled by GpReader from .gp3/.gp4/.gp5 files.
namespace PhoneGuitarTab.Tablature.GuitarPro
{
    /// <summary>A track: name, strings (StringTuning holds 7 open-string MIDI notes, string 1 = highest first), MIDI channel index and capo.</summary>
    public class Track
    {
        public Track()
        {
            StringTuning = new int[7];
        }

        public string Name { get; set; }

        public bool IsDrumsTrack { get; set; }

        public bool Is12StringedGuitarTrack { get; set; }

        public bool IsBanjoTrack { get; set; }

        public int StringNumber { get; set; }

        public int[] StringTuning { get; set; }

        public int Port { get; set; }

        /// <summary>0-based index into the header's MIDI channels.</summary>
        public int Channel { get; set; }

        public int ChannelEffects { get; set; }

        public int FretsNumber { get; set; }

        public int CapoHeight { get; set; }

        public Color Color { get; set; }
    }
}
