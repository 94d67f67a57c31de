/*
 * Stand-in for the Unity engine: UnityEngine.RenderTextureReadWrite.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum RenderTextureReadWrite
    {
        Linear,
    }
}
