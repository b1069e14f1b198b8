// Stand-in for UnityEngine.Video.VideoPlayer (the Unity engine's video component): no video is decoded here, so a
// video never becomes prepared and never plays: Prepare and Play leave it unprepared and raise no event, isPlaying
// stays false and it reports no frames and no audio tracks. Settings (url, source, time, speed, audio volume and
// mute per track, skip-on-drop) keep the values set on them.
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        private readonly Dictionary<ushort, float> m_Volume = new Dictionary<ushort, float>();
        private readonly Dictionary<ushort, bool> m_Mute = new Dictionary<ushort, bool>();

        public VideoPlayer() { playbackSpeed = 1f; source = VideoSource.VideoClip; }

        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event EventHandler seekCompleted;
        public event EventHandler loopPointReached;

        public string url { get; set; }
        public VideoSource source { get; set; }
        public double time { get; set; }
        public float playbackSpeed { get; set; }
        public bool skipOnDrop { get; set; }

        public bool isPrepared { get { return false; } }
        public bool isPlaying { get { return false; } }
        public double length { get { return 0.0; } }
        public float frameRate { get { return 0f; } }
        public ulong frameCount { get { return 0; } }
        public ushort audioTrackCount { get { return 0; } }
        public bool canSetTime { get { return true; } }
        public bool canSetPlaybackSpeed { get { return true; } }
        public bool canSetSkipOnDrop { get { return true; } }

        public void Prepare() { }
        public void Play() { }
        public void Pause() { }

        public void SetDirectAudioVolume(ushort trackIndex, float volume) { m_Volume[trackIndex] = volume; }
        public float GetDirectAudioVolume(ushort trackIndex)
        {
            float v;
            return m_Volume.TryGetValue(trackIndex, out v) ? v : 1f;
        }
        public void SetDirectAudioMute(ushort trackIndex, bool mute) { m_Mute[trackIndex] = mute; }
        public bool GetDirectAudioMute(ushort trackIndex)
        {
            bool m;
            return m_Mute.TryGetValue(trackIndex, out m) && m;
        }
    }
}
