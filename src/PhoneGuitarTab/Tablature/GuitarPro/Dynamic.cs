// Part of the game's Guitar Pro model (PhoneGuitarTab.Tablature.GuitarPro), filled by GpReader from .gp3/.gp4/.gp5 files.
namespace PhoneGuitarTab.Tablature.GuitarPro
{
    /// <summary>A note's dynamic, numbered as the file stores it in Note.Dynamic (1 ppp ... 8 fff, 0 none).</summary>
    public enum Dynamic
    {
        None = 0,
        PPP = 1,
        PP = 2,
        P = 3,
        MP = 4,
        MF = 5,
        F = 6,
        FF = 7,
        FFF = 8
    }
}
