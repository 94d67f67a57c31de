/*
 * Stand-in for the Unity engine: UnityEngine.Animator — no poses; it keeps the state played (its states
 * are its controller's clips, known by the hash of their names) and that state's normalized time, which
 * Update and the engine's frame step move on by speed over the clip's length.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace UnityEngine
{
    /// <summary>Plays the states of a controller by time; no poses are applied.</summary>
    public class Animator : Behaviour
    {
        private int state;
        private float normalized;

        /// <summary>The controller whose clips are the states.</summary>
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        /// <summary>How fast time runs for the animator.</summary>
        public float speed { get; set; } = 1f;

        /// <summary>The hash of a state name (CRC-32 of its UTF-8 bytes).</summary>
        public static int StringToHash(string name)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (var i = 0; i < 8; i++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        private AnimationClip Clip(int hash) =>
            runtimeAnimatorController?.animationClips?.FirstOrDefault(c => c is not null && StringToHash(c.name) == hash);

        /// <summary>True when the controller has a clip of that name hash.</summary>
        public bool HasState(int layerIndex, int stateID) => Clip(stateID) is not null;

        /// <summary>Plays the named state from the normalized time.</summary>
        public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName), layer, normalizedTime);

        /// <summary>Plays the state from the normalized time (negative infinity keeps the current time).</summary>
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            state = stateNameHash;
            if (!float.IsNegativeInfinity(normalizedTime)) normalized = normalizedTime;
        }

        /// <summary>The current state: its hash, its clip's length and its normalized time.</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo(state, Clip(state)?.length ?? 0f, normalized);

        /// <summary>Moves the state's time on by dt seconds times speed.</summary>
        public void Update(float dt)
        {
            var length = Clip(state)?.length ?? 0f;
            if (length > 0f) normalized += dt * speed / length;
        }

        /// <summary>Back to the start: no state, time 0.</summary>
        public void Rebind()
        {
            state = 0;
            normalized = 0f;
        }
    }
}
