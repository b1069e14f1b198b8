// Part of the game's Guitar Pro model (PhoneGuitarTab.Tablature.GuitarPro), filled by GpReader from .gp3/.gp4/.gp5 files.
namespace PhoneGuitarTab.Tablature.GuitarPro
{
    /// <summary>One of the 64 MIDI channels of the header: program (-1 for none) and mixer values (0-16 scale as stored).</summary>
    public class MidiChannel
    {
        public int Instrument { get; set; }
        public int Volume { get; set; }
        public int Balance { get; set; }
        public int Chorus { get; set; }
        public int Reverb { get; set; }
        public int Phaser { get; set; }
        public int Tremolo { get; set; }
    }
}
