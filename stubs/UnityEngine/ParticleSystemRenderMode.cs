/*
 * Stand-in for the Unity engine: UnityEngine.ParticleSystemRenderMode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum ParticleSystemRenderMode
    {
        Billboard,
        Stretch,
    }
}
