/*
 * Stand-in for the game's own types: AudioEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public struct AudioEvent
{
    public AudioClip Clip;
    public float PitchMax;
    public float PitchMin;
    public float Volume;
    public AudioSource SpawnAndPlayOneShot(Vector3 position, Action onRecycle = null) => default;
    public AudioSource SpawnAndPlayOneShot(AudioSource prefab, Vector3 position, float delay, Action onRecycle = null) => default;
}
