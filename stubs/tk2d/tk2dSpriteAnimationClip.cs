/*
 * Stand-in for the 2D Toolkit sprite kit: tk2dSpriteAnimationClip — a named run of frames with
 * its rate and how it wraps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>A named run of frames played at fps.</summary>
public class tk2dSpriteAnimationClip
{
    /// <summary>The frames in play order.</summary>
    public tk2dSpriteAnimationFrame[] frames;
    /// <summary>Frames per second.</summary>
    public float fps;
    /// <summary>The clip's name in its library.</summary>
    public string name;
    /// <summary>What happens at the last frame.</summary>
    public tk2dSpriteAnimationClip.WrapMode wrapMode;
    /// <summary>An empty clip.</summary>
    public tk2dSpriteAnimationClip() {  }
    /// <summary>The frame a LoopSection clip loops back to.</summary>
    public int loopStart;
    /// <summary>What happens at a clip's last frame.</summary>
    public enum WrapMode
    {
        /// <summary>Back to the first frame.</summary>
        Loop,
        /// <summary>Stops on the last frame, and the animator reports completion.</summary>
        Once,
        /// <summary>Back to loopStart.</summary>
        LoopSection,
    }
}
