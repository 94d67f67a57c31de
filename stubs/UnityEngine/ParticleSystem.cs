/*
 * Stand-in for the Unity engine: UnityEngine.ParticleSystem.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public void Play(bool withChildren) {  }
        public void Emit(int count) {  }
        public void Play() {  }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) {  }
        public ParticleSystem.MainModule main { get; set; }
        public ParticleSystem.EmissionModule emission { get; set; }
        public void Emit(ParticleSystem.EmitParams emitParams, int count) {  }
        public void SetParticles(ParticleSystem.Particle[] particles, int size) {  }
        public int GetParticles(ParticleSystem.Particle[] particles, int size) => default;
        public void Stop() {  }
        public int particleCount { get; set; }
        public bool isEmitting { get; set; }
        public ParticleSystem.ShapeModule shape { get; set; }
        public int GetParticles(ParticleSystem.Particle[] particles) => default;
        public void Simulate(float t, bool withChildren, bool restart) {  }
        public ParticleSystem.LimitVelocityOverLifetimeModule limitVelocityOverLifetime { get; set; }
        public ParticleSystem.SizeOverLifetimeModule sizeOverLifetime { get; set; }
        public ParticleSystem.VelocityOverLifetimeModule velocityOverLifetime { get; set; }
        public void Clear(bool withChildren) {  }
        public void Stop(bool withChildren) {  }
        public ParticleSystem.ColorOverLifetimeModule colorOverLifetime { get; set; }
        public ParticleSystem.ForceOverLifetimeModule forceOverLifetime { get; set; }
        public ParticleSystem.InheritVelocityModule inheritVelocity { get; set; }
        public bool isPlaying { get; set; }
        public ParticleSystem.NoiseModule noise { get; set; }
        public uint randomSeed { get; set; }
        public ParticleSystem.TextureSheetAnimationModule textureSheetAnimation { get; set; }
        public bool useAutoRandomSeed { get; set; }
        public struct Burst
        {
            public ParticleSystem.MinMaxCurve count { get => default; set { } }
        }
        public struct ColorOverLifetimeModule
        {
            public ParticleSystem.MinMaxGradient color { get => default; set { } }
            public bool enabled { get => default; set { } }
        }
        public struct EmissionModule
        {
            public bool enabled { get => default; set { } }
            public float rateOverTimeMultiplier { get => default; set { } }
            public ParticleSystem.Burst GetBurst(int index) => default;
            public void SetBurst(int index, ParticleSystem.Burst burst) {  }
            public int burstCount { get => default; set { } }
            public float rateOverDistanceMultiplier { get => default; set { } }
        }
        public struct EmitParams
        {
            public Vector3 position { get => default; set { } }
            public Vector3 velocity { get => default; set { } }
            public float startLifetime { get => default; set { } }
            public bool applyShapeToPosition { get => default; set { } }
            public float rotation { get => default; set { } }
            public Color32 startColor { get => default; set { } }
            public float startSize { get => default; set { } }
        }
        public struct ForceOverLifetimeModule
        {
            public bool enabled { get => default; set { } }
        }
        public struct InheritVelocityModule
        {
            public bool enabled { get => default; set { } }
        }
        public struct LimitVelocityOverLifetimeModule
        {
            public float dampen { get => default; set { } }
            public bool enabled { get => default; set { } }
            public ParticleSystem.MinMaxCurve limit { get => default; set { } }
            public float drag { get => default; set { } }
            public bool multiplyDragByParticleSize { get => default; set { } }
            public bool multiplyDragByParticleVelocity { get => default; set { } }
        }
        public struct MainModule
        {
            public int maxParticles { get => default; set { } }
            public ParticleSystemSimulationSpace simulationSpace { get => default; set { } }
            public float startSizeMultiplier { get => default; set { } }
            public float startSpeedMultiplier { get => default; set { } }
            public float gravityModifierMultiplier { get => default; set { } }
            public bool playOnAwake { get => default; set { } }
            public ParticleSystemScalingMode scalingMode { get => default; set { } }
            public ParticleSystem.MinMaxCurve gravityModifier { get => default; set { } }
            public bool loop { get => default; set { } }
            public float startLifetimeMultiplier { get => default; set { } }
            public ParticleSystemEmitterVelocityMode emitterVelocityMode { get => default; set { } }
            public ParticleSystem.MinMaxCurve startLifetime { get => default; set { } }
            public ParticleSystem.MinMaxCurve startRotation { get => default; set { } }
            public ParticleSystem.MinMaxCurve startSpeed { get => default; set { } }
        }
        public struct MinMaxCurve
        {
            public static implicit operator ParticleSystem.MinMaxCurve(float c) => default;
            public MinMaxCurve(float min, float max) {  }
            public MinMaxCurve(float constant) {  }
            public MinMaxCurve(float multiplier, AnimationCurve curve) {  }
            public float constant { get => default; set { } }
        }
        public struct MinMaxGradient
        {
            public static implicit operator ParticleSystem.MinMaxGradient(Gradient g) => default;
        }
        public struct NoiseModule
        {
            public bool enabled { get => default; set { } }
        }
        public struct Particle
        {
            public Vector3 position { get => default; set { } }
            public float remainingLifetime { get => default; set { } }
            public Vector3 velocity { get => default; set { } }
            public Color32 startColor { get => default; set { } }
            public float startLifetime { get => default; set { } }
            public float startSize { get => default; set { } }
        }
        public struct ShapeModule
        {
            public Vector3 position { get => default; set { } }
            public float radius { get => default; set { } }
            public bool enabled { get => default; set { } }
            public Vector3 scale { get => default; set { } }
            public Vector3 rotation { get => default; set { } }
        }
        public struct SizeOverLifetimeModule
        {
            public bool enabled { get => default; set { } }
            public ParticleSystem.MinMaxCurve size { get => default; set { } }
        }
        public struct TextureSheetAnimationModule
        {
            public ParticleSystemAnimationType animation { get => default; set { } }
            public int cycleCount { get => default; set { } }
            public bool enabled { get => default; set { } }
            public ParticleSystem.MinMaxCurve frameOverTime { get => default; set { } }
            public ParticleSystemAnimationMode mode { get => default; set { } }
            public int numTilesX { get => default; set { } }
            public int numTilesY { get => default; set { } }
        }
        public struct VelocityOverLifetimeModule
        {
            public bool enabled { get => default; set { } }
            public ParticleSystemSimulationSpace space { get => default; set { } }
            public ParticleSystem.MinMaxCurve x { get => default; set { } }
            public ParticleSystem.MinMaxCurve y { get => default; set { } }
            public ParticleSystem.MinMaxCurve z { get => default; set { } }
        }
    }
}
