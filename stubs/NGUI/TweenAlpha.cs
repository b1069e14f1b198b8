// Stand-in for NGUI's TweenAlpha: tweens the alpha of the NGUI rect, CanvasGroup or UI graphic on its object.
using UnityEngine;

public class TweenAlpha : UITweener
{
    [Range(0f, 1f)] public float from = 1f;
    [Range(0f, 1f)] public float to = 1f;

    /// <summary>
    /// Unlike NGUI, which also tweens a SpriteRenderer, this stub uses only a UIRect, CanvasGroup
    /// or UI Graphic, else reads 1.
    /// </summary>
    public float value
    {
        get
        {
            var rect = ComponentAsIs<UIRect>();
            if (rect != null) return rect.alpha;
            var group = ComponentAsIs<CanvasGroup>();
            if (group != null) return group.alpha;
            var graphic = ComponentAsIs<UnityEngine.UI.Graphic>();
            return graphic != null ? graphic.color.a : 1f;
        }
        set
        {
            var rect = ComponentAsIs<UIRect>();
            if (rect != null) { rect.alpha = value; return; }
            var group = ComponentAsIs<CanvasGroup>();
            if (group != null) { group.alpha = value; return; }
            var graphic = ComponentAsIs<UnityEngine.UI.Graphic>();
            if (graphic != null) { Color c = graphic.color; c.a = value; graphic.color = c; }
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = Mathf.Lerp(from, to, factor);
    }
}
