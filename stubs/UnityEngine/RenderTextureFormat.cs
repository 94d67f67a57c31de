/*
 * Stand-in for the Unity engine: UnityEngine.RenderTextureFormat.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        ARGBHalf,
        ARGB32,
    }
}
