/*
 * Stand-in for the 2D Toolkit sprite kit: tk2dSpriteAnimationFrame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class tk2dSpriteAnimationFrame
{
    public tk2dSpriteCollectionData spriteCollection;
    public int spriteId;
    public bool triggerEvent;
    public tk2dSpriteAnimationFrame() {  }
    public string eventInfo;
    public float eventFloat;
    public int eventInt;
    public void CopyFrom(tk2dSpriteAnimationFrame source, bool full) {  }
}
