/*
 * Stand-in for the Unity engine: UnityEngine.ParticleSystemStopBehavior.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmitting,
        StopEmittingAndClear,
    }
}
