/*
 * Stand-in for the Unity engine: UnityEngine.ParticleSystemAnimationMode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum ParticleSystemAnimationMode
    {
        Grid,
    }
}
