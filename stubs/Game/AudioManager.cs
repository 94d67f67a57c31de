/*
 * Stand-in for the game's own types: AudioManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class AudioManager : MonoBehaviour
{
    public MusicCue CurrentMusicCue { get; set; }
    public void ApplyMusicCue(MusicCue musicCue, float delayTime, float transitionTime, bool applySnapshot) {  }
    public void ApplyMusicSnapshot(AudioMixerSnapshot snapshot, float delayTime, float transitionTime) {  }
    public void StopAndClearMusic() {  }
}
