/*
 * Stand-in for the Unity engine: UnityEngine.Time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; set; }
        public static float time { get; set; }
        public static float fixedDeltaTime { get; set; }
        public static float fixedTime { get; set; }
        public static int frameCount { get; set; }
        public static float realtimeSinceStartup { get; set; }
        public static float unscaledDeltaTime { get; set; }
    }
}
