// Stand-in for DG.Tweening.ShortcutExtensions46: tweens of Unity UI values (CanvasGroup alpha, Graphic colour, Image fill, Slider value, Text text, LayoutElement size, RectTransform anchors and sizes).
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions46
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return ShortcutExtensions.Float(target, () => target.alpha, a => target.alpha = a, endValue, duration);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return ShortcutExtensions.Alpha(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return ShortcutExtensions.Col(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            return ShortcutExtensions.Float(target, () => target.fillAmount, f => target.fillAmount = f, Mathf.Clamp01(endValue), duration);
        }

        public static Tweener DOValue(this Slider target, float endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.Float(target, () => target.value, v => target.value = snapping ? Mathf.Round(v) : v, endValue, duration);
        }

        // Writes the end text over the start text from the left as time goes on (no scrambled letters).
        public static Tweener DOText(this Text target, string endValue, float duration, bool richTextEnabled = true, ScrambleMode scrambleMode = ScrambleMode.None, string scrambleChars = null)
        {
            // richTextEnabled has no effect here, so a rich-text tag can be shown cut partway,
            // unlike DOTween. The first n characters of the end text replace the start text's
            // first n, with n rounded from end length times t. For example, end "Hello", start
            // "abcdefg" and t = 0.4 give n = 2 and "Hecdefg"; at t = 1 the text is exactly
            // "Hello".
            string start = null;
            string end = endValue ?? string.Empty;
            return DOTween.To(() => 0f, t =>
            {
                if (start == null) start = target.text ?? string.Empty;
                int n = (int)Math.Round(end.Length * Mathf.Clamp01(t));
                string rest = start.Length > n ? start.Substring(n) : string.Empty;
                target.text = t >= 1f ? end : end.Substring(0, n) + rest;
            }, 1f, duration).SetEase(Ease.Linear).SetTarget(target);
        }

        public static Tweener DOPreferredSize(this LayoutElement target, Vector2 endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.Vec2(target, () => new Vector2(target.preferredWidth, target.preferredHeight),
                v => { target.preferredWidth = v.x; target.preferredHeight = v.y; }, endValue, duration, snapping);
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.Vec2(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, snapping);
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.Float(target, () => target.anchoredPosition.x,
                x => { Vector2 p = target.anchoredPosition; p.x = snapping ? Mathf.Round(x) : x; target.anchoredPosition = p; }, endValue, duration);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.Float(target, () => target.anchoredPosition.y,
                y => { Vector2 p = target.anchoredPosition; p.y = snapping ? Mathf.Round(y) : y; target.anchoredPosition = p; }, endValue, duration);
        }

        public static Tweener DOAnchorMin(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.Vec2(target, () => target.anchorMin, v => target.anchorMin = v, endValue, duration, snapping);
        }

        public static Tweener DOAnchorMax(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.Vec2(target, () => target.anchorMax, v => target.anchorMax = v, endValue, duration, snapping);
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.Vec2(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, snapping);
        }

        public static Tweener DOPivotX(this RectTransform target, float endValue, float duration)
        {
            return ShortcutExtensions.Float(target, () => target.pivot.x, x => { Vector2 p = target.pivot; p.x = x; target.pivot = p; }, endValue, duration);
        }

        public static Tweener DOPivotY(this RectTransform target, float endValue, float duration)
        {
            return ShortcutExtensions.Float(target, () => target.pivot.y, y => { Vector2 p = target.pivot; p.y = y; target.pivot = p; }, endValue, duration);
        }

        public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, float strength = 100f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            return DOShakeAnchorPos(target, duration, new Vector2(strength, strength), vibrato, randomness, snapping, fadeOut);
        }

        /// <summary>
        /// As in DOShakeScale, the randomness argument is ignored here, unlike DOTween, and vibrato
        /// is a fixed step count rather than one scaled by duration. The z offset is always zero
        /// because the strength passed in has z set to 0.
        /// </summary>
        public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, Vector2 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            return ShortcutExtensions.Offset(target, () => target.anchoredPosition,
                v => target.anchoredPosition = snapping ? new Vector2(Mathf.Round(v.x), Mathf.Round(v.y)) : new Vector2(v.x, v.y),
                duration, ShortcutExtensions.ShakeOffsets(new Vector3(strength.x, strength.y, 0f), vibrato, fadeOut));
        }
    }
}
