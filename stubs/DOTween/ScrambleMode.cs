// Stand-in for DG.Tweening.ScrambleMode: which random characters a text tween shows for the letters not yet written (none are shown here).
namespace DG.Tweening
{
    public enum ScrambleMode
    {
        None,
        All,
        Uppercase,
        Lowercase,
        Numerals,
        Custom
    }
}
