/*
 * Stand-in for the Unity engine: UnityEngine.AudioSettings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public static class AudioSettings
    {
        public static int outputSampleRate { get; set; }
    }
}
