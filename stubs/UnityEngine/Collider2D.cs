/*
 * Stand-in for the Unity engine: UnityEngine.Collider2D — no physics; a shape with its offset and trigger
 * flag, and the world box around it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A 2D collider's settings and box; nothing collides.</summary>
    public class Collider2D : Behaviour
    {
        /// <summary>Whether it is a trigger.</summary>
        public bool isTrigger { get; set; }

        /// <summary>The shape's local offset.</summary>
        public Vector2 offset { get; set; }

        /// <summary>The world box around the shape.</summary>
        public Bounds bounds
        {
            get
            {
                var (min, max) = Extent();
                return Renderer.WorldBox(transform, new Vector3(min.x, min.y, 0f), new Vector3(max.x, max.y, 0f));
            }
        }

        /// <summary>The shape's local corners; a point at the offset for a plain collider.</summary>
        internal virtual (Vector2 min, Vector2 max) Extent() => (offset, offset);
    }
}
