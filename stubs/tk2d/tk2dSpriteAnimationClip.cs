/*
 * Stand-in for the 2D Toolkit sprite kit: tk2dSpriteAnimationClip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class tk2dSpriteAnimationClip
{
    public tk2dSpriteAnimationFrame[] frames;
    public float fps;
    public string name;
    public tk2dSpriteAnimationClip.WrapMode wrapMode;
    public tk2dSpriteAnimationClip() {  }
    public int loopStart;
    public enum WrapMode
    {
        Loop,
        Once,
        LoopSection,
    }
}
