// Stand-in for the Unity engine's ParticleSystem: play state and module settings, no particles.
using System;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public enum ParticleSystemShapeType
    {
        Sphere = 0,
        Hemisphere = 2,
        Cone = 4,
        Box = 5,
        Mesh = 6,
        Circle = 10,
        Edge = 12
    }

    public sealed class ParticleSystem : Component
    {
        bool m_Playing;
        bool m_Paused;
        float m_StartedAt;
        float m_PausedTime;
        Settings m_Settings = new Settings();

        [Serializable]
        internal sealed class Settings
        {
            public bool emissionEnabled = true;
            public float rateOverTime = 10f;
            public bool shapeEnabled = true;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float radius = 1f;
            public float duration = 5f;
            public bool loop = true;
            public float startLifetime = 5f;
            public float startSpeed = 5f;
            public float startSize = 1f;
            public Color startColor = Color.white;
            public float startDelay;
            public bool playOnAwake = true;
            public float simulationSpeed = 1f;
            public int maxParticles = 1000;
        }

        public struct EmissionModule
        {
            internal Settings s;
            public bool enabled { get { return s.emissionEnabled; } set { s.emissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return s.rateOverTime; } set { s.rateOverTime = value.constant; } }
            public float rateOverTimeMultiplier { get { return s.rateOverTime; } set { s.rateOverTime = value; } }
        }

        public struct ShapeModule
        {
            internal Settings s;
            public bool enabled { get { return s.shapeEnabled; } set { s.shapeEnabled = value; } }
            public ParticleSystemShapeType shapeType { get { return s.shapeType; } set { s.shapeType = value; } }
            public float radius { get { return s.radius; } set { s.radius = value; } }
        }

        public struct MainModule
        {
            internal Settings s;
            public float duration { get { return s.duration; } set { s.duration = value; } }
            public bool loop { get { return s.loop; } set { s.loop = value; } }
            public MinMaxCurve startLifetime { get { return s.startLifetime; } set { s.startLifetime = value.constant; } }
            public MinMaxCurve startSpeed { get { return s.startSpeed; } set { s.startSpeed = value.constant; } }
            public MinMaxCurve startSize { get { return s.startSize; } set { s.startSize = value.constant; } }
            public MinMaxCurve startDelay { get { return s.startDelay; } set { s.startDelay = value.constant; } }
            public Color startColor { get { return s.startColor; } set { s.startColor = value; } }
            public bool playOnAwake { get { return s.playOnAwake; } set { s.playOnAwake = value; } }
            public float simulationSpeed { get { return s.simulationSpeed; } set { s.simulationSpeed = value; } }
            public int maxParticles { get { return s.maxParticles; } set { s.maxParticles = value; } }
        }

        /// <summary>
        /// Holds only a constant; Unity's curve modes, curves and random ranges are absent, so
        /// every setter keeps value.constant alone.
        /// </summary>
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { this.constant = constant; }
            public float constant { get; set; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public EmissionModule emission { get { return new EmissionModule { s = m_Settings }; } }
        public ShapeModule shape { get { return new ShapeModule { s = m_Settings }; } }
        public MainModule main { get { return new MainModule { s = m_Settings }; } }

        public float duration { get { return m_Settings.duration; } }
        public bool loop { get { return m_Settings.loop; } set { m_Settings.loop = value; } }
        /// <summary>Seconds of game time since Play (held while paused).</summary>
        public float time
        {
            get { return !m_Playing ? 0f : (m_Paused ? m_PausedTime : (Time.time - m_StartedAt) * m_Settings.simulationSpeed); }
            set
            {
                if (m_Paused) m_PausedTime = value;
                else m_StartedAt = Time.time - value / Math.Max(0.0001f, m_Settings.simulationSpeed);
            }
        }
        /// <summary>
        /// Always 0, because no particles are ever created; Clear and Emit below are empty for the
        /// same reason.
        /// </summary>
        public int particleCount { get { return 0; } }
        public bool isPlaying { get { return m_Playing && !m_Paused; } }
        public bool isPaused { get { return m_Paused; } }
        public bool isStopped { get { return !m_Playing; } }
        public bool isEmitting { get { return isPlaying; } }

        ParticleSystem[] Targets(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            foreach (var p in Targets(withChildren))
            {
                if (p.m_Playing && p.m_Paused) { p.m_Paused = false; p.time = p.m_PausedTime; }
                else if (!p.m_Playing) { p.m_Playing = true; p.m_Paused = false; p.m_StartedAt = Time.time; }
            }
        }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { foreach (var p in Targets(withChildren)) { p.m_Playing = false; p.m_Paused = false; } }
        /// <summary>
        /// The stop behaviour is ignored: the system is stopped at once, whereas with StopEmitting
        /// Unity keeps isStopped false until the remaining particles die.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { Stop(withChildren); }
        public void Pause() { Pause(true); }
        public void Pause(bool withChildren)
        {
            foreach (var p in Targets(withChildren))
            {
                if (!p.m_Playing || p.m_Paused) continue;
                p.m_PausedTime = p.time;
                p.m_Paused = true;
            }
        }
        public void Clear() { }
        public void Clear(bool withChildren) { }
        public bool IsAlive() { return IsAlive(true); }

        /// <summary>
        /// Guessed from settings, not particles: a playing system counts as alive while looping or
        /// until duration plus startLifetime has passed (5 + 5 = 10 seconds by default), while
        /// Unity checks for live particles.
        /// </summary>
        public bool IsAlive(bool withChildren)
        {
            foreach (var p in Targets(withChildren))
                if (p.m_Playing && (p.m_Settings.loop || p.time < p.m_Settings.duration + p.m_Settings.startLifetime)) return true;
            return false;
        }

        public void Simulate(float t) { Simulate(t, true, true); }
        public void Simulate(float t, bool withChildren) { Simulate(t, withChildren, true); }

        public void Simulate(float t, bool withChildren, bool restart)
        {
            foreach (var p in Targets(withChildren))
            {
                float at = restart || !p.m_Playing ? t : p.time + t;
                p.m_Playing = true;
                p.m_Paused = true;
                p.m_PausedTime = at;
            }
        }

        public void Emit(int count) { }
    }
}
