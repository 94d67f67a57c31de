/*
 * Stand-in for the Unity engine: UnityEngine.Random — random numbers from one shared
 * System.Random.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>The engine's shared random numbers.</summary>
    public static class Random
    {
        private static readonly System.Random source = new System.Random();

        /// <summary>A float between min and max, both included.</summary>
        public static float Range(float min, float max) => min + (max - min) * value;
        /// <summary>A float between 0 and 1, both included.</summary>
        public static float value
        {
            get { lock (source) return source.Next(0x1000001) / (float)0x1000000; }
        }
        /// <summary>An int from min up to but not including max; min when the range is empty.</summary>
        public static int Range(int min, int max)
        {
            if (max == min) return min;
            lock (source)
                // With max below min the range runs the other way: max excluded at the low end.
                return max > min ? source.Next(min, max) : source.Next(max + 1, min + 1);
        }
    }
}
