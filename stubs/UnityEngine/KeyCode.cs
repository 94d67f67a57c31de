/*
 * Stand-in for the Unity engine: UnityEngine.KeyCode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum KeyCode
    {
        F10,
        F6,
        F7,
        F8,
        F9,
    }
}
