// Stand-in for NGUI's TweenColor: tweens the colour of the NGUI widget or UI graphic on its object.
using UnityEngine;

public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    public Color value
    {
        get
        {
            var widget = ComponentAsIs<UIWidget>();
            if (widget != null) return widget.color;
            var graphic = ComponentAsIs<UnityEngine.UI.Graphic>();
            return graphic != null ? graphic.color : Color.black;
        }
        set
        {
            var widget = ComponentAsIs<UIWidget>();
            if (widget != null) { widget.color = value; return; }
            var graphic = ComponentAsIs<UnityEngine.UI.Graphic>();
            if (graphic != null) graphic.color = value;
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = Color.Lerp(from, to, factor);
    }
}
