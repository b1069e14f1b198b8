// Stand-in for UnityEngine.ParticleSystem (the Unity engine's particle effect component): nothing is simulated or
// drawn here. It keeps its settings, its playing/paused state and the particles set on it; its modules are views
// that read and write the system's settings, as in the engine.
using System;

namespace UnityEngine
{
    /// <summary>
    /// None of the shown numbered lines needs a comment here.
    /// </summary>
    public class ParticleSystem : Component
    {
        private bool m_Playing;
        private Particle[] m_Particles = new Particle[0];
        internal bool m_EmissionEnabled = true;
        internal MinMaxCurve m_EmissionRate = new MinMaxCurve(10f);
        internal Vector3 m_ShapeBox = Vector3.one;

        public ParticleSystem()
        {
            startLifetime = 5f;
            startSize = 1f;
            startColor = Color.white;
            maxParticles = 1000;
        }

        public float startLifetime { get; set; }
        public float startSize { get; set; }
        public Color startColor { get; set; }
        public int maxParticles { get; set; }

        public bool isPlaying { get { return m_Playing; } }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }

        public void Play() { m_Playing = true; }
        /// <summary>
        /// Pause and Stop both only clear the playing flag here. Unity keeps a separate paused
        /// state (isPaused), so Play after Pause resumes from the paused time there. Stop there by
        /// default lets live particles die out.
        /// </summary>
        public void Pause() { m_Playing = false; }
        public void Stop() { m_Playing = false; }
        public void Clear() { m_Particles = new Particle[0]; }

        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, m_Particles.Length);
            Array.Copy(m_Particles, particles, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            size = Math.Max(0, Math.Min(size, Math.Min(particles.Length, maxParticles)));
            m_Particles = new Particle[size];
            Array.Copy(particles, m_Particles, size);
        }

        // One particle's values.
        public struct Particle
        {
            /// <summary>
            /// Only position and start color are kept here; Unity's particle also carries velocity,
            /// lifetime, size, rotation and more.
            /// </summary>
            public Vector3 position { get; set; }
            public Color32 startColor { get; set; }
        }

        // A value that the engine may draw from a curve; here a constant.
        public struct MinMaxCurve
        {
            public float constant;

            public MinMaxCurve(float constant) { this.constant = constant; }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MainModule
        {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system) { m_System = system; }

            public float startSize { get { return m_System.startSize; } set { m_System.startSize = value; } }
            public float startLifetime { get { return m_System.startLifetime; } set { m_System.startLifetime = value; } }
            public Color startColor { get { return m_System.startColor; } set { m_System.startColor = value; } }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_System;

            internal EmissionModule(ParticleSystem system) { m_System = system; }

            public bool enabled { get { return m_System.m_EmissionEnabled; } set { m_System.m_EmissionEnabled = value; } }
            public MinMaxCurve rate { get { return m_System.m_EmissionRate; } set { m_System.m_EmissionRate = value; } }
            public MinMaxCurve rateOverTime { get { return m_System.m_EmissionRate; } set { m_System.m_EmissionRate = value; } }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem m_System;

            internal ShapeModule(ParticleSystem system) { m_System = system; }

            public Vector3 box { get { return m_System.m_ShapeBox; } set { m_System.m_ShapeBox = value; } }
        }
    }
}
