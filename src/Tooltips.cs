using System;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Hints attached to UI controls: each control keeps the last hint given to it, which the tooltip
/// view shows beside it when the pointer rests on it.
/// </summary>
public static class Tooltips
{
    public class HintInfo
    {
        public string Text;
        public TooltipSide Side;
        public bool ShowOnce;
        public bool Persistent;
        public float Delay;
        public Action OnShown;
    }

    private static readonly Dictionary<Selectable, HintInfo> hints = new Dictionary<Selectable, HintInfo>();

    public static void Hint(Selectable target, string text, TooltipSide side, bool showOnce, bool persistent, float delay, Action onShown)
    {
        if (target == null)
        {
            return;
        }

        hints[target] = new HintInfo
        {
            Text = text,
            Side = side,
            ShowOnce = showOnce,
            Persistent = persistent,
            Delay = delay,
            OnShown = onShown
        };
    }
}
