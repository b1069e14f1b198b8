// Stand-in for UnityEngine.Video.VideoPlayer (the Unity engine's video component). No picture is decoded: a clip or
// URL given is taken as ClipLength (10 s) long at ClipFrameRate (30) frames a second, as the game's lesson data gives
// no length. Prepare makes it prepared as the next frame starts (prepareCompleted); Play (preparing first if need be)
// plays it from there (isPlaying at once, started as the next frame starts), and while playing its time advances
// with the engine clock (playbackSpeed times each frame's deltaTime); at the end it stops there (loopPointReached).
// Pause stops the clock; setting time seeks (within the clip; seekCompleted as the next frame starts); a new url or
// source leaves it unprepared at 0. A destroyed player stops. It has no audio tracks. Settings (speed, audio volume
// and mute per track, skip-on-drop) keep the values set on them.
using System;
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        private readonly Dictionary<ushort, float> m_Volume = new Dictionary<ushort, float>();
        private readonly Dictionary<ushort, bool> m_Mute = new Dictionary<ushort, bool>();

        public const double ClipLength = 10.0;
        public const float ClipFrameRate = 30f;

        private string m_Url;
        private VideoSource m_Source = VideoSource.VideoClip;
        private double m_Time;
        private bool m_Preparing, m_Prepared, m_Playing, m_PlayOnPrepared, m_StartPending, m_SeekPending, m_Ticking;

        public VideoPlayer() { playbackSpeed = 1f; }

        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event EventHandler seekCompleted;
        public event EventHandler loopPointReached;

        public string url { get { return m_Url; } set { if (value != m_Url) Unload(); m_Url = value; } }
        public VideoSource source { get { return m_Source; } set { if (value != m_Source) Unload(); m_Source = value; } }
        public double time
        {
            get { return m_Time; }
            set
            {
                m_Time = Math.Max(0.0, m_Prepared ? Math.Min(value, ClipLength) : value);
                m_SeekPending = m_Prepared;
                Schedule();
            }
        }
        public float playbackSpeed { get; set; }
        public bool skipOnDrop { get; set; }

        public bool isPrepared { get { return m_Prepared; } }
        public bool isPlaying { get { return m_Playing; } }
        public double length { get { return m_Prepared ? ClipLength : 0.0; } }
        public float frameRate { get { return m_Prepared ? ClipFrameRate : 0f; } }
        public ulong frameCount { get { return m_Prepared ? (ulong)(ClipLength * ClipFrameRate) : 0; } }
        public ushort audioTrackCount { get { return 0; } }
        public bool canSetTime { get { return true; } }
        public bool canSetPlaybackSpeed { get { return true; } }
        public bool canSetSkipOnDrop { get { return true; } }

        public void Prepare()
        {
            if (m_Prepared || (m_Url == null && m_Source == VideoSource.Url)) return;
            m_Preparing = true;
            Schedule();
        }

        public void Play()
        {
            if (!m_Prepared) { m_PlayOnPrepared = true; Prepare(); return; }
            if (m_Playing) return;
            if (m_Time >= ClipLength) m_Time = 0.0;
            m_Playing = m_StartPending = true;
            Schedule();
        }

        public void Pause() { m_Playing = m_PlayOnPrepared = m_StartPending = false; }

        private void Unload()
        {
            m_Preparing = m_Prepared = m_Playing = m_PlayOnPrepared = m_StartPending = m_SeekPending = false;
            m_Time = 0.0;
        }

        // What the player does as a frame starts (after the clock advanced): prepare, seek, start, advance.
        private void Schedule()
        {
            if (m_Ticking) return;
            m_Ticking = true;
            EngineLoop.beforeFrame += Tick;
        }

        private void Tick()
        {
            m_Ticking = false;
            if (isDestroyed) return;
            if (m_Preparing)
            {
                m_Preparing = false;
                m_Prepared = true;
                Raise(prepareCompleted);
                if (m_PlayOnPrepared && m_Prepared) { m_PlayOnPrepared = false; Play(); }
            }
            if (m_SeekPending) { m_SeekPending = false; Raise(seekCompleted); }
            if (m_StartPending) { m_StartPending = false; if (m_Playing) Raise(started); }
            else if (m_Playing)
            {
                m_Time = Math.Min(ClipLength, m_Time + Time.deltaTime * playbackSpeed);
                if (m_Time >= ClipLength) { m_Playing = false; Raise(loopPointReached); }
            }
            if (m_Playing || m_Preparing || m_SeekPending || m_StartPending) Schedule();
        }

        private void Raise(EventHandler handler)
        {
            if (handler == null) return;
            try { handler(this); }
            catch (Exception e) { Debug.LogException(e); }
        }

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
