/*
 * Stand-in for the 2D Toolkit sprite kit: tk2dSpriteAnimator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class tk2dSpriteAnimator : MonoBehaviour
{
    public tk2dSpriteAnimationClip GetClipByName(string name) => default;
    public tk2dSpriteAnimation Library { get; set; }
    public tk2dSpriteAnimationClip CurrentClip { get; set; }
    public void Play(tk2dSpriteAnimationClip clip, float clipStartTime, float overrideFps) {  }
    public void PlayFromFrame(int frame) {  }
    public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;
    public event Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int> AnimationEventTriggeredEvent;
    public int CurrentFrame { get; set; }
    public void Play(tk2dSpriteAnimationClip clip) {  }
    public void PlayFromFrame(string name, int frame) {  }
    public tk2dBaseSprite Sprite { get; set; }
    public bool TryPlay(string name) => default;
    public bool IsPlaying(string name) => default;
    public void Pause() {  }
    public void Play(string name) {  }
    public bool Playing { get; set; }
    public void Resume() {  }
    public void Stop() {  }
    public bool playAutomatically { get; set; }
}
