/*
 * Stand-in for the Unity engine: UnityEngine.CameraClearFlags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum CameraClearFlags
    {
        SolidColor,
    }
}
