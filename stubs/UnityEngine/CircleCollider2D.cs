/*
 * Stand-in for the Unity engine: UnityEngine.CircleCollider2D — a circle shape of a radius about the offset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A circle collider; nothing collides.</summary>
    public class CircleCollider2D : Collider2D
    {
        /// <summary>The circle's local radius.</summary>
        public float radius { get; set; } = 0.5f;

        internal override (Vector2 min, Vector2 max) Extent()
        {
            var o = offset;
            return (new Vector2(o.x - radius, o.y - radius), new Vector2(o.x + radius, o.y + radius));
        }
    }
}
