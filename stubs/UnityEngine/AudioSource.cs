/*
 * Stand-in for the Unity engine: UnityEngine.AudioSource — plays no sound; its settings and custom curves
 * are plain values, and Play/Stop set whether it is playing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A sound source's settings and playing flag; no sound is made.</summary>
    public class AudioSource : Behaviour
    {
        private readonly AnimationCurve[] curves = new AnimationCurve[4];

        /// <summary>The clip it plays.</summary>
        public AudioClip clip { get; set; }

        /// <summary>The mixer group it plays into.</summary>
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>Loudness, 0 to 1.</summary>
        public float volume { get; set; } = 1f;

        /// <summary>Pitch, 1 as recorded.</summary>
        public float pitch { get; set; } = 1f;

        /// <summary>Whether it would start playing on Awake.</summary>
        public bool playOnAwake { get; set; } = true;

        /// <summary>How 3D the sound is, 0 to 1.</summary>
        public float spatialBlend { get; set; }

        /// <summary>Whether it loops.</summary>
        public bool loop { get; set; }

        /// <summary>The distance beyond which it no longer fades.</summary>
        public float maxDistance { get; set; } = 500f;

        /// <summary>The distance within which it is at full volume.</summary>
        public float minDistance { get; set; } = 1f;

        /// <summary>How it fades with distance.</summary>
        public AudioRolloffMode rolloffMode { get; set; }

        /// <summary>The Doppler strength.</summary>
        public float dopplerLevel { get; set; } = 1f;

        /// <summary>The playing position in seconds.</summary>
        public float time { get; set; }

        /// <summary>True after Play until Stop.</summary>
        public bool isPlaying { get; private set; }

        /// <summary>Starts playing.</summary>
        public void Play() => isPlaying = true;

        /// <summary>Starts playing (after the delay, in a real engine).</summary>
        public void PlayDelayed(float delay) => isPlaying = true;

        /// <summary>Nothing: a one-shot leaves the source's own playing as it was.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) {  }

        /// <summary>Stops playing.</summary>
        public void Stop() => isPlaying = false;

        /// <summary>The curve set for the type, or null.</summary>
        public AnimationCurve GetCustomCurve(AudioSourceCurveType type) => curves[(int)type];

        /// <summary>Sets the curve for the type.</summary>
        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) => curves[(int)type] = curve;
    }
}
