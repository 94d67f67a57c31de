/*
 * Stand-in for the Unity engine: UnityEngine.AudioClip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>
    /// Create keeps only the name, and SetData stores no samples but returns true, unlike Unity.
    /// </summary>
    public class AudioClip : Object
    {
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip { name = name };
        public bool SetData(float[] data, int offsetSamples) => true;
    }
}
