// Part of the game's Guitar Pro model (PhoneGuitarTab.Tablature.GuitarPro), filled by GpReader from .gp3/.gp4/.gp5 files.
namespace PhoneGuitarTab.Tablature.GuitarPro
{
    /// <summary>Note values as stored (-2 whole ... 5 128th); Unknown marks "none", e.g. a beat without a stroke.</summary>
    public enum Duration
    {
        Whole = -2,
        Half = -1,
        Quarter = 0,
        Eighth = 1,
        Sixteenth = 2,
        ThirtySecond = 3,
        SixtyFourth = 4,
        HundredTwentyEighth = 5,
        Unknown = 100
    }
}
