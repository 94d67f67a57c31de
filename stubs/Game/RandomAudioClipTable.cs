/*
 * Stand-in for the game's own types: RandomAudioClipTable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class RandomAudioClipTable : ScriptableObject
{
    public AudioClip SelectClip(bool forcePlay) => default;
    public float SelectPitch() => default;
}
