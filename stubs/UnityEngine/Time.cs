// Stand-in for UnityEngine.Time (the Unity engine's clock): game time advanced by EngineLoop each frame,
// real time from a stopwatch.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static Stopwatch clock = Stopwatch.StartNew();
        static float gameTime, frameDelta, unscaledGameTime, unscaledFrameDelta;
        static int frames;
        static float scale = 1f;

        public static float time { get { return gameTime; } }
        public static float deltaTime { get { return frameDelta; } }
        /// <summary>
        /// Unsmoothed: the same value as deltaTime, where Unity smooths it over recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return frameDelta; } }
        public static float unscaledTime { get { return unscaledGameTime; } }
        public static float unscaledDeltaTime { get { return unscaledFrameDelta; } }
        public static int frameCount { get { return frames; } }
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
        public static float fixedDeltaTime { get; set; }

        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0f ? 0f : value; }
        }

        static Time() { fixedDeltaTime = 0.02f; }

        internal static void Advance(float step)
        {
            frames++;
            unscaledFrameDelta = step;
            unscaledGameTime += step;
            // No cap on the step, unlike Unity, which limits deltaTime to maximumDeltaTime.
            frameDelta = step * scale;
            gameTime += frameDelta;
        }

        internal static void Reset()
        {
            gameTime = frameDelta = unscaledGameTime = unscaledFrameDelta = 0f;
            frames = 0;
            scale = 1f;
            fixedDeltaTime = 0.02f;
            clock = Stopwatch.StartNew();
        }
    }
}
