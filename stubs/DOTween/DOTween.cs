// Stand-in for DG.Tweening.DOTween: creates generic tweens and sequences and finds/kills tweens by target or id.
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Creation calls wrap a getter, a setter and a blend function in a ValueTweener, give it the
    /// default ease (a Sequence keeps its own), auto-kill and loop type, mark it playing and add it
    /// to TweenManager; Kill, Complete and the queries walk a copy of that list, which lets them
    /// kill tweens while iterating, and match a tween by its target or its id.
    /// </summary>
    public static class DOTween
    {
        public static Ease defaultEaseType = Ease.OutQuad;
        public static bool defaultAutoKill = true;
        public static LoopType defaultLoopType = LoopType.Restart;
        /// <summary>
        /// This value is stored, but no update in this stub reads it, so changing it has no effect,
        /// whereas in DOTween the global timeScale scales every tween's time.
        /// </summary>
        public static float timeScale = 1f;

        // Registers a new tween with the defaults; it plays from the next frame.
        internal static T Register<T>(T t) where T : Tween
        {
            if (!(t is Sequence)) t.easeType = defaultEaseType;
            t.autoKill = defaultAutoKill;
            t.loopType = defaultLoopType;
            t.isPlaying = true;
            TweenManager.Add(t);
            return t;
        }

        internal static Tweener Make<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
            ValueTweener<T>.Mixer mix, System.Func<T, T, T> add)
        {
            return Register(new ValueTweener<T>(getter, setter, endValue, duration, mix, add));
        }

        public static Sequence Sequence()
        {
            return Register(new Sequence());
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Make(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b);
        }

        public static Tweener To(DOGetter<double> getter, DOSetter<double> setter, double endValue, float duration)
        {
            return Make(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b);
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return Make(getter, setter, endValue, duration, (a, b, t) => (int)System.Math.Round(a + (b - a) * t), (a, b) => a + b);
        }

        public static Tweener To(DOGetter<long> getter, DOSetter<long> setter, long endValue, float duration)
        {
            return Make(getter, setter, endValue, duration, (a, b, t) => (long)System.Math.Round(a + (b - a) * (double)t), (a, b) => a + b);
        }

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return Make(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b);
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Make(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b);
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return Make(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b);
        }

        public static Tweener To(DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Vector3 endValue, float duration)
        {
            return Make(getter, setter, Quaternion.Euler(endValue), duration, (a, b, t) => Quaternion.Slerp(a, b, t), (a, b) => a * b);
        }

        // A "virtual" tween: calls setter with values from startValue to endValue.
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            float current = startValue;
            return To(() => current, x => { current = x; setter(x); }, endValue, duration);
        }

        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (var t in TweenManager.Snapshot())
            {
                if (!t.active || !(Equals(t.target, targetOrId) || Equals(t.id, targetOrId))) continue;
                if (complete) t.Complete();
                t.Kill();
                n++;
            }
            return n;
        }

        public static int KillAll(bool complete = false)
        {
            int n = 0;
            foreach (var t in TweenManager.Snapshot())
            {
                if (complete) t.Complete();
                t.Kill();
                n++;
            }
            return n;
        }

        public static int Complete(object targetOrId)
        {
            int n = 0;
            foreach (var t in TweenManager.Snapshot())
                if (t.active && (Equals(t.target, targetOrId) || Equals(t.id, targetOrId))) { t.Complete(); n++; }
            return n;
        }

        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
        {
            foreach (var t in TweenManager.Snapshot())
                if (t.active && (Equals(t.target, targetOrId) || Equals(t.id, targetOrId)) && (!alsoCheckIfIsPlaying || t.isPlaying))
                    return true;
            return false;
        }

        public static int TotalPlayingTweens()
        {
            int n = 0;
            foreach (var t in TweenManager.Snapshot()) if (t.isPlaying) n++;
            return n;
        }
    }
}
