/*
 * Stand-in for the Unity engine: UnityEngine.FindObjectsInactive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum FindObjectsInactive
    {
        Include,
    }
}
