/*
 * Stand-in for the Unity engine: UnityEngine.FindObjectsSortMode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum FindObjectsSortMode
    {
        None,
    }
}
