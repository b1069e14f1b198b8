// Part of the DOTween stand-in (DG.Tweening): the Tweener of one value type, read by a getter, written by a setter, mixed by an interpolation function.
using System;
using DG.Tweening.Core;

namespace DG.Tweening
{
    internal sealed class ValueTweener<T> : Tweener
    {
        // (Incremental loops run as Restart loops.) start, end, eased time 0..1 (may leave 0..1 for back/elastic eases) → value
        internal delegate T Mixer(T start, T end, float t);

        private readonly DOGetter<T> getter;
        private readonly DOSetter<T> setter;
        private readonly Mixer mix;
        private readonly Func<T, T, T> add;
        internal T startValue;
        internal T endValue;
        private bool hasStart;

        internal ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Mixer mix, Func<T, T, T> add)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration < 0f ? 0f : duration;
            this.mix = mix;
            this.add = add;
        }

        internal override void Startup()
        {
            if (hasStart) return;
            hasStart = true;
            startValue = getter();
            if (isRelative && add != null) endValue = add(startValue, endValue);
            if (isFrom) { T s = startValue; startValue = endValue; endValue = s; }
        }

        internal override void ApplyLoop(float loopPosition, int loopIndex, bool fromUpdate)
        {
            float pos = loopType == LoopType.Yoyo && loopIndex % 2 == 1 ? duration - loopPosition : loopPosition;
            setter(mix(startValue, endValue, EasedTime(pos)));
        }

        public override Tweener ChangeEndValue(object newEndValue, bool snapStartValue)
        {
            return ChangeEndValue(newEndValue, -1f, snapStartValue);
        }

        public override Tweener ChangeEndValue(object newEndValue, float newDuration = -1f, bool snapStartValue = false)
        {
            // An end value of another type throws InvalidCastException in this stub, where DOTween
            // logs an error and leaves the tween unchanged.
            endValue = (T)newEndValue;
            if (newDuration > 0f) duration = newDuration;
            if (snapStartValue) { startValue = getter(); hasStart = true; }
            if (started) GotoPosition(fullPosition, false);
            return this;
        }

        public override Tweener ChangeStartValue(object newStartValue, float newDuration = -1f)
        {
            startValue = (T)newStartValue;
            hasStart = true;
            if (newDuration > 0f) duration = newDuration;
            return this;
        }
    }
}
