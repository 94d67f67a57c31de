/*
 * Stand-in for the 2D Toolkit sprite kit: tk2dSpriteAnimation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class tk2dSpriteAnimation : MonoBehaviour
{
    public tk2dSpriteAnimationClip[] clips;
    public tk2dSpriteAnimationClip GetClipByName(string name) => default;
    public void ValidateLookup() {  }
}
