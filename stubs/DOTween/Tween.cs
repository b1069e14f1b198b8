// Stand-in for DG.Tweening.Tween: a timed animation advanced by the frame loop, with delay, loops, ease, play state and callbacks.
using System;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// A tween keeps one timeline that runs across all its loops and begins after its delay.
    /// Advance first uses up the delay, then moves fullPosition. GotoPosition clamps the new
    /// position, picks the loop, calls the subclass's ApplyLoop and fires the step, update,
    /// complete and rewind callbacks. At the end it kills the tween when autoKill is set and the
    /// tween is not inside a Sequence.
    /// </summary>
    public abstract class Tween
    {
        public float timeScale = 1f;
        public bool isBackwards;
        public object id;
        public object target;
        public TweenCallback onPlay;
        public TweenCallback onPause;
        public TweenCallback onRewind;
        public TweenCallback onUpdate;
        public TweenCallback onStepComplete;
        public TweenCallback onComplete;
        public TweenCallback onKill;
        internal TweenCallback onStart;

        internal float duration;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease easeType = Ease.OutQuad;
        internal AnimationCurve easeCurve;
        internal float easeOvershootOrAmplitude = 1.70158f;
        internal float easePeriod;
        internal bool autoKill = true;
        internal UpdateType updateType = UpdateType.Normal;
        internal bool isIndependentUpdate;
        internal bool isRelative;
        internal Sequence sequenceParent;

        internal bool active = true;
        internal bool isPlaying;
        internal bool isComplete;
        internal bool started;
        internal bool delayComplete;
        internal float elapsedDelay;
        internal float fullPosition;
        internal int completedLoops;

        internal bool isInfinite { get { return loops < 0; } }

        internal float fullDuration { get { return isInfinite ? float.PositiveInfinity : duration * loops; } }

        // Eased progress 0..1 of a time within one loop.
        internal float EasedTime(float loopPosition)
        {
            float t = duration > 0f ? loopPosition / duration : 1f;
            if (easeCurve != null) return easeCurve.Evaluate(t);
            return EaseCurves.Evaluate(easeType, t, easeOvershootOrAmplitude, easePeriod);
        }

        // Reads start values (the first time the tween runs).
        internal virtual void Startup() { }

        // Sets the target for a position within one loop and the index of that loop.
        internal abstract void ApplyLoop(float loopPosition, int loopIndex, bool fromUpdate);

        internal void EnsureStarted()
        {
            if (started) return;
            started = true;
            Startup();
            if (onStart != null) onStart();
        }

        // Moves the tween to a position on its whole timeline (all loops, no delay), firing loop and completion callbacks.
        internal void GotoPosition(float to, bool fromUpdate)
        {
            if (!active) return;
            EnsureStarted();
            if (to < 0f) to = 0f;
            if (!isInfinite && to > fullDuration) to = fullDuration;
            int oldLoop = LoopIndexOf(fullPosition);
            fullPosition = to;
            int loop = LoopIndexOf(to);
            float loopPos = duration > 0f ? to - loop * duration : 0f;
            bool atEnd = !isInfinite && to >= fullDuration;
            if (atEnd) { loop = Math.Max(0, loops - 1); loopPos = duration; }
            ApplyLoop(loopPos, loop, fromUpdate);
            if (loop != oldLoop) completedLoops = loop;
            if (fromUpdate && loop > oldLoop && onStepComplete != null)
                for (int i = oldLoop; i < loop; i++) onStepComplete();
            if (onUpdate != null && fromUpdate) onUpdate();
            if (atEnd && !isBackwards)
            {
                completedLoops = loops;
                if (!isComplete)
                {
                    isComplete = true;
                    isPlaying = false;
                    if (fromUpdate && onStepComplete != null) onStepComplete();
                    if (onComplete != null) onComplete();
                    if (autoKill && sequenceParent == null) Kill();
                }
            }
            else
            {
                isComplete = false;
                if (to <= 0f && isBackwards && fromUpdate)
                {
                    isPlaying = false;
                    if (onRewind != null) onRewind();
                }
            }
        }

        private int LoopIndexOf(float position)
        {
            if (duration <= 0f) return 0;
            int i = (int)Math.Floor(position / duration);
            if (!isInfinite && i >= loops) i = loops - 1;
            return Math.Max(0, i);
        }

        // One frame's time for a tween that the manager runs.
        internal void Advance(float deltaTime)
        {
            if (!active || !isPlaying) return;
            float dt = deltaTime * timeScale;
            if (!delayComplete)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay) return;
                dt = elapsedDelay - delay;
                elapsedDelay = delay;
                delayComplete = true;
            }
            GotoPosition(fullPosition + (isBackwards ? -dt : dt), true);
        }

        internal void Kill()
        {
            if (!active) return;
            active = false;
            isPlaying = false;
            TweenManager.Remove(this);
            KillNested();
            if (onKill != null) onKill();
        }

        internal virtual void KillNested() { }

        internal void Complete()
        {
            if (!active || isComplete) return;
            delayComplete = true;
            isBackwards = false;
            if (isInfinite) return;
            GotoPosition(fullDuration, false);
        }

        internal void Rewind(bool includeDelay)
        {
            if (!active) return;
            isPlaying = false;
            if (includeDelay) { delayComplete = delay <= 0f; elapsedDelay = 0f; }
            if (fullPosition > 0f || !started)
            {
                if (started) GotoPosition(0f, false);
                if (onRewind != null) onRewind();
            }
            completedLoops = 0;
            isComplete = false;
        }

        internal void Play()
        {
            if (!active || isPlaying) return;
            if (isComplete && !isBackwards) return;
            isPlaying = true;
            if (onPlay != null) onPlay();
        }

        internal void Pause()
        {
            if (!active || !isPlaying) return;
            isPlaying = false;
            if (onPause != null) onPause();
        }
    }
}
