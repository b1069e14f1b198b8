// Part of the DOTween stand-in (DG.Tweening): the list of running tweens, advanced each frame by DOTweenComponent;
// a tween that throws is killed with a warning, as DOTween's safe mode (on by default) does.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    internal static class TweenManager
    {
        private static readonly List<Tween> tweens = new List<Tween>();
        private static DOTweenComponent component;

        internal static int Count { get { return tweens.Count; } }

        internal static void Add(Tween t)
        {
            EnsureComponent();
            tweens.Add(t);
        }

        internal static void Remove(Tween t)
        {
            tweens.Remove(t);
        }

        internal static List<Tween> Snapshot()
        {
            return new List<Tween>(tweens);
        }

        private static void EnsureComponent()
        {
            if (component != null) return;
            var go = new GameObject("[DOTween]");
            go.hideFlags = HideFlags.HideAndDontSave;
            Object.DontDestroyOnLoad(go);
            component = go.AddComponent<DOTweenComponent>();
        }

        // Called when the hidden object goes away (the engine was reset): the tweens go with it.
        internal static void Clear(DOTweenComponent owner)
        {
            if (component != owner) return;
            component = null;
            tweens.Clear();
        }

        internal static void Update(UpdateType type, float scaledDelta, float unscaledDelta)
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.active || t.updateType != type) continue;
                // DOTween's safe mode: a tween whose target or getter/setter fails (a target missing) is killed
                // with a warning instead of failing every frame.
                try { t.Advance(t.isIndependentUpdate ? unscaledDelta : scaledDelta); }
                catch (System.Exception e)
                {
                    Debug.LogWarning("DOTween safe mode: a tween failed (target missing?) and has been killed: " + e.Message);
                    t.Kill();
                }
            }
        }
    }
}
