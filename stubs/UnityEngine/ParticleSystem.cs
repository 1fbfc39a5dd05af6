// Stand-in for UnityEngine.ParticleSystem (Unity engine): its settings and play state as plain values; no
// particles are emitted.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public sealed partial class ParticleSystem : Component
    {
        float durationValue = 5f;
        int maxParticlesValue = 1000;
        MinMaxCurve startLifetimeValue = 5f;
        bool playing;
        bool loopValue = true;

        public partial struct MinMaxCurve
        {
            public float constant { get; set; }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve { constant = constant }; }
        }

        public partial struct Particle
        {
            public Vector3 position { get; set; }
        }

        /// <summary>A view on the system's main settings; setting a value sets it on the system.</summary>
        public partial struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) { this.system = system; }

            public float duration { get { return system.durationValue; } set { system.durationValue = value; } }
            public int maxParticles { get { return system.maxParticlesValue; } set { system.maxParticlesValue = value; } }
            public MinMaxCurve startLifetime { get { return system.startLifetimeValue; } set { system.startLifetimeValue = value; } }
            public bool loop { get { return system.loopValue; } set { system.loopValue = value; } }
        }

        public MainModule main { get { return new MainModule(this); } }
        public float duration { get { return durationValue; } }
        public bool isPlaying { get { return playing; } }

        public void Play() { playing = true; }
        public void Stop() { playing = false; }
        public void Stop(bool withChildren) { playing = false; }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { playing = false; }

        /// <summary>
        /// GetParticles always returns 0 and leaves the array as it is, and SetParticles ignores
        /// its arguments, while Unity copies the live particles out and back in.
        /// </summary>
        public int GetParticles(Particle[] particles) { return 0; }
        public void SetParticles(Particle[] particles, int size) { }
    }
}
