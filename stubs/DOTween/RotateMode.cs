// Stand-in for DG.Tweening.RotateMode: how a rotation tween reads its target angles.
namespace DG.Tweening
{
    public enum RotateMode
    {
        Fast,
        FastBeyond360,
        WorldAxisAdd,
        LocalAxisAdd
    }
}
