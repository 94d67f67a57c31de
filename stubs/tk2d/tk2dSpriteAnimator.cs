/*
 * Stand-in for the 2D Toolkit sprite kit: tk2dSpriteAnimator — plays clips of its library on the
 * object's sprite. Each frame step (Update) advances the current clip by Time.deltaTime at the
 * clip's rate, shows every frame it reaches on the sprite, raises AnimationEventTriggeredEvent for
 * frames that carry an event, wraps Loop and LoopSection clips (back to the first frame or to
 * loopStart), and stops a Once clip on its last frame and raises AnimationCompleted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>Plays sprite clips on its object's sprite.</summary>
public class tk2dSpriteAnimator : MonoBehaviour
{
    private tk2dBaseSprite sprite;
    private bool paused;
    /// <summary>The rate the current clip plays at.</summary>
    private float clipFps;
    /// <summary>Time into the current clip, in frames, counting every wrap.</summary>
    private float clipTime;
    /// <summary>The last frame reached, counted like clipTime.</summary>
    private int step;

    /// <summary>The clip with the name in the library, or null.</summary>
    public tk2dSpriteAnimationClip GetClipByName(string name) => Library != null ? Library.GetClipByName(name) : null;
    /// <summary>The library clips are played from.</summary>
    public tk2dSpriteAnimation Library { get; set; }
    /// <summary>The clip playing or last played.</summary>
    public tk2dSpriteAnimationClip CurrentClip { get; private set; }
    /// <summary>Plays a clip from clipStartTime seconds in, at overrideFps frames per second.</summary>
    public void Play(tk2dSpriteAnimationClip clip, float clipStartTime, float overrideFps)
    {
        if (clip == null) return;
        CurrentClip = clip;
        clipFps = overrideFps;
        Begin(clipStartTime * overrideFps);
    }
    /// <summary>Plays the current clip from a frame.</summary>
    public void PlayFromFrame(int frame)
    {
        if (CurrentClip == null) return;
        clipFps = CurrentClip.fps;
        Begin(frame);
    }
    /// <summary>Raised when a Once clip finishes.</summary>
    public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;
    /// <summary>Raised for each frame reached that carries an event, with the frame's index.</summary>
    public event Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int> AnimationEventTriggeredEvent;
    /// <summary>The index of the frame shown in the current clip.</summary>
    public int CurrentFrame { get; private set; }
    /// <summary>Plays a clip from its start at its own rate; a clip already playing carries on.</summary>
    public void Play(tk2dSpriteAnimationClip clip)
    {
        if (clip == null || (clip == CurrentClip && Playing)) return;
        Play(clip, 0f, clip.fps);
    }
    /// <summary>Plays the named clip from a frame.</summary>
    public void PlayFromFrame(string name, int frame)
    {
        var clip = GetClipByName(name);
        if (clip == null) return;
        CurrentClip = clip;
        PlayFromFrame(frame);
    }
    /// <summary>The sprite on the same object that frames are shown on.</summary>
    public tk2dBaseSprite Sprite => sprite != null ? sprite : sprite = GetComponent<tk2dBaseSprite>();
    /// <summary>Plays the named clip if the library has it.</summary>
    public bool TryPlay(string name)
    {
        var clip = GetClipByName(name);
        if (clip == null) return false;
        Play(clip);
        return true;
    }
    /// <summary>Whether the named clip is the one playing.</summary>
    public bool IsPlaying(string name) => Playing && CurrentClip != null && CurrentClip.name == name;
    /// <summary>Holds the clip on its frame until Resume.</summary>
    public void Pause() { paused = true; }
    /// <summary>Plays the named clip (see Play(clip)).</summary>
    public void Play(string name) => Play(GetClipByName(name));
    /// <summary>Whether a clip is playing (a paused one too).</summary>
    public bool Playing { get; private set; }
    /// <summary>Lets a paused clip go on.</summary>
    public void Resume() { paused = false; }
    /// <summary>Stops the clip where it is.</summary>
    public void Stop()
    {
        Playing = false;
        paused = false;
    }
    /// <summary>Whether the animator plays on its own at start.</summary>
    public bool playAutomatically { get; set; }

    /// <summary>Advances the playing clip by the frame's time.</summary>
    private void Update()
    {
        if (!Playing || paused) return;
        clipTime += Time.deltaTime * clipFps;
        var clip = CurrentClip;
        int frames = clip.frames.Length;
        while (step < (int)Math.Floor(clipTime))
        {
            if (clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Once && step + 1 >= frames)
            {
                Playing = false;
                AnimationCompleted?.Invoke(this, clip);
                return;
            }
            step++;
            Enter(step);
            // A handler may have played another clip or stopped this one.
            if (CurrentClip != clip || !Playing) return;
        }
    }

    /// <summary>Starts the current clip at a time in frames, showing the frame there.</summary>
    private void Begin(float time)
    {
        int frames = CurrentClip.frames?.Length ?? 0;
        Playing = frames > 0;
        paused = false;
        if (!Playing) return;
        clipTime = Math.Max(0f, time);
        step = (int)Math.Floor(clipTime);
        if (CurrentClip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Once && step >= frames)
            clipTime = step = frames - 1;
        Enter(step);
    }

    /// <summary>Shows the frame at a step and raises its event.</summary>
    private void Enter(int at)
    {
        var clip = CurrentClip;
        int frames = clip.frames.Length;
        int index = at;
        if (clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Loop) index = at % frames;
        else if (clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.LoopSection && at >= frames)
        {
            int start = Math.Min(Math.Max(clip.loopStart, 0), frames - 1);
            index = start + (at - start) % (frames - start);
        }
        CurrentFrame = index;
        var frame = clip.frames[index];
        if (Sprite != null) Sprite.SetSprite(frame.spriteCollection, frame.spriteId);
        if (frame.triggerEvent) AnimationEventTriggeredEvent?.Invoke(this, clip, index);
    }
}
