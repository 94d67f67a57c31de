/*
 * Stand-in for the Unity engine: UnityEngine.Audio.AudioMixerGroup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}
