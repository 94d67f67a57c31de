/*
 * Stand-in for the game's own types: RandomAudioClipTable — a table of clips and a pitch range,
 * drawn from at random.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>Clips drawn at random, at a random pitch.</summary>
public class RandomAudioClipTable : ScriptableObject
{
    private Entry[] clips = Array.Empty<Entry>();
    private float pitchMin = 1f;
    private float pitchMax = 1f;

    /// <summary>One clip of the table.</summary>
    [Serializable]
    private class Entry
    {
        public AudioClip Clip;
    }

    /// <summary>A clip drawn at random; null from an empty table. Every draw plays, so forcePlay changes nothing.</summary>
    public AudioClip SelectClip(bool forcePlay)
        => clips == null || clips.Length == 0 ? null : clips[Random.Range(0, clips.Length)]?.Clip;
    /// <summary>A pitch drawn from the table's range.</summary>
    public float SelectPitch() => Random.Range(pitchMin, pitchMax);
}
