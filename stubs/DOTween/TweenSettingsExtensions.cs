// Stand-in for DG.Tweening.TweenSettingsExtensions: the chained settings of a tween (ease, delay, loops, update, id, target, callbacks).
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        private static bool Editable<T>(T t) where T : Tween
        {
            return t != null && t.active;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (Editable(t)) { t.easeType = ease; t.easeCurve = null; }
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            if (Editable(t)) { t.easeType = ease; t.easeCurve = null; t.easeOvershootOrAmplitude = overshoot; }
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween
        {
            if (Editable(t)) { t.easeType = ease; t.easeCurve = null; t.easeOvershootOrAmplitude = amplitude; t.easePeriod = period; }
            return t;
        }

        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            if (Editable(t)) t.easeCurve = animCurve;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (Editable(t) && !t.started)
            {
                t.delay = delay;
                t.delayComplete = delay <= 0f;
            }
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            // A count below -1 is stored as it is in this stub, while DOTween turns any such count
            // into -1, its infinite loops.
            if (Editable(t) && !t.started) t.loops = loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (Editable(t) && !t.started) { t.loops = loops == 0 ? 1 : loops; t.loopType = loopType; }
            return t;
        }

        public static T SetAutoKill<T>(this T t) where T : Tween { return SetAutoKill(t, true); }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            if (Editable(t)) t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            // Only the independent flag changes in this stub; DOTween's overload also sets the
            // update type back to the default one.
            if (Editable(t)) t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween
        {
            if (Editable(t)) { t.updateType = updateType; t.isIndependentUpdate = isIndependentUpdate; }
            return t;
        }

        public static T SetId<T>(this T t, object id) where T : Tween
        {
            if (Editable(t)) t.id = id;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (Editable(t)) t.target = target;
            return t;
        }

        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
        {
            if (Editable(t) && !t.started) t.isRelative = isRelative;
            return t;
        }

        public static Tweener From(this Tweener t)
        {
            // This stub only marks the tween, and the values swap at startup; DOTween's From()
            // moves the target to the from value at once.
            if (t != null && t.active && !t.started) t.isFrom = true;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (Editable(t)) t.onStart = action; return t; }
        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween { if (Editable(t)) t.onPlay = action; return t; }
        public static T OnPause<T>(this T t, TweenCallback action) where T : Tween { if (Editable(t)) t.onPause = action; return t; }
        public static T OnRewind<T>(this T t, TweenCallback action) where T : Tween { if (Editable(t)) t.onRewind = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { if (Editable(t)) t.onUpdate = action; return t; }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { if (Editable(t)) t.onStepComplete = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (Editable(t)) t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { if (Editable(t)) t.onKill = action; return t; }
    }
}
