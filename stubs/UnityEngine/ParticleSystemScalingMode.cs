/*
 * Stand-in for the Unity engine: UnityEngine.ParticleSystemScalingMode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum ParticleSystemScalingMode
    {
        Hierarchy,
        Local,
        Shape,
    }
}
