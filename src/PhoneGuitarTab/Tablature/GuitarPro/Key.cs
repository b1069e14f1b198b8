// Part of the game's Guitar Pro model (PhoneGuitarTab.Tablature.GuitarPro), filled by GpReader from .gp3/.gp4/.gp5 files.
namespace PhoneGuitarTab.Tablature.GuitarPro
{
    /// <summary>A major key, numbered by its sharps (positive) or flats (negative) like a key signature.</summary>
    public enum Key
    {
        CFlat = -7,
        GFlat = -6,
        DFlat = -5,
        AFlat = -4,
        EFlat = -3,
        BFlat = -2,
        F = -1,
        C = 0,
        G = 1,
        D = 2,
        A = 3,
        E = 4,
        B = 5,
        FSharp = 6,
        CSharp = 7
    }
}
