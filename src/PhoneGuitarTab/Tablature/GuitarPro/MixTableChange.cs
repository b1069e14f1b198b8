// Part of the game's Guitar Pro model (PhoneGuitarTab.Tablature.GuitarPro), filled by GpReader from .gp3/.gp4/.gp5 files.
namespace PhoneGuitarTab.Tablature.GuitarPro
{
    /// <summary>A mix table change on a beat; each item is null when unchanged.</summary>
    public class MixTableChange
    {
        public MixTableItem Instrument { get; set; }
        public MixTableItem Volume { get; set; }
        public MixTableItem Balance { get; set; }
        public MixTableItem Chorus { get; set; }
        public MixTableItem Reverb { get; set; }
        public MixTableItem Phaser { get; set; }
        public MixTableItem Tremolo { get; set; }

        /// <summary>The new tempo in beats per minute.</summary>
        public MixTableItem Tempo { get; set; }
    }
}
