/*
 * Part of the stand-in for the Unity engine: ParticleSystem with the modules the game sets, and its
 * ParticleSystemRenderer. A system counts its particles: emission over time while playing, Emit,
 * each particle's lifetime, maxParticles and the stop behaviours. Particles have no positions and
 * nothing is drawn. The modules are structs that write through to their system, as in Unity.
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

        /// <summary>A single colour where Unity takes a gradient or a range.</summary>
        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) { this.color = color; }
            public Color color;
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public float duration { get { return system.duration; } set { system.duration = value; } }
            public bool loop { get { return system.loop; } set { system.loop = value; } }
            public bool playOnAwake { get { return system.playOnAwake; } set { system.playOnAwake = value; } }
            public ParticleSystemCullingMode cullingMode { get { return system.cullingMode; } set { system.cullingMode = value; } }
            public int maxParticles { get { return system.maxParticles; } set { system.maxParticles = Math.Max(0, value); } }
            public MinMaxCurve startLifetime { get { return system.startLifetime; } set { system.startLifetime = value; } }
            public MinMaxCurve startSpeed { get { return system.startSpeed; } set { system.startSpeed = value; } }
            public MinMaxCurve startSize { get { return system.startSize; } set { system.startSize = value; } }
            public MinMaxGradient startColor { get { return system.startColor; } set { system.startColor = value; } }
            public MinMaxCurve gravityModifier { get { return system.gravityModifier; } set { system.gravityModifier = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return system.simulationSpace; } set { system.simulationSpace = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public bool enabled { get { return system.emissionEnabled; } set { system.emissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return system.rateOverTime; } set { system.rateOverTime = value; } }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem system;
            internal ShapeModule(ParticleSystem system) { this.system = system; }
            public ParticleSystemShapeType shapeType { get { return system.shapeType; } set { system.shapeType = value; } }
            public Vector3 scale { get { return system.shapeScale; } set { system.shapeScale = value; } }
            public float radius { get { return system.shapeRadius; } set { system.shapeRadius = value; } }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem system;
            internal VelocityOverLifetimeModule(ParticleSystem system) { this.system = system; }
            public bool enabled { get { return system.velocityEnabled; } set { system.velocityEnabled = value; } }
            public ParticleSystemSimulationSpace space { get { return system.velocitySpace; } set { system.velocitySpace = value; } }
            public MinMaxCurve x { get { return system.velocityX; } set { system.velocityX = value; } }
            public MinMaxCurve y { get { return system.velocityY; } set { system.velocityY = value; } }
            public MinMaxCurve z { get { return system.velocityZ; } set { system.velocityZ = value; } }
        }

        static readonly List<ParticleSystem> systems = new List<ParticleSystem>();
        static ParticleSystem() { Engine.Cleared += systems.Clear; }

        // Module values, with Unity's defaults for a new system.
        float duration = 5f;
        bool loop = true, playOnAwake = true;
        ParticleSystemCullingMode cullingMode = ParticleSystemCullingMode.Automatic;
        int maxParticles = 1000;
        MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, gravityModifier = 0f;
        MinMaxGradient startColor = Color.white;
        ParticleSystemSimulationSpace simulationSpace = ParticleSystemSimulationSpace.Local;
        bool emissionEnabled = true;
        MinMaxCurve rateOverTime = 10f;
        ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
        Vector3 shapeScale = Vector3.one;
        float shapeRadius = 1f;
        bool velocityEnabled;
        ParticleSystemSimulationSpace velocitySpace = ParticleSystemSimulationSpace.Local;
        MinMaxCurve velocityX, velocityY, velocityZ;

        // Playback: the system's own clock (scaled time while its object is active), the time each
        // live particle dies on that clock, and the fraction of a particle the emission owes.
        List<float> deaths = new List<float>();
        float clock, playTime, owed;
        bool playing, emitting, wasActive, cloned;

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(this); } }

        public bool isPlaying { get { return playing; } }
        public int particleCount { get { return deaths.Count; } }

        public void Play(bool withChildren = true)
        {
            foreach (var system in Family(withChildren))
            {
                if (system.playing) continue;
                system.playing = system.emitting = true;
                system.playTime = system.owed = 0f;
            }
        }

        /// <summary>StopEmitting lets the live particles finish their lives; StopEmittingAndClear removes them.</summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var system in Family(withChildren))
            {
                system.playing = system.emitting = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) system.deaths.Clear();
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (var system in Family(withChildren)) system.deaths.Clear();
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
            playing = emitting = false;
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
            // A system that ran its whole duration once stops by itself after its last particle.
            if (playing && !emitting && deaths.Count == 0) playing = false;
            if (!emitting) return;
            var span = deltaTime;
            if (!loop && playTime + span >= duration)
            {
                span = Mathf.Max(0f, duration - playTime);
                emitting = false;
            }
            playTime += span;
            if (emissionEnabled)
            {
                owed += Mathf.Max(0f, rateOverTime.constant) * span;
                var count = (int)owed;
                owed -= count;
                Emit(count);
            }
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; } = ParticleSystemRenderMode.Billboard;
        public float lengthScale { get; set; } = 2f;
        public float velocityScale { get; set; }
    }
}
