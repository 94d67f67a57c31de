/*
 * Stand-in for the 2D Toolkit sprite kit: tk2dSpriteAnimationFrame — one frame of a clip: the
 * drawing it shows and the event it may raise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>A clip frame: a drawing, and an optional event raised when it is reached.</summary>
public class tk2dSpriteAnimationFrame
{
    /// <summary>The collection of the drawing shown.</summary>
    public tk2dSpriteCollectionData spriteCollection;
    /// <summary>The id of the drawing shown.</summary>
    public int spriteId;
    /// <summary>Whether reaching the frame raises an event.</summary>
    public bool triggerEvent;
    /// <summary>An empty frame.</summary>
    public tk2dSpriteAnimationFrame() {  }
    /// <summary>The event's name.</summary>
    public string eventInfo;
    /// <summary>The event's number.</summary>
    public float eventFloat;
    /// <summary>The event's whole number.</summary>
    public int eventInt;
    /// <summary>Takes source's drawing and, when full, its event too.</summary>
    public void CopyFrom(tk2dSpriteAnimationFrame source, bool full)
    {
        spriteCollection = source.spriteCollection;
        spriteId = source.spriteId;
        if (!full) return;
        triggerEvent = source.triggerEvent;
        eventInfo = source.eventInfo;
        eventInt = source.eventInt;
        eventFloat = source.eventFloat;
    }
}
