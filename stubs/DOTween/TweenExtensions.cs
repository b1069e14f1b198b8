// Stand-in for DG.Tweening.TweenExtensions: controls a tween (play, pause, kill, complete, …) and reads its state; a null or killed tween is ignored.
namespace DG.Tweening
{
    public static class TweenExtensions
    {
        private static bool Usable(Tween t)
        {
            return t != null && t.active && t.sequenceParent == null;
        }

        public static void Complete(this Tween t) { if (Usable(t)) t.Complete(); }
        /// <summary>
        /// withCallbacks is ignored in this stub: a Sequence's internal callbacks still fire as
        /// completion passes them. In DOTween, a false value skips those callbacks.
        /// </summary>
        public static void Complete(this Tween t, bool withCallbacks) { if (Usable(t)) t.Complete(); }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (!Usable(t)) return;
            if (complete) t.Complete();
            t.Kill();
        }

        public static T Play<T>(this T t) where T : Tween { if (Usable(t)) t.Play(); return t; }
        public static T Pause<T>(this T t) where T : Tween { if (Usable(t)) t.Pause(); return t; }

        public static void PlayForward(this Tween t)
        {
            if (!Usable(t)) return;
            t.isBackwards = false;
            if (!t.isComplete) t.Play();
        }

        public static void PlayBackwards(this Tween t)
        {
            if (!Usable(t)) return;
            t.isBackwards = true;
            if (t.fullPosition > 0f || !t.started) { t.isComplete = false; t.Play(); }
        }

        public static void TogglePause(this Tween t)
        {
            if (!Usable(t)) return;
            if (t.isPlaying) t.Pause(); else t.Play();
        }

        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1f)
        {
            if (!Usable(t)) return;
            if (changeDelayTo >= 0f) t.delay = changeDelayTo;
            t.isBackwards = false;
            t.Rewind(includeDelay);
            t.Play();
        }

        public static void Rewind(this Tween t, bool includeDelay = true)
        {
            if (Usable(t)) t.Rewind(includeDelay);
        }

        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (!Usable(t)) return;
            t.delayComplete = true;
            t.GotoPosition(to, false);
            if (andPlay) t.Play(); else t.Pause();
        }

        public static void Flip(this Tween t)
        {
            if (Usable(t)) t.isBackwards = !t.isBackwards;
        }

        public static bool IsActive(this Tween t) { return t != null && t.active; }
        public static bool IsPlaying(this Tween t) { return t != null && t.active && t.isPlaying; }
        public static bool IsComplete(this Tween t) { return t != null && t.active && t.isComplete; }
        public static bool IsBackwards(this Tween t) { return t != null && t.isBackwards; }

        public static float Duration(this Tween t, bool includeLoops = true)
        {
            if (t == null) return 0f;
            return includeLoops ? t.fullDuration : t.duration;
        }

        public static float Elapsed(this Tween t, bool includeLoops = true)
        {
            if (t == null) return 0f;
            if (includeLoops || t.duration <= 0f) return t.fullPosition;
            return t.fullPosition - t.completedLoops * t.duration;
        }

        public static float ElapsedPercentage(this Tween t, bool includeLoops = true)
        {
            if (t == null) return 0f;
            float d = t.Duration(includeLoops);
            return d > 0f && !float.IsInfinity(d) ? t.Elapsed(includeLoops) / d : 0f;
        }

        public static int CompletedLoops(this Tween t) { return t == null ? 0 : t.completedLoops; }
        public static int Loops(this Tween t) { return t == null ? 0 : t.loops; }
        public static float Delay(this Tween t) { return t == null ? 0f : t.delay; }
    }
}
