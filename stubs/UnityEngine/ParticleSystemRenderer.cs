/*
 * Stand-in for the Unity engine: UnityEngine.ParticleSystemRenderer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>
    /// Only stores these settings, unlike Unity, which draws particles with them.
    /// </summary>
    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public float lengthScale { get; set; }
        public float maxParticleSize { get; set; }
        public float velocityScale { get; set; }
    }
}
