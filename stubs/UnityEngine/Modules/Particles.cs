// Stand-in for the engine's particle systems: settings and play state are kept, no particle is simulated.
using System;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace
    {
        Local,
        World,
        Custom
    }

    public class ParticleSystem : Component
    {
        private float _startLifetime = 5f;
        private float _rateOverTime = 10f;
        private bool _playing;
        private ParticleSystemSimulationSpace _simulationSpace;
        private Transform _customSimulationSpace;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        /// <summary>
        /// Play and Stop only set a flag that nothing here reads, so no particles are emitted or
        /// simulated, unlike Unity, which starts and halts the simulation.
        /// </summary>
        public void Play() => _playing = true;
        public void Stop() => _playing = false;

        /// <summary>A value that may vary over a particle's life; only a constant is kept here.</summary>
        public struct MinMaxCurve
        {
            public float constant;

            public MinMaxCurve(float constant)
            {
                this.constant = constant;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public MinMaxCurve startLifetime
            {
                get => _system._startLifetime;
                set => _system._startLifetime = value.constant;
            }

            public ParticleSystemSimulationSpace simulationSpace
            {
                get => _system._simulationSpace;
                set => _system._simulationSpace = value;
            }

            public Transform customSimulationSpace
            {
                get => _system._customSimulationSpace;
                set => _system._customSimulationSpace = value;
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem _system;

            internal EmissionModule(ParticleSystem system)
            {
                _system = system;
            }

            public MinMaxCurve rateOverTime
            {
                get => _system._rateOverTime;
                set => _system._rateOverTime = value.constant;
            }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }
}
