/*
 * Stand-in for the game's own types: AudioManager — the music: the cue playing now, and the music
 * mixer its snapshots come from. Nothing is heard here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>The game's music.</summary>
public class AudioManager : MonoBehaviour
{
    private AudioMixer musicMixer;
    /// <summary>The cue playing now; null when the music is stopped.</summary>
    public MusicCue CurrentMusicCue { get; set; }
    /// <summary>Makes musicCue the cue playing now.</summary>
    public void ApplyMusicCue(MusicCue musicCue, float delayTime, float transitionTime, bool applySnapshot) => CurrentMusicCue = musicCue;
    /// <summary>Moves the mix to the snapshot, over transitionTime.</summary>
    public void ApplyMusicSnapshot(AudioMixerSnapshot snapshot, float delayTime, float transitionTime)
    {
        if (snapshot != null) snapshot.TransitionTo(transitionTime);
    }
    /// <summary>Stops the music: no cue plays.</summary>
    public void StopAndClearMusic() => CurrentMusicCue = null;
}
