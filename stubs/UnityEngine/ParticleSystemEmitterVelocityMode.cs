/*
 * Stand-in for the Unity engine: UnityEngine.ParticleSystemEmitterVelocityMode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum ParticleSystemEmitterVelocityMode
    {
        Transform,
    }
}
