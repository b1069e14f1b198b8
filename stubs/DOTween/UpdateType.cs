// Stand-in for DG.Tweening.UpdateType: in which frame message a tween advances.
namespace DG.Tweening
{
    public enum UpdateType
    {
        Normal,
        Late,
        Fixed,
        Manual
    }
}
