/*
 * Stand-in for the Unity engine: UnityEngine.Random.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public static class Random
    {
        public static float Range(float min, float max) => default;
        public static float value { get; set; }
        public static int Range(int min, int max) => default;
    }
}
