// Part of the game's Guitar Pro model (PhoneGuitarTab.Tablature.GuitarPro), filled by GpReader from .gp3/.gp4/.gp5 files.
namespace PhoneGuitarTab.Tablature.GuitarPro
{
    /// <summary>A finger as stored (-1 open/no finger, 0 thumb ... 4 little finger); Unknown when not stored.</summary>
    public enum Fingering
    {
        Unknown = -2,
        NoFinger = -1,
        Thumb = 0,
        Index = 1,
        MiddleFinger = 2,
        RingFinger = 3,
        LittleFinger = 4,
        Tied = 5, // a tied note: keeps the finger of the note it continues
        // the names the fingering estimation (TabFingers) uses
        Undefined = NoFinger,
        Minimum = Index,
        MinimumPinky = Index,
        Middle = MiddleFinger,
        MaximumPinky = LittleFinger
    }
}
