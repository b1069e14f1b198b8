// Stand-in for DG.Tweening.Core.DOGetter: reads the value a generic tween animates.
namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
}
