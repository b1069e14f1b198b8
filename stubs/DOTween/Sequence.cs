// Stand-in for DG.Tweening.Sequence: a tween that runs other tweens, intervals and callbacks on its own timeline.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    /// <summary>
    /// Unlike DOTween, this stub gives the randomness argument no effect: offsets are fully random
    /// in each axis. It also treats vibrato as the total number of shake points over the whole
    /// tween, whatever the duration, while DOTween scales the number of shakes with the duration.
    /// Each point's size shrinks linearly when fadeOut is set; e.g. vibrato 4 gives fades 1, 0.75,
    /// 0.5, 0.25 and then a final zero.
    /// </summary>
    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            public float time;
            public Tween tween;
            public TweenCallback callback;
        }

        private readonly List<Item> items = new List<Item>();
        private float lastAppendStart;
        private float lastLoopPosition;
        private int lastLoopIndex = -1;

        internal Sequence()
        {
            easeType = Ease.Linear;
        }

        private bool CanEdit(Tween t)
        {
            if (started) return false;
            if (t == null || !t.active || t.sequenceParent != null || t == this) return false;
            return true;
        }

        private void Nest(Tween t, float at)
        {
            TweenManager.Remove(t);
            t.sequenceParent = this;
            t.isPlaying = false;
            t.delayComplete = true;
            items.Add(new Item { time = at, tween = t });
            float end = at + t.delay + (t.isInfinite ? t.duration : t.fullDuration);
            if (end > duration) duration = end;
        }

        public Sequence Append(Tween t)
        {
            if (!CanEdit(t)) return this;
            lastAppendStart = duration;
            Nest(t, duration);
            return this;
        }

        public Sequence Prepend(Tween t)
        {
            if (!CanEdit(t)) return this;
            float shift = t.delay + (t.isInfinite ? t.duration : t.fullDuration);
            Shift(shift);
            lastAppendStart = 0f;
            Nest(t, 0f);
            return this;
        }

        public Sequence Join(Tween t)
        {
            if (!CanEdit(t)) return this;
            Nest(t, lastAppendStart);
            return this;
        }

        public Sequence Insert(float atPosition, Tween t)
        {
            if (!CanEdit(t)) return this;
            Nest(t, atPosition);
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            if (started) return this;
            lastAppendStart = duration;
            duration += interval;
            return this;
        }

        public Sequence PrependInterval(float interval)
        {
            if (started) return this;
            Shift(interval);
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            return InsertCallback(duration, callback);
        }

        public Sequence PrependCallback(TweenCallback callback)
        {
            return InsertCallback(0f, callback);
        }

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            if (started || callback == null) return this;
            items.Add(new Item { time = atPosition, callback = callback });
            if (atPosition > duration) duration = atPosition;
            return this;
        }

        private void Shift(float by)
        {
            foreach (var item in items) item.time += by;
            lastAppendStart += by;
            duration += by;
        }

        internal override void KillNested()
        {
            foreach (var item in items)
                if (item.tween != null) item.tween.Kill();
        }

        internal override void ApplyLoop(float loopPosition, int loopIndex, bool fromUpdate)
        {
            float pos = loopType == LoopType.Yoyo && loopIndex % 2 == 1 ? duration - loopPosition : loopPosition;
            // the timeline runs linearly unless an ease was set on the sequence
            float t = easeType == Ease.Linear && easeCurve == null ? pos : EasedTime(pos) * duration;
            if (loopIndex != lastLoopIndex && lastLoopIndex >= 0 && loopType == LoopType.Restart)
            {
                // a new loop: set the nested tweens back to their starts, last first
                for (int i = items.Count - 1; i >= 0; i--)
                    if (items[i].tween != null && items[i].tween.started) items[i].tween.GotoPosition(0f, false);
                lastLoopPosition = 0f;
            }
            float from = lastLoopIndex < 0 ? -1f : lastLoopPosition;
            lastLoopIndex = loopIndex;
            lastLoopPosition = t;
            if (t >= from)
            {
                foreach (var item in items.ToArray()) Run(item, from, t, fromUpdate);
            }
            else
            {
                for (int i = items.Count - 1; i >= 0; i--) Run(items[i], from, t, fromUpdate);
            }
        }

        private void Run(Item item, float from, float to, bool fromUpdate)
        {
            if (item.callback != null)
            {
                bool passed = to >= from ? (from < item.time && to >= item.time) : (to < item.time && from >= item.time);
                if (passed && to >= from) item.callback();
                return;
            }
            Tween t = item.tween;
            if (!t.active) return;
            float local = to - item.time - t.delay;
            if (local < 0f)
            {
                if (!t.started) return;
                local = 0f;
            }
            bool wasComplete = t.isComplete;
            t.GotoPosition(local, fromUpdate);
            if (!wasComplete && t.isComplete) t.isPlaying = false;
        }
    }
}
