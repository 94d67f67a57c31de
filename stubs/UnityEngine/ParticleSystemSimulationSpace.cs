/*
 * Stand-in for the Unity engine: UnityEngine.ParticleSystemSimulationSpace.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace
    {
        World,
        Local,
    }
}
