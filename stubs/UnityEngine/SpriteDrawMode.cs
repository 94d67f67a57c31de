/*
 * Stand-in for the Unity engine: UnityEngine.SpriteDrawMode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum SpriteDrawMode
    {
        Simple,
    }
}
