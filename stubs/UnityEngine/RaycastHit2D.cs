/*
 * Stand-in for the Unity engine: UnityEngine.RaycastHit2D — a cast's hit; the Physics2D stand-in only
 * gives empty ones (no collider).
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>What a cast hit; empty here.</summary>
    public struct RaycastHit2D
    {
        /// <summary>Where it hit.</summary>
        public Vector2 point { get; }

        /// <summary>The collider hit, or null.</summary>
        public Collider2D collider { get; }

        /// <summary>The surface's normal.</summary>
        public Vector2 normal { get; }

        /// <summary>How far the cast went.</summary>
        public float distance { get; }

        /// <summary>Where the cast shape's centre was at the hit.</summary>
        public Vector2 centroid { get; }
    }
}
