// Part of the game's Guitar Pro model (PhoneGuitarTab.Tablature.GuitarPro), filled by GpReader from .gp3/.gp4/.gp5 files.
namespace PhoneGuitarTab.Tablature.GuitarPro
{
    /// <summary>The picking direction of a beat.</summary>
    public enum PickStroke
    {
        None = 0,
        Upward = 1,
        Downward = 2
    }
}
