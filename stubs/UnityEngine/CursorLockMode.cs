/*
 * Stand-in for the Unity engine: UnityEngine.CursorLockMode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum CursorLockMode
    {
        None,
    }
}
