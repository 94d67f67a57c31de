/*
 * Stand-in for the Unity engine: UnityEngine.Physics2D — no physics world: every cast hits nothing;
 * gravity is a plain value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>2D casts (that hit nothing here) and gravity.</summary>
    public static class Physics2D
    {
        /// <summary>The world's gravity.</summary>
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        /// <summary>No hit: a hit with no collider.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) => default;

        /// <summary>No hit: a hit with no collider.</summary>
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask) => default;

        /// <summary>No hits.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask) => new RaycastHit2D[0];

        /// <summary>Nothing to sync.</summary>
        public static void SyncTransforms() {  }
    }
}
