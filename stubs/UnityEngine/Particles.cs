/*
 * Part of the stand-in for the Unity engine: ParticleSystem with the modules the game sets, and its
 * ParticleSystemRenderer. A system counts its particles: emission over time while playing, Emit,
 * each particle's lifetime, maxParticles and the stop behaviours. Particles have no positions and
 * nothing is drawn; every system loops.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemShapeType { Sphere = 0, Cone = 4, Box = 5 }
    public enum ParticleSystemCullingMode { Automatic = 0, PauseAndCatchup = 1, Pause = 2, AlwaysSimulate = 3 }
    public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1 }

    public sealed class ParticleSystem : Component
    {
        /// <summary>A constant value where Unity takes a curve or a range; only constants are used.</summary>
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { this.constant = constant; }
            public float constant;
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        /// <summary>Where Unity takes a gradient or a range; particles have no colour here.</summary>
        public struct MinMaxGradient
        {
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(); }
        }

        // The modules write through to their system what the count uses; particles have no
        // positions, looks or end of play here, so the other settings are not kept.
        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public bool playOnAwake { set { system.playOnAwake = value; } }
            public int maxParticles { set { system.maxParticles = Math.Max(0, value); } }
            public MinMaxCurve startLifetime { set { system.startLifetime = value; } }
            public bool loop { set { } }
            public ParticleSystemCullingMode cullingMode { set { } }
            public MinMaxCurve startSpeed { set { } }
            public MinMaxCurve startSize { set { } }
            public MinMaxGradient startColor { set { } }
            public MinMaxCurve gravityModifier { set { } }
            public ParticleSystemSimulationSpace simulationSpace { set { } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public bool enabled { set { system.emissionEnabled = value; } }
            public MinMaxCurve rateOverTime { set { system.rateOverTime = value; } }
        }

        public struct ShapeModule
        {
            public ParticleSystemShapeType shapeType { set { } }
            public Vector3 scale { set { } }
            public float radius { set { } }
        }

        public struct VelocityOverLifetimeModule
        {
            public bool enabled { set { } }
            public ParticleSystemSimulationSpace space { set { } }
            public MinMaxCurve x { set { } }
            public MinMaxCurve y { set { } }
            public MinMaxCurve z { set { } }
        }

        static readonly List<ParticleSystem> systems = new List<ParticleSystem>();
        static ParticleSystem() { Engine.Cleared += systems.Clear; }

        // Module values, with Unity's defaults for a new system.
        bool playOnAwake = true;
        int maxParticles = 1000;
        MinMaxCurve startLifetime = 5f;
        bool emissionEnabled = true;
        MinMaxCurve rateOverTime = 10f;

        // Playback: the system's own clock (scaled time while its object is active), the time each
        // live particle dies on that clock, and the fraction of a particle the emission owes.
        List<float> deaths = new List<float>();
        float clock, owed;
        bool playing, wasActive, cloned;

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(); } }
        public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(); } }

        public bool isPlaying { get { return playing; } }
        public int particleCount { get { return deaths.Count; } }

        public void Play(bool withChildren = true)
        {
            foreach (var system in Family(withChildren))
            {
                if (system.playing) continue;
                system.playing = true;
                system.owed = 0f;
            }
        }

        /// <summary>StopEmitting lets the live particles finish their lives; StopEmittingAndClear removes them.</summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var system in Family(withChildren))
            {
                system.playing = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) system.deaths.Clear();
            }
        }

        public void Emit(int count)
        {
            var lifetime = startLifetime.constant;
            if (lifetime <= 0f) return;
            for (var i = 0; i < count && deaths.Count < maxParticles; i++) deaths.Add(clock + lifetime);
        }

        IEnumerable<ParticleSystem> Family(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        internal override void OnAttached()
        {
            systems.Add(this);
            if (!cloned && GetComponent<ParticleSystemRenderer>() == null) gameObject.AddComponent<ParticleSystemRenderer>();
            cloned = false;
            wasActive = gameObject.activeInHierarchy;
            if (wasActive && playOnAwake) Play(false);
        }

        /// <summary>A copy starts without particles, stopped; its renderer is copied along with it.</summary>
        internal override void CopyState()
        {
            deaths = new List<float>();
            playing = false;
            cloned = true;
        }

        internal override void OnDestroyed() { systems.Remove(this); }

        /// <summary>
        /// One frame of every system, called by the frame loop after Update: particles age and die,
        /// playing systems emit at their rate. A system whose object is deactivated stops and loses
        /// its particles; on activation it plays again when playOnAwake is set.
        /// </summary>
        internal static void Simulate(float deltaTime)
        {
            foreach (var system in systems.ToArray()) system.Step(deltaTime);
        }

        void Step(float deltaTime)
        {
            var active = gameObject.activeInHierarchy;
            if (active != wasActive)
            {
                wasActive = active;
                if (!active) Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
                else if (playOnAwake) Play(false);
            }
            if (!active) return;
            clock += deltaTime;
            var kept = 0;
            for (var i = 0; i < deaths.Count; i++) if (deaths[i] > clock) deaths[kept++] = deaths[i];
            deaths.RemoveRange(kept, deaths.Count - kept);
            if (!playing || !emissionEnabled) return;
            owed += Mathf.Max(0f, rateOverTime.constant) * deltaTime;
            var count = (int)owed;
            owed -= count;
            Emit(count);
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; } = ParticleSystemRenderMode.Billboard;
        public float lengthScale { get; set; } = 2f;
        public float velocityScale { get; set; }
    }
}
