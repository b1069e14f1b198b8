// Stand-in for UnityEngine.Animation (the Unity engine's legacy animation player): nothing is animated here.
// It keeps its clips and one AnimationState per clip name; a name asked for that has no clip (missing art) gets a
// blank zero-length clip. Clips have no frames, so a Play finishes at once: Play answers whether a clip was found,
// isPlaying and IsPlaying are false, Sample and Stop change nothing but the state times.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animation : Behaviour, IEnumerable
    {
        private readonly List<AnimationState> m_States = new List<AnimationState>();

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; }
        public bool isPlaying { get { return false; } }

        public Animation() { playAutomatically = true; }

        public AnimationState this[string name] { get { return State(name, true); } }

        private AnimationState State(string name, bool createBlank)
        {
            foreach (AnimationState s in m_States) if (s.name == name) return s;
            if (!createBlank) return null;
            var state = new AnimationState(name, new AnimationClip { name = name });
            m_States.Add(state);
            return state;
        }


        public AnimationClip GetClip(string name)
        {
            AnimationState s = State(name, false);
            return s != null ? s.clip : null;
        }

        public bool Play()
        {
            if (clip == null) return false;
            Play(clip.name);
            return true;
        }

        public bool Play(string animation)
        {
            AnimationState s = State(animation, true);
            s.time = 0f;
            return true;
        }

        public bool IsPlaying(string name) { return false; }

        public void Stop()
        {
            foreach (AnimationState s in m_States) { s.time = 0f; s.enabled = false; }
        }

        public void Stop(string name)
        {
            AnimationState s = State(name, false);
            if (s != null) { s.time = 0f; s.enabled = false; }
        }

        public void Sample() { }

        public IEnumerator GetEnumerator() { return m_States.ToArray().GetEnumerator(); }
    }
}
