// Stand-in for DG.Tweening.Tweener: a tween that animates one value of a target between a start and an end value.
namespace DG.Tweening
{
    public abstract class Tweener : Tween
    {
        internal bool isFrom;

        internal Tweener()
        {
        }

        public abstract Tweener ChangeEndValue(object newEndValue, bool snapStartValue);
        public abstract Tweener ChangeEndValue(object newEndValue, float newDuration = -1f, bool snapStartValue = false);
        public abstract Tweener ChangeStartValue(object newStartValue, float newDuration = -1f);
    }
}
