/*
 * Stand-in for the Unity engine: UnityEngine.BoxCollider2D — a box shape of a size about the offset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A box collider; nothing collides.</summary>
    public class BoxCollider2D : Collider2D
    {
        /// <summary>The box's local size.</summary>
        public Vector2 size { get; set; } = new Vector2(1f, 1f);

        internal override (Vector2 min, Vector2 max) Extent()
        {
            var o = offset;
            var s = size;
            return (new Vector2(o.x - s.x / 2f, o.y - s.y / 2f), new Vector2(o.x + s.x / 2f, o.y + s.y / 2f));
        }
    }
}
