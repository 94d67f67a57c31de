/*
 * Stand-in for the Unity engine: UnityEngine.Audio.AudioMixer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        public AudioMixerSnapshot FindSnapshot(string name) => default;
    }
}
