// Part of the game's Guitar Pro model (PhoneGuitarTab.Tablature.GuitarPro), filled by GpReader from .gp3/.gp4/.gp5 files.
namespace PhoneGuitarTab.Tablature.GuitarPro
{
    /// <summary>Bend shapes, numbered as stored.</summary>
    public enum BendType
    {
        None,
        Bend,
        BendRelease,
        BendReleaseBend,
        Prebend,
        PrebendRelease,
        Dip,
        Dive,
        ReleaseUp,
        InvertedDip,
        Return,
        ReleaseDown,
        BendAndHold, // bent up and held to the note's end
        PreBendHoldRelease, // bent before the strike, held, then released
        // the names the exercise loaders use
        BendAndRelease = BendRelease,
        ContinuousBend = BendReleaseBend,
        PreBendAndHold = Prebend,
        PreBendAndRelease = PrebendRelease,
        PreBendRelease = PrebendRelease
    }
}
