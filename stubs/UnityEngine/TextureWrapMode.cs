/*
 * Stand-in for the Unity engine: UnityEngine.TextureWrapMode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum TextureWrapMode
    {
        Clamp,
    }
}
