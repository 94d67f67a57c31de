/*
 * Stand-in for the Unity engine: UnityEngine.ParticleSystem — no particles are made or drawn: Play and
 * Stop set whether it plays and emits, Emit adds nothing, and the modules are thin structs writing
 * through to settings the system keeps (as in the engine, `var main = ps.main; main.loop = false;`
 * changes the system).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
namespace UnityEngine
{
    /// <summary>A particle system's settings and play state; it holds no particles.</summary>
    public class ParticleSystem : Component
    {
        private readonly List<string> keys = new List<string>();
        private readonly List<object> values = new List<object>();

        /// <summary>A module's setting, or the fallback when never set.</summary>
        internal T Setting<T>(string key, T fallback)
        {
            var i = keys.IndexOf(key);
            return i < 0 ? fallback : (T)values[i];
        }

        /// <summary>Sets a module's setting.</summary>
        internal void Put(string key, object value)
        {
            var i = keys.IndexOf(key);
            if (i >= 0) values[i] = value;
            else
            {
                keys.Add(key);
                values.Add(value);
            }
        }

        /// <summary>Whether it plays: true after Play until Stop.</summary>
        public bool isPlaying { get; private set; }

        /// <summary>Whether it emits: true after Play until Stop.</summary>
        public bool isEmitting { get; private set; }

        /// <summary>No particles live here: always 0.</summary>
        public int particleCount => 0;

        /// <summary>The seed of its randomness.</summary>
        public uint randomSeed { get; set; }

        /// <summary>Whether it picks its own seed.</summary>
        public bool useAutoRandomSeed { get; set; } = true;

        /// <summary>Starts playing, with its child systems.</summary>
        public void Play() => Play(true);

        /// <summary>Starts playing, with its child systems if withChildren.</summary>
        public void Play(bool withChildren)
        {
            foreach (var ps in Family(withChildren)) ps.isPlaying = ps.isEmitting = true;
        }

        /// <summary>Stops, with its child systems.</summary>
        public void Stop() => Stop(true);

        /// <summary>Stops, with its child systems if withChildren.</summary>
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);

        /// <summary>Stops emitting (and playing: no particles are left to play out).</summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var ps in Family(withChildren)) ps.isPlaying = ps.isEmitting = false;
        }

        private IEnumerable<ParticleSystem> Family(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        /// <summary>Nothing: no particles are made.</summary>
        public void Emit(int count) {  }

        /// <summary>Nothing: no particles are made.</summary>
        public void Emit(ParticleSystem.EmitParams emitParams, int count) {  }

        /// <summary>Nothing: there are no particles to clear.</summary>
        public void Clear(bool withChildren) {  }

        /// <summary>Nothing: there are no particles to move on.</summary>
        public void Simulate(float t, bool withChildren, bool restart) {  }

        /// <summary>No particles: 0 copied.</summary>
        public int GetParticles(ParticleSystem.Particle[] particles) => 0;

        /// <summary>No particles: 0 copied.</summary>
        public int GetParticles(ParticleSystem.Particle[] particles, int size) => 0;

        /// <summary>Nothing: no particles are kept.</summary>
        public void SetParticles(ParticleSystem.Particle[] particles, int size) {  }

        /// <summary>The main settings.</summary>
        public ParticleSystem.MainModule main => new MainModule(this);

        /// <summary>The emission settings.</summary>
        public ParticleSystem.EmissionModule emission => new EmissionModule(this);

        /// <summary>The emitter shape settings.</summary>
        public ParticleSystem.ShapeModule shape => new ShapeModule(this);

        /// <summary>The speed limit settings.</summary>
        public ParticleSystem.LimitVelocityOverLifetimeModule limitVelocityOverLifetime => new LimitVelocityOverLifetimeModule(this);

        /// <summary>The size over life settings.</summary>
        public ParticleSystem.SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);

        /// <summary>The velocity over life settings.</summary>
        public ParticleSystem.VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);

        /// <summary>The colour over life settings.</summary>
        public ParticleSystem.ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        /// <summary>The force over life settings.</summary>
        public ParticleSystem.ForceOverLifetimeModule forceOverLifetime => new ForceOverLifetimeModule(this);

        /// <summary>The inherited velocity settings.</summary>
        public ParticleSystem.InheritVelocityModule inheritVelocity => new InheritVelocityModule(this);

        /// <summary>The noise settings.</summary>
        public ParticleSystem.NoiseModule noise => new NoiseModule(this);

        /// <summary>The texture sheet settings.</summary>
        public ParticleSystem.TextureSheetAnimationModule textureSheetAnimation => new TextureSheetAnimationModule(this);

        /// <summary>A module's window on its system's settings, each named by module and property.</summary>
        private readonly struct Settings
        {
            private readonly ParticleSystem system;
            private readonly string module;

            public Settings(ParticleSystem system, string module)
            {
                this.system = system;
                this.module = module;
            }

            public T Get<T>(T fallback, [CallerMemberName] string key = null) => system.Setting(module + "." + key, fallback);

            public void Set<T>(T value, [CallerMemberName] string key = null) => system.Put(module + "." + key, value);
        }

        /// <summary>A burst of emission.</summary>
        public struct Burst
        {
            /// <summary>How many particles the burst makes.</summary>
            public ParticleSystem.MinMaxCurve count { get; set; }
        }

        /// <summary>The colour over life settings, written through to the system.</summary>
        public struct ColorOverLifetimeModule
        {
            private readonly Settings at;
            internal ColorOverLifetimeModule(ParticleSystem system) => at = new Settings(system, "colorOverLifetime");
            /// <summary>The colour over life.</summary>
            public ParticleSystem.MinMaxGradient color { get => at.Get(default(MinMaxGradient)); set => at.Set(value); }
            /// <summary>Whether the module is on.</summary>
            public bool enabled { get => at.Get(false); set => at.Set(value); }
        }

        /// <summary>The emission settings, written through to the system.</summary>
        public struct EmissionModule
        {
            private readonly Settings at;
            internal EmissionModule(ParticleSystem system) => at = new Settings(system, "emission");
            /// <summary>Whether the module is on.</summary>
            public bool enabled { get => at.Get(true); set => at.Set(value); }
            /// <summary>Particles per second.</summary>
            public float rateOverTimeMultiplier { get => at.Get(10f); set => at.Set(value); }
            /// <summary>Particles per unit moved.</summary>
            public float rateOverDistanceMultiplier { get => at.Get(0f); set => at.Set(value); }
            private Burst[] bursts { get => at.Get(new Burst[0]); set => at.Set(value); }
            /// <summary>How many bursts; setting it adds empty ones or drops the last ones.</summary>
            public int burstCount
            {
                get => bursts.Length;
                set
                {
                    var b = bursts;
                    Array.Resize(ref b, value);
                    bursts = b;
                }
            }
            /// <summary>The burst at the index.</summary>
            public ParticleSystem.Burst GetBurst(int index) => bursts[index];
            /// <summary>Sets the burst at the index.</summary>
            public void SetBurst(int index, ParticleSystem.Burst burst)
            {
                var b = (Burst[])bursts.Clone();
                b[index] = burst;
                bursts = b;
            }
        }

        /// <summary>What one emitted particle starts with.</summary>
        public struct EmitParams
        {
            /// <summary>The start position.</summary>
            public Vector3 position { get; set; }
            /// <summary>The start velocity.</summary>
            public Vector3 velocity { get; set; }
            /// <summary>The lifetime in seconds.</summary>
            public float startLifetime { get; set; }
            /// <summary>Whether the shape module places it.</summary>
            public bool applyShapeToPosition { get; set; }
            /// <summary>The start rotation.</summary>
            public float rotation { get; set; }
            /// <summary>The start colour.</summary>
            public Color32 startColor { get; set; }
            /// <summary>The start size.</summary>
            public float startSize { get; set; }
        }

        /// <summary>The force over life settings, written through to the system.</summary>
        public struct ForceOverLifetimeModule
        {
            private readonly Settings at;
            internal ForceOverLifetimeModule(ParticleSystem system) => at = new Settings(system, "forceOverLifetime");
            /// <summary>Whether the module is on.</summary>
            public bool enabled { get => at.Get(false); set => at.Set(value); }
        }

        /// <summary>The inherited velocity settings, written through to the system.</summary>
        public struct InheritVelocityModule
        {
            private readonly Settings at;
            internal InheritVelocityModule(ParticleSystem system) => at = new Settings(system, "inheritVelocity");
            /// <summary>Whether the module is on.</summary>
            public bool enabled { get => at.Get(false); set => at.Set(value); }
        }

        /// <summary>The speed limit settings, written through to the system.</summary>
        public struct LimitVelocityOverLifetimeModule
        {
            private readonly Settings at;
            internal LimitVelocityOverLifetimeModule(ParticleSystem system) => at = new Settings(system, "limitVelocityOverLifetime");
            /// <summary>How much speed over the limit is cut.</summary>
            public float dampen { get => at.Get(0f); set => at.Set(value); }
            /// <summary>Whether the module is on.</summary>
            public bool enabled { get => at.Get(false); set => at.Set(value); }
            /// <summary>The speed limit.</summary>
            public ParticleSystem.MinMaxCurve limit { get => at.Get(new MinMaxCurve(1f)); set => at.Set(value); }
            /// <summary>The drag.</summary>
            public float drag { get => at.Get(0f); set => at.Set(value); }
            /// <summary>Whether drag grows with size.</summary>
            public bool multiplyDragByParticleSize { get => at.Get(true); set => at.Set(value); }
            /// <summary>Whether drag grows with speed.</summary>
            public bool multiplyDragByParticleVelocity { get => at.Get(true); set => at.Set(value); }
        }

        /// <summary>The main settings, written through to the system.</summary>
        public struct MainModule
        {
            private readonly Settings at;
            internal MainModule(ParticleSystem system) => at = new Settings(system, "main");
            /// <summary>The most particles alive at once.</summary>
            public int maxParticles { get => at.Get(1000); set => at.Set(value); }
            /// <summary>The space particles move in.</summary>
            public ParticleSystemSimulationSpace simulationSpace { get => at.Get(ParticleSystemSimulationSpace.Local); set => at.Set(value); }
            /// <summary>How the transform's scale applies.</summary>
            public ParticleSystemScalingMode scalingMode { get => at.Get(ParticleSystemScalingMode.Local); set => at.Set(value); }
            /// <summary>The velocity the emitter passes on.</summary>
            public ParticleSystemEmitterVelocityMode emitterVelocityMode { get => at.Get(default(ParticleSystemEmitterVelocityMode)); set => at.Set(value); }
            /// <summary>Whether it plays on Awake.</summary>
            public bool playOnAwake { get => at.Get(true); set => at.Set(value); }
            /// <summary>Whether it loops.</summary>
            public bool loop { get => at.Get(true); set => at.Set(value); }
            /// <summary>The start size multiplier.</summary>
            public float startSizeMultiplier { get => at.Get(1f); set => at.Set(value); }
            /// <summary>The start speed multiplier.</summary>
            public float startSpeedMultiplier { get => at.Get(5f); set => at.Set(value); }
            /// <summary>The start lifetime multiplier.</summary>
            public float startLifetimeMultiplier { get => at.Get(5f); set => at.Set(value); }
            /// <summary>The gravity multiplier.</summary>
            public float gravityModifierMultiplier { get => at.Get(0f); set => at.Set(value); }
            /// <summary>The gravity applied.</summary>
            public ParticleSystem.MinMaxCurve gravityModifier { get => at.Get(new MinMaxCurve(0f)); set => at.Set(value); }
            /// <summary>The start lifetime.</summary>
            public ParticleSystem.MinMaxCurve startLifetime { get => at.Get(new MinMaxCurve(5f)); set => at.Set(value); }
            /// <summary>The start rotation.</summary>
            public ParticleSystem.MinMaxCurve startRotation { get => at.Get(new MinMaxCurve(0f)); set => at.Set(value); }
            /// <summary>The start speed.</summary>
            public ParticleSystem.MinMaxCurve startSpeed { get => at.Get(new MinMaxCurve(5f)); set => at.Set(value); }
        }

        /// <summary>A value: a constant, two constants to pick between, or a curve times a multiplier; only its constant (the upper one) is kept.</summary>
        public struct MinMaxCurve
        {
            /// <summary>The constant (the upper one of two, the multiplier of a curve).</summary>
            public float constant { get; set; }

            /// <summary>A constant.</summary>
            public MinMaxCurve(float constant) => this.constant = constant;

            /// <summary>A random pick between min and max.</summary>
            public MinMaxCurve(float min, float max) => constant = max;

            /// <summary>A curve times a multiplier.</summary>
            public MinMaxCurve(float multiplier, AnimationCurve curve) => constant = multiplier;

            /// <summary>A constant.</summary>
            public static implicit operator ParticleSystem.MinMaxCurve(float c) => new MinMaxCurve(c);
        }

        /// <summary>A colour over life; nothing of it is kept (nothing is drawn).</summary>
        public struct MinMaxGradient
        {
            /// <summary>A colour over life from a gradient.</summary>
            public static implicit operator ParticleSystem.MinMaxGradient(Gradient g) => default;
        }

        /// <summary>The noise settings, written through to the system.</summary>
        public struct NoiseModule
        {
            private readonly Settings at;
            internal NoiseModule(ParticleSystem system) => at = new Settings(system, "noise");
            /// <summary>Whether the module is on.</summary>
            public bool enabled { get => at.Get(false); set => at.Set(value); }
        }

        /// <summary>One particle's state.</summary>
        public struct Particle
        {
            /// <summary>Where it is.</summary>
            public Vector3 position { get; set; }
            /// <summary>Seconds it has left.</summary>
            public float remainingLifetime { get; set; }
            /// <summary>How it moves.</summary>
            public Vector3 velocity { get; set; }
            /// <summary>Its start colour.</summary>
            public Color32 startColor { get; set; }
            /// <summary>Its lifetime in seconds.</summary>
            public float startLifetime { get; set; }
            /// <summary>Its start size.</summary>
            public float startSize { get; set; }
        }

        /// <summary>The emitter shape settings, written through to the system.</summary>
        public struct ShapeModule
        {
            private readonly Settings at;
            internal ShapeModule(ParticleSystem system) => at = new Settings(system, "shape");
            /// <summary>Whether the module is on.</summary>
            public bool enabled { get => at.Get(true); set => at.Set(value); }
            /// <summary>The shape's offset.</summary>
            public Vector3 position { get => at.Get(default(Vector3)); set => at.Set(value); }
            /// <summary>The shape's turn.</summary>
            public Vector3 rotation { get => at.Get(default(Vector3)); set => at.Set(value); }
            /// <summary>The shape's scale.</summary>
            public Vector3 scale { get => at.Get(new Vector3(1f, 1f, 1f)); set => at.Set(value); }
            /// <summary>The shape's radius.</summary>
            public float radius { get => at.Get(1f); set => at.Set(value); }
        }

        /// <summary>The size over life settings, written through to the system.</summary>
        public struct SizeOverLifetimeModule
        {
            private readonly Settings at;
            internal SizeOverLifetimeModule(ParticleSystem system) => at = new Settings(system, "sizeOverLifetime");
            /// <summary>Whether the module is on.</summary>
            public bool enabled { get => at.Get(false); set => at.Set(value); }
            /// <summary>The size over life.</summary>
            public ParticleSystem.MinMaxCurve size { get => at.Get(new MinMaxCurve(1f)); set => at.Set(value); }
        }

        /// <summary>The texture sheet settings, written through to the system.</summary>
        public struct TextureSheetAnimationModule
        {
            private readonly Settings at;
            internal TextureSheetAnimationModule(ParticleSystem system) => at = new Settings(system, "textureSheetAnimation");
            /// <summary>Whether the module is on.</summary>
            public bool enabled { get => at.Get(false); set => at.Set(value); }
            /// <summary>How the sheet is divided.</summary>
            public ParticleSystemAnimationMode mode { get => at.Get(default(ParticleSystemAnimationMode)); set => at.Set(value); }
            /// <summary>How the sheet plays.</summary>
            public ParticleSystemAnimationType animation { get => at.Get(default(ParticleSystemAnimationType)); set => at.Set(value); }
            /// <summary>Tiles across.</summary>
            public int numTilesX { get => at.Get(1); set => at.Set(value); }
            /// <summary>Tiles down.</summary>
            public int numTilesY { get => at.Get(1); set => at.Set(value); }
            /// <summary>Times through the sheet in a lifetime.</summary>
            public int cycleCount { get => at.Get(1); set => at.Set(value); }
            /// <summary>The frame over life.</summary>
            public ParticleSystem.MinMaxCurve frameOverTime { get => at.Get(new MinMaxCurve(0f)); set => at.Set(value); }
        }

        /// <summary>The velocity over life settings, written through to the system.</summary>
        public struct VelocityOverLifetimeModule
        {
            private readonly Settings at;
            internal VelocityOverLifetimeModule(ParticleSystem system) => at = new Settings(system, "velocityOverLifetime");
            /// <summary>Whether the module is on.</summary>
            public bool enabled { get => at.Get(false); set => at.Set(value); }
            /// <summary>The space the velocity is in.</summary>
            public ParticleSystemSimulationSpace space { get => at.Get(ParticleSystemSimulationSpace.Local); set => at.Set(value); }
            /// <summary>The velocity along x.</summary>
            public ParticleSystem.MinMaxCurve x { get => at.Get(new MinMaxCurve(0f)); set => at.Set(value); }
            /// <summary>The velocity along y.</summary>
            public ParticleSystem.MinMaxCurve y { get => at.Get(new MinMaxCurve(0f)); set => at.Set(value); }
            /// <summary>The velocity along z.</summary>
            public ParticleSystem.MinMaxCurve z { get => at.Get(new MinMaxCurve(0f)); set => at.Set(value); }
        }
    }
}
