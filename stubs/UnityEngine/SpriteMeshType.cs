/*
 * Stand-in for the Unity engine: UnityEngine.SpriteMeshType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum SpriteMeshType
    {
        FullRect,
    }
}
