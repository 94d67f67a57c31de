/*
 * Stand-in for the Unity engine: UnityEngine.AudioSettings — the output sample rate, a plain value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>The audio output's settings.</summary>
    public static class AudioSettings
    {
        /// <summary>Samples per second of the output.</summary>
        public static int outputSampleRate { get; set; } = 48000;
    }
}
