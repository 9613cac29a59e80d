// Stand-in for Unity's particle system: keeps module settings (modules are structs that write through to
// their system) and the particles emitted, and simulates them plainly each Update: emission over time and
// distance, shapes, ageing, gravity and velocity. ParticleSystemRenderer keeps its render mode.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemScalingMode { Hierarchy, Local }
    public enum ParticleSystemShapeType { Sphere = 0, Cone = 4, Circle = 10 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    /// <summary>
    /// Billboard is the only mode in this stub; Unity's ParticleSystemRenderMode has other modes as
    /// well.
    /// </summary>
    public enum ParticleSystemRenderMode { Billboard }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        /// <summary>A constant, a random value between two constants, or a curve times a multiplier.</summary>
        public struct MinMaxCurve
        {
            private float min, max, multiplier;
            private AnimationCurve curve;

            public MinMaxCurve(float constant) : this(constant, constant) { }

            public MinMaxCurve(float min, float max)
            {
                this.min = min;
                this.max = max;
                multiplier = 0f;
                curve = null;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve)
            {
                min = max = 0f;
                this.multiplier = multiplier;
                this.curve = curve;
            }

            /// <summary>time is the normalized time; lerpFactor picks between the min and the max.</summary>
            internal float Evaluate(float time, float lerpFactor) =>
                curve != null ? curve.Evaluate(time) * multiplier : Mathf.Lerp(min, max, lerpFactor);

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        /// <summary>A colour, a random colour between two, or a gradient over the normalized time.</summary>
        public struct MinMaxGradient
        {
            private Color min, max;
            private Gradient gradient;

            public MinMaxGradient(Color color) : this(color, color) { }

            public MinMaxGradient(Color min, Color max)
            {
                this.min = min;
                this.max = max;
                gradient = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                min = max = Color.white;
                this.gradient = gradient;
            }

            public Color color => max;
            public Color colorMin => min;

            internal Color Evaluate(float time, float lerpFactor) =>
                gradient != null ? gradient.Evaluate(time) : Color.Lerp(min, max, lerpFactor);

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        /// <summary>Per-particle overrides for Emit; unset values come from the system's modules.</summary>
        public struct EmitParams
        {
            internal bool hasPosition, hasVelocity, hasLifetime, hasSize, hasRotation, hasColor;
            private Vector3 positionValue, velocityValue;
            private float lifetimeValue, sizeValue, rotationValue;
            private Color colorValue;

            public Vector3 position { get => positionValue; set { positionValue = value; hasPosition = true; } }
            public Vector3 velocity { get => velocityValue; set { velocityValue = value; hasVelocity = true; } }
            public float startLifetime { get => lifetimeValue; set { lifetimeValue = value; hasLifetime = true; } }
            public float startSize { get => sizeValue; set { sizeValue = value; hasSize = true; } }
            /// <summary>Degrees.</summary>
            public float rotation { get => rotationValue; set { rotationValue = value; hasRotation = true; } }
            public Color startColor { get => colorValue; set { colorValue = value; hasColor = true; } }
            public bool applyShapeToPosition { get; set; }
        }

        public struct MainModule
        {
            private readonly Settings s;
            internal MainModule(Settings s) { this.s = s; }

            public bool loop { get => s.loop; set => s.loop = value; }
            public bool playOnAwake { get => s.playOnAwake; set => s.playOnAwake = value; }
            public float duration { get => s.duration; set => s.duration = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => s.simulationSpace; set => s.simulationSpace = value; }
            public ParticleSystemScalingMode scalingMode { get => s.scalingMode; set => s.scalingMode = value; }
            public MinMaxCurve startLifetime { get => s.startLifetime; set => s.startLifetime = value; }
            public MinMaxCurve startSpeed { get => s.startSpeed; set => s.startSpeed = value; }
            public MinMaxCurve startSize { get => s.startSize; set => s.startSize = value; }
            public MinMaxCurve startRotation { get => s.startRotation; set => s.startRotation = value; }
            public MinMaxGradient startColor { get => s.startColor; set => s.startColor = value; }
            public MinMaxCurve gravityModifier { get => s.gravityModifier; set => s.gravityModifier = value; }
            public int maxParticles { get => s.maxParticles; set => s.maxParticles = value; }
        }

        public struct EmissionModule
        {
            private readonly Settings s;
            internal EmissionModule(Settings s) { this.s = s; }

            public bool enabled { get => s.emissionEnabled; set => s.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => s.rateOverTime; set => s.rateOverTime = value; }
            public MinMaxCurve rateOverDistance { get => s.rateOverDistance; set => s.rateOverDistance = value; }
        }

        public struct ShapeModule
        {
            private readonly Settings s;
            internal ShapeModule(Settings s) { this.s = s; }

            public bool enabled { get => s.shapeEnabled; set => s.shapeEnabled = value; }
            public ParticleSystemShapeType shapeType { get => s.shapeType; set => s.shapeType = value; }
            public float angle { get => s.angle; set => s.angle = value; }
            public float radius { get => s.radius; set => s.radius = value; }
            public float radiusThickness { get => s.radiusThickness; set => s.radiusThickness = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly Settings s;
            internal ColorOverLifetimeModule(Settings s) { this.s = s; }

            public bool enabled { get => s.colorOverLifetimeEnabled; set => s.colorOverLifetimeEnabled = value; }
            public MinMaxGradient color { get => s.colorOverLifetime; set => s.colorOverLifetime = value; }
        }

        public struct SizeOverLifetimeModule
        {
            private readonly Settings s;
            internal SizeOverLifetimeModule(Settings s) { this.s = s; }

            public bool enabled { get => s.sizeOverLifetimeEnabled; set => s.sizeOverLifetimeEnabled = value; }
            public MinMaxCurve size { get => s.sizeOverLifetime; set => s.sizeOverLifetime = value; }
        }

        /// <summary>The module settings, with Unity's defaults for a new system; copied by Instantiate.</summary>
        [Serializable]
        internal sealed class Settings
        {
            public bool loop = true, playOnAwake = true;
            public float duration = 5f;
            public ParticleSystemSimulationSpace simulationSpace;
            public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
            public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, startRotation = 0f, gravityModifier = 0f;
            public MinMaxGradient startColor = Color.white;
            public int maxParticles = 1000;
            public bool emissionEnabled = true;
            public MinMaxCurve rateOverTime = 10f, rateOverDistance = 0f;
            public bool shapeEnabled = true;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float angle = 25f, radius = 1f, radiusThickness = 1f;
            public bool colorOverLifetimeEnabled, sizeOverLifetimeEnabled;
            public MinMaxGradient colorOverLifetime = new Gradient();
            public MinMaxCurve sizeOverLifetime = 1f;
        }

        public struct Particle
        {
            public Vector3 position, velocity;
            /// <summary>
            /// Unity's Particle exposes these through properties named startLifetime,
            /// remainingLifetime, startSize and startColor; here they are plain fields with other
            /// names.
            /// </summary>
            public float lifetime, remaining, size, rotation;
            public Color color;
        }

        private Settings settings = new Settings();
        [NonSerialized] private List<Particle> particles = new List<Particle>();
        [NonSerialized] private bool playing, emitting;
        [NonSerialized] private float time, pendingEmission;
        [NonSerialized] private Vector3 lastPosition;

        public MainModule main => new MainModule(settings);
        public EmissionModule emission => new EmissionModule(settings);
        public ShapeModule shape => new ShapeModule(settings);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(settings);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(settings);

        public int particleCount => particles.Count;

        public int GetParticles(Particle[] into)
        {
            int count = Mathf.Min(into.Length, particles.Count);
            particles.CopyTo(0, into, 0, count);
            return count;
        }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (!ps.playing)
                {
                    ps.time = 0f;
                    ps.pendingEmission = 0f;
                }
                ps.playing = ps.emitting = true;
                ps.lastPosition = ps.transform.position;
            }
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.playing = ps.emitting = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.particles.Clear();
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) ps.particles.Clear();
        }

        public void Emit(EmitParams emitParams, int count)
        {
            for (int i = 0; i < count; i++) Spawn(emitParams);
        }

        private IEnumerable<ParticleSystem> Systems(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        private void OnEnable()
        {
            lastPosition = transform.position;
            if (settings.playOnAwake) Play(false);
        }

        private void OnDisable()
        {
            playing = emitting = false;
            particles.Clear();
        }

        private float NormalizedTime => settings.duration > 0f ? Mathf.Clamp01(time / settings.duration) : 0f;

        private void Update()
        {
            float dt = Time.deltaTime;
            bool world = settings.simulationSpace == ParticleSystemSimulationSpace.World;
            // This stub uses a fixed downward pull of 9.81 rather than Physics.gravity as Unity
            // does, so changing the physics gravity setting has no effect on these particles.
            Vector3 gravity = new Vector3(0f, -9.81f, 0f);
            if (!world) gravity = transform.InverseTransformDirection(gravity);
            // In this stub only lifetime, gravity and velocity change a particle each frame; the
            // colour-over-lifetime and size-over-lifetime settings are stored but never applied,
            // unlike Unity, where those modules change how particles are drawn.
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                Particle p = particles[i];
                p.remaining -= dt;
                if (p.remaining <= 0f)
                {
                    particles.RemoveAt(i);
                    continue;
                }
                p.velocity += gravity * (settings.gravityModifier.Evaluate(NormalizedTime, 0.5f) * dt);
                p.position += p.velocity * dt;
                particles[i] = p;
            }

            Vector3 here = transform.position;
            if (emitting)
            {
                time += dt;
                if (settings.loop && settings.duration > 0f && time >= settings.duration) time -= settings.duration;
                if (settings.emissionEnabled)
                {
                    float t = NormalizedTime;
                    pendingEmission += settings.rateOverTime.Evaluate(t, Random.value) * dt
                                       + settings.rateOverDistance.Evaluate(t, Random.value) * (here - lastPosition).magnitude;
                    int count = (int)pendingEmission;
                    pendingEmission -= count;
                    for (int i = 0; i < count; i++) Spawn(new EmitParams());
                }
                if (!settings.loop && time >= settings.duration) emitting = false;
            }
            lastPosition = here;
            if (playing && !emitting && particles.Count == 0) playing = false;
        }

        private void Spawn(EmitParams e)
        {
            if (particles.Count >= settings.maxParticles) return;
            float t = NormalizedTime;
            Vector3 offset = Vector3.zero, direction = Vector3.forward;
            if (settings.shapeEnabled) SampleShape(out offset, out direction);
            bool world = settings.simulationSpace == ParticleSystemSimulationSpace.World;

            var p = new Particle
            {
                lifetime = e.hasLifetime ? e.startLifetime : settings.startLifetime.Evaluate(t, Random.value),
                size = e.hasSize ? e.startSize : settings.startSize.Evaluate(t, Random.value),
                rotation = e.hasRotation ? e.rotation : settings.startRotation.Evaluate(t, Random.value) * Mathf.Rad2Deg,
                color = e.hasColor ? e.startColor : settings.startColor.Evaluate(t, Random.value)
            };
            p.remaining = p.lifetime;
            if (e.hasPosition) p.position = e.position + (e.applyShapeToPosition ? (world ? transform.rotation * offset : offset) : Vector3.zero);
            else p.position = world ? transform.TransformPoint(offset) : offset;
            if (e.hasVelocity) p.velocity = e.velocity;
            else p.velocity = (world ? transform.TransformDirection(direction) : direction) * settings.startSpeed.Evaluate(t, Random.value);
            particles.Add(p);
        }

        /// <summary>A start point and direction in the emitter's local space, by shape.</summary>
        private void SampleShape(out Vector3 position, out Vector3 direction)
        {
            float inner = 1f - Mathf.Clamp01(settings.radiusThickness);
            float angle = Random.value * Mathf.PI * 2f;
            Vector3 radial = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);
            switch (settings.shapeType)
            {
                case ParticleSystemShapeType.Sphere:
                    direction = Random.onUnitSphere;
                    position = direction * (settings.radius * Mathf.Lerp(inner, 1f, Mathf.Pow(Random.value, 1f / 3f)));
                    break;
                case ParticleSystemShapeType.Circle:
                    position = radial * (settings.radius * Mathf.Lerp(inner, 1f, Mathf.Sqrt(Random.value)));
                    direction = radial;
                    break;
                case ParticleSystemShapeType.Cone:
                    float d = Mathf.Lerp(inner, 1f, Mathf.Sqrt(Random.value));
                    float tilt = settings.angle * Mathf.Deg2Rad * d;
                    position = radial * (settings.radius * d);
                    direction = Vector3.forward * Mathf.Cos(tilt) + radial * Mathf.Sin(tilt);
                    break;
                default:
                    position = Vector3.zero;
                    direction = Vector3.forward;
                    break;
            }
        }
    }
}
