/*
 * Stand-in for the Unity engine: UnityEngine.Cursor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; }
    }
}
