/*
 * Stand-in for the Unity engine: UnityEngine.AudioSource.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public void Stop() {  }
        public float volume { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public void Play() {  }
        public AudioClip clip { get; set; }
        public float pitch { get; set; }
        public bool playOnAwake { get; set; }
        public float spatialBlend { get; set; }
        public bool isPlaying { get; set; }
        public bool loop { get; set; }
        public float maxDistance { get; set; }
        public float minDistance { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public AnimationCurve GetCustomCurve(AudioSourceCurveType type) => default;
        public void PlayDelayed(float delay) {  }
        public void PlayOneShot(AudioClip clip, float volumeScale) {  }
        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) {  }
        public float dopplerLevel { get; set; }
        public float time { get; set; }
    }
}
