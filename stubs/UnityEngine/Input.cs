/*
 * Stand-in for the Unity engine: UnityEngine.Input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public static class Input
    {
        public static bool GetKeyDown(KeyCode k) => default;
    }
}
