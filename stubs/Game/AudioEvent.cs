/*
 * Stand-in for the game's own types: AudioEvent — a clip with a volume and a pitch range, played
 * once from a new audio source where it is spawned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>A clip played once at a random pitch in its range.</summary>
public struct AudioEvent
{
    /// <summary>The clip.</summary>
    public AudioClip Clip;
    /// <summary>The top of the pitch range.</summary>
    public float PitchMax;
    /// <summary>The bottom of the pitch range.</summary>
    public float PitchMin;
    /// <summary>The volume.</summary>
    public float Volume;

    /// <summary>Plays the clip at the position at once; see the overload.</summary>
    public AudioSource SpawnAndPlayOneShot(Vector3 position, Action onRecycle = null)
        => SpawnAndPlayOneShot(null, position, 0f, onRecycle);

    /// <summary>
    /// Plays the clip from a copy of the prefab, or from a new source when it is null, at the
    /// position after delay seconds, and returns the source; null without a clip. Sources are not
    /// recycled here, so onRecycle is never called.
    /// </summary>
    public AudioSource SpawnAndPlayOneShot(AudioSource prefab, Vector3 position, float delay, Action onRecycle = null)
    {
        if (Clip == null) return null;
        var source = prefab != null ? Object.Instantiate(prefab) : new GameObject("One Shot " + Clip.name).AddComponent<AudioSource>();
        source.transform.position = position;
        source.clip = Clip;
        source.volume = Volume;
        source.pitch = Random.Range(PitchMin, PitchMax);
        if (delay > 0f) source.PlayDelayed(delay);
        else source.Play();
        return source;
    }
}
