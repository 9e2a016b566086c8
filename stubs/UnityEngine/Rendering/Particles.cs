// Stand-in for Unity's ParticleSystem and its modules (UnityEngine): play state and stored settings; no particles
// are simulated, so trigger queries find none.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public enum ParticleSystemTriggerEventType
    {
        Inside = 0,
        Outside = 1,
        Enter = 2,
        Exit = 3
    }

    public class ParticleSystem : Component
    {
        [SerializeField] private bool _playOnAwake = true;
        [SerializeField] private float _startSpeed = 5f;
        [SerializeField] private Color _startColor = Color.white;
        [SerializeField] private bool _emissionEnabled = true;
        private bool _isPlaying;
        private bool _started;

        /// <summary>Plays on first query when playOnAwake is set, as a scene's systems would have been playing.</summary>
        public bool isPlaying
        {
            get
            {
                if (!_started)
                {
                    _started = true;
                    _isPlaying = _playOnAwake;
                }
                return _isPlaying && gameObject.activeInHierarchy;
            }
        }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        public void Play(bool withChildren = true)
        {
            _started = true;
            _isPlaying = true;
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            _started = true;
            _isPlaying = false;
        }

        public void Clear(bool withChildren = true) { }
        /// <summary>
        /// Emit does nothing in this stub, unlike Unity, which spawns the given number of particles
        /// at once.
        /// </summary>
        public void Emit(int count) { }
        public void Emit(EmitParams emitParams, int count) { }

        public int GetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> particles)
        {
            particles.Clear();
            return 0;
        }

        public void SetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> particles) { }

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system) => _system = system;

            /// <summary>
            /// Setting startSpeed keeps only the constant, so a random-between-two-constants or
            /// curve value becomes one number; Unity keeps the whole MinMaxCurve.
            /// </summary>
            public MinMaxCurve startSpeed { get => _system._startSpeed; set => _system._startSpeed = value.constant; }
            /// <summary>
            /// Setting startColor keeps only the max colour of the gradient, whereas Unity keeps
            /// the gradient or both colours.
            /// </summary>
            public MinMaxGradient startColor { get => _system._startColor; set => _system._startColor = value.color; }
            public bool playOnAwake { get => _system._playOnAwake; set => _system._playOnAwake = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem _system;

            internal EmissionModule(ParticleSystem system) => _system = system;

            public bool enabled { get => _system._emissionEnabled; set => _system._emissionEnabled = value; }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) => this.constant = constant;

            public float constant { get; set; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) : this(color, color) { }

            /// <summary>A random colour between two colours (color is colorMax).</summary>
            public MinMaxGradient(Color min, Color max)
            {
                colorMin = min;
                colorMax = max;
            }

            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Color color { get => colorMax; set => colorMin = colorMax = value; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float remainingLifetime { get; set; }
        }
    }

    public class ParticleSystemForceField : Behaviour
    {
    }
}
