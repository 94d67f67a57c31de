/*
 * Stand-in for the Unity engine: UnityEngine.Audio.AudioMixerSnapshot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine.Audio
{
    public class AudioMixerSnapshot : Object
    {
        public void TransitionTo(float timeToReach) {  }
    }
}
