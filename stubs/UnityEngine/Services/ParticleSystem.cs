// Stands in for UnityEngine.ParticleSystem: no particles are drawn; the system keeps its settings and its play
// state in simulated time (Time.time). It plays for main.duration (for ever when main.loop), and stays alive
// until the last particles emitted have lived main.startLifetime. The modules are views that write through.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private float _duration = 5f;
        private bool _loop = true;
        private MinMaxCurve _startLifetime = 5f;
        private MinMaxCurve _startRotation = 0f;
        private MinMaxGradient _startColor = Color.white;
        private int _maxParticles = 1000;
        private float _rateOverTimeMultiplier = 10f;
        private float _rateOverDistanceMultiplier;
        private int _burstCount;
        private bool _playing;
        private float _playStartTime;
        private float _emissionEndTime = float.NegativeInfinity;

        public MainModule main => new MainModule(this);

        public EmissionModule emission => new EmissionModule(this);

        public bool isPlaying => _playing && (_loop || Time.time - _playStartTime < _duration);

        public void Play()
        {
            if (!isPlaying)
            {
                _playing = true;
                _playStartTime = Time.time;
            }
        }

        public void Stop()
        {
            if (isPlaying)
            {
                _emissionEndTime = Time.time;
            }
            _playing = false;
        }

        /// <summary>
        /// While the system is playing this does nothing, where Unity removes the existing
        /// particles either way.
        /// </summary>
        public void Clear()
        {
            if (!isPlaying)
            {
                _playing = false;
                _emissionEndTime = float.NegativeInfinity;
            }
        }

        /// <summary>
        /// withChildren is ignored, where Unity also checks child systems when it is true. Life is
        /// judged from times only, with no regard to rateOverTime, bursts or maxParticles, so a
        /// system that emits nothing still counts alive for startLifetime after emission ends,
        /// where Unity counts its actual particles.
        /// </summary>
        public bool IsAlive(bool withChildren)
        {
            var emissionEnd = isPlaying ? Time.time : _playing ? _playStartTime + _duration : _emissionEndTime;
            return isPlaying || Time.time < emissionEnd + _startLifetime.constantMax;
        }

        public struct MinMaxCurve
        {
            public float constantMin;
            public float constantMax;

            public MinMaxCurve(float constant)
            {
                constantMin = constant;
                constantMax = constant;
            }

            public float constant
            {
                get => constantMax;
                set
                {
                    constantMin = value;
                    constantMax = value;
                }
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        public struct MinMaxGradient
        {
            public Color color;

            public MinMaxGradient(Color color)
            {
                this.color = color;
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            public MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public float duration
            {
                get => _system._duration;
                set => _system._duration = value;
            }

            public bool loop
            {
                get => _system._loop;
                set => _system._loop = value;
            }

            public MinMaxCurve startLifetime
            {
                get => _system._startLifetime;
                set => _system._startLifetime = value;
            }

            public float startLifetimeMultiplier
            {
                get => _system._startLifetime.constant;
                set => _system._startLifetime.constant = value;
            }

            public MinMaxCurve startRotation
            {
                get => _system._startRotation;
                set => _system._startRotation = value;
            }

            public MinMaxGradient startColor
            {
                get => _system._startColor;
                set => _system._startColor = value;
            }

            public int maxParticles
            {
                get => _system._maxParticles;
                set => _system._maxParticles = value;
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem _system;

            public EmissionModule(ParticleSystem system)
            {
                _system = system;
            }

            public float rateOverTimeMultiplier
            {
                get => _system._rateOverTimeMultiplier;
                set => _system._rateOverTimeMultiplier = value;
            }

            public float rateOverDistanceMultiplier
            {
                get => _system._rateOverDistanceMultiplier;
                set => _system._rateOverDistanceMultiplier = value;
            }

            public int burstCount
            {
                get => _system._burstCount;
                set => _system._burstCount = value;
            }
        }
    }
}
