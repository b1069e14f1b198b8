using UnityEngine;
using Zenject;

namespace LanleTor
{
    /// <summary>
    /// The DSP side of the app as one object: Initialize hands it the scene's container once the
    /// DSP has started; the songs it makes come from that container (so they are injected) and are
    /// kept until Shutdown destroys them.
    /// </summary>
    public static partial class Instance
    {
        private static DiContainer container;
        private static ExerciseSong testSong;

        public static bool Initialized
        {
            get { return container != null; }
        }

        public static void Initialize(DiContainer diContainer)
        {
            container = diContainer;
        }

        /// <summary>
        /// The song the start plays first as a test of the DSP side: made once, then the same one.
        /// </summary>
        public static ExerciseSong CreateTestSong()
        {
            if (testSong == null)
            {
                testSong = container.InstantiateComponentOnNewGameObject<ExerciseSong>("TestSong");
            }
            return testSong;
        }

        /// <summary>The song the DSP side plays and evaluates: there is one, made on first use; none before Initialize or after Shutdown.</summary>
        public static ExerciseSong GetExerciseSong()
        {
            return Initialized ? CreateTestSong() : null;
        }

        /// <summary>The microphone feeder the scene's container binds; null before Initialize.</summary>
        public static Drasaren.Microphone.MicSignalFeeder GetFeeder()
        {
            return container == null ? null : container.TryResolve<Drasaren.Microphone.MicSignalFeeder>();
        }

        public static void Shutdown()
        {
            if (testSong != null)
            {
                Object.Destroy(testSong.gameObject);
                testSong = null;
            }
            container = null;
        }
    }
}
