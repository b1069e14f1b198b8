// Stand-in for DG.Tweening.ShortcutExtensions: tweens of Transform, Material and Camera values (move, scale, rotate, punch, shake, colour), and DOKill by target.
using System;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Each shortcut wraps one Transform, Material or Camera value in a getter/setter pair, passes
    /// it to DOTween.To and sets the object as the tween's target so that DOKill can find it.
    /// Rotations, punches and shakes instead tween a plain number from 0 to 1. Their setter reads
    /// the start value on the first update, then writes the value for each step of progress.
    /// </summary>
    public static class ShortcutExtensions
    {
        internal static readonly System.Random Shaker = new System.Random();

        internal static Tweener Float(object target, Func<float> get, Action<float> set, float end, float duration)
        {
            return DOTween.To(() => get(), x => set(x), end, duration).SetTarget(target);
        }

        internal static Tweener Vec2(object target, Func<Vector2> get, Action<Vector2> set, Vector2 end, float duration, bool snapping)
        {
            return DOTween.To(() => get(), x => set(snapping ? new Vector2(Mathf.Round(x.x), Mathf.Round(x.y)) : x), end, duration).SetTarget(target);
        }

        internal static Tweener Vec3(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration, bool snapping)
        {
            return DOTween.To(() => get(), x => set(snapping ? new Vector3(Mathf.Round(x.x), Mathf.Round(x.y), Mathf.Round(x.z)) : x), end, duration).SetTarget(target);
        }

        internal static Tweener Col(object target, Func<Color> get, Action<Color> set, Color end, float duration)
        {
            return DOTween.To(() => get(), x => set(x), end, duration).SetTarget(target);
        }

        // Moves the alpha only.
        internal static Tweener Alpha(object target, Func<Color> get, Action<Color> set, float end, float duration)
        {
            return DOTween.To(() => get().a, a => { Color c = get(); c.a = a; set(c); }, end, duration).SetTarget(target);
        }

        // A decaying back-and-forth offset around the start value that ends where it started.
        internal static float Punch(float t, int vibrato, float elasticity)
        {
            if (t <= 0f || t >= 1f) return 0f;
            float s = (float)Math.Sin(t * Math.PI * Math.Max(1, vibrato));
            if (s < 0f) s *= Mathf.Clamp01(elasticity);
            return s * (1f - t);
        }

        internal static Tweener Offset(object target, Func<Vector3> get, Action<Vector3> set, float duration, Func<float, Vector3> offsetAt)
        {
            Vector3 start = Vector3.zero;
            bool hasStart = false;
            return DOTween.To(() => 0f, t =>
            {
                if (!hasStart) { start = get(); hasStart = true; }
                set(start + offsetAt(t));
            }, 1f, duration).SetEase(Ease.Linear).SetTarget(target);
        }

        internal static Func<float, Vector3> ShakeOffsets(Vector3 strength, int vibrato, bool fadeOut)
        {
            int steps = Math.Max(1, vibrato);
            var offsets = new Vector3[steps + 1];
            for (int i = 0; i < steps; i++)
            {
                float fade = fadeOut ? 1f - (float)i / steps : 1f;
                offsets[i] = new Vector3(
                    (float)(Shaker.NextDouble() * 2 - 1) * strength.x * fade,
                    (float)(Shaker.NextDouble() * 2 - 1) * strength.y * fade,
                    (float)(Shaker.NextDouble() * 2 - 1) * strength.z * fade);
            }
            offsets[steps] = Vector3.zero;
            return t =>
            {
                if (t >= 1f) return Vector3.zero;
                float f = t * steps;
                int i = (int)f;
                return offsets[i] + (offsets[i + 1] - offsets[i]) * (f - i);
            };
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vec3(target, () => target.position, v => target.position = v, endValue, duration, snapping);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.position.x, x => { Vector3 p = target.position; p.x = snapping ? Mathf.Round(x) : x; target.position = p; }, endValue, duration);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.position.y, y => { Vector3 p = target.position; p.y = snapping ? Mathf.Round(y) : y; target.position = p; }, endValue, duration);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vec3(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.localPosition.x, x => { Vector3 p = target.localPosition; p.x = snapping ? Mathf.Round(x) : x; target.localPosition = p; }, endValue, duration);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.localPosition.y, y => { Vector3 p = target.localPosition; p.y = snapping ? Mathf.Round(y) : y; target.localPosition = p; }, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Vec3(target, () => target.localScale, v => target.localScale = v, endValue, duration, false);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            return Float(target, () => target.localScale.x, x => { Vector3 s = target.localScale; s.x = x; target.localScale = s; }, endValue, duration);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return Float(target, () => target.localScale.y, y => { Vector3 s = target.localScale; s.y = y; target.localScale = s; }, endValue, duration);
        }

        private static Tweener Rotate(Transform target, Vector3 endValue, float duration, RotateMode mode, bool local)
        {
            Func<Quaternion> get = () => local ? target.localRotation : target.rotation;
            Action<Quaternion> set = q => { if (local) target.localRotation = q; else target.rotation = q; };
            Quaternion start = Quaternion.identity;
            Vector3 startEuler = Vector3.zero;
            bool hasStart = false;
            return DOTween.To(() => 0f, t =>
            {
                if (!hasStart) { start = get(); startEuler = local ? target.localEulerAngles : target.eulerAngles; hasStart = true; }
                switch (mode)
                {
                    case RotateMode.LocalAxisAdd: set(start * Quaternion.Euler(endValue * t)); break;
                    case RotateMode.WorldAxisAdd: set(Quaternion.Euler(endValue * t) * start); break;
                    case RotateMode.FastBeyond360: set(Quaternion.Euler(startEuler + (endValue - startEuler) * t)); break;
                    default: set(Quaternion.Slerp(start, Quaternion.Euler(endValue), t)); break;
                }
            }, 1f, duration).SetTarget(target);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(target, endValue, duration, mode, false);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(target, endValue, duration, mode, true);
        }

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            Quaternion start = Quaternion.identity;
            bool hasStart = false;
            return DOTween.To(() => 0f, t =>
            {
                if (!hasStart) { start = target.rotation; hasStart = true; }
                target.rotation = Quaternion.Slerp(start, endValue, t);
            }, 1f, duration).SetTarget(target);
        }

        public static Tweener DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            Quaternion start = Quaternion.identity;
            bool hasStart = false;
            return DOTween.To(() => 0f, t =>
            {
                if (!hasStart) { start = target.localRotation; hasStart = true; }
                target.localRotation = Quaternion.Slerp(start, endValue, t);
            }, 1f, duration).SetTarget(target);
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Offset(target, () => target.localScale, v => target.localScale = v, duration, t => punch * Punch(t, vibrato, elasticity));
        }

        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
        {
            return Offset(target, () => target.localPosition, v => target.localPosition = snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v,
                duration, t => punch * Punch(t, vibrato, elasticity));
        }

        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            return DOShakeScale(target, duration, new Vector3(strength, strength, strength), vibrato, randomness, fadeOut);
        }

        /// <summary>
        /// randomness is accepted here but never passed on, so it has no effect in this stub, while
        /// in DOTween it sets how far each shake direction may turn.
        /// </summary>
        public static Tweener DOShakeScale(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            return Offset(target, () => target.localScale, v => target.localScale = v, duration, ShakeOffsets(strength, vibrato, fadeOut));
        }

        public static Tweener DOColor(this Material target, Color endValue, float duration)
        {
            return Col(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOColor(this Material target, Color endValue, string property, float duration)
        {
            return Col(target, () => target.GetColor(property), c => target.SetColor(property, c), endValue, duration);
        }

        public static Tweener DOFade(this Material target, float endValue, float duration)
        {
            return Alpha(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOOrthoSize(this Camera target, float endValue, float duration)
        {
            return Float(target, () => target.orthographicSize, v => target.orthographicSize = v, endValue, duration);
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        public static int DOKill(this Material target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }
    }
}
