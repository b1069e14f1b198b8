// Part of the game's Guitar Pro model (PhoneGuitarTab.Tablature.GuitarPro), filled by GpReader from .gp3/.gp4/.gp5 files.
namespace PhoneGuitarTab.Tablature.GuitarPro
{
    /// <summary>A changed mix table value and the number of beats the change takes.</summary>
    public class MixTableItem
    {
        public int NewValue { get; set; }

        public int Duration { get; set; }
    }
}
