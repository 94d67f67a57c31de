/*
 * Stand-in for the Unity engine: UnityEngine.ParticleSystemAnimationType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum ParticleSystemAnimationType
    {
        WholeSheet,
    }
}
