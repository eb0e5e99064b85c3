// Stand-in for the Unity engine: ParticleSystem. Nothing is simulated or drawn; a system is alive from Play
// until Stop or, when not looping, until its duration has passed (scaled time).
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private bool _loop = true;
        private float _duration = 5f;
        private MinMaxGradient _startColor = Color.white;
        private bool _playing;
        private float _startTime;

        /// <summary>The main module: a view of this system's settings.</summary>
        public MainModule main => new MainModule(this);

        /// <summary>Plays this system and the systems under it.</summary>
        public void Play()
        {
            foreach (ParticleSystem system in SelfAndChildren()) system.PlaySelf();
        }

        /// <summary>Stops this system and the systems under it; their particles go at once.</summary>
        public void Stop()
        {
            Stop(true);
        }

        /// <summary>Stops this system, and with withChildren the systems under it; their particles go at once.</summary>
        public void Stop(bool withChildren)
        {
            if (!withChildren)
            {
                _playing = false;
                return;
            }
            foreach (ParticleSystem system in SelfAndChildren()) system._playing = false;
        }

        /// <summary>True while this system or one under it is playing and, if it does not loop, within its duration.</summary>
        public bool IsAlive()
        {
            foreach (ParticleSystem system in SelfAndChildren())
            {
                if (system.IsAliveSelf()) return true;
            }
            return false;
        }

        /// <summary>Starts this system alone, from its beginning.</summary>
        internal void PlaySelf()
        {
            _playing = true;
            _startTime = Time.time;
        }

        private bool IsAliveSelf() => _playing && (_loop || Time.time - _startTime < _duration);

        private IEnumerable<ParticleSystem> SelfAndChildren()
        {
            yield return this;
            foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>(true))
            {
                if (system != this) yield return system;
            }
        }

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system) => _system = system;

            public bool loop
            {
                get => _system._loop;
                set => _system._loop = value;
            }

            /// <summary>Colour of particles emitted from now on.</summary>
            public MinMaxGradient startColor
            {
                get => _system._startColor;
                set => _system._startColor = value;
            }

            /// <summary>Length of one cycle in seconds (Unity's default is 5).</summary>
            public float duration
            {
                get => _system._duration;
                set => _system._duration = value;
            }
        }

        /// <summary>A colour setting; only the constant-colour form is used here.</summary>
        public struct MinMaxGradient
        {
            public Color color { get; set; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient { color = color };
        }
    }
}

namespace UnityEngine.ParticleSystemJobs
{
    /// <summary>Placeholder: the game imports this namespace and uses nothing from it.</summary>
    public static class ParticleSystemJobsNamespacePlaceholder
    {
    }
}
