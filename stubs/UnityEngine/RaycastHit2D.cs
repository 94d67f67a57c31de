/*
 * Stand-in for the Unity engine: UnityEngine.RaycastHit2D.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Vector2 point { get => default; set { } }
        public Collider2D collider { get => default; set { } }
        public Vector2 normal { get => default; set { } }
        public float distance { get => default; set { } }
        public Vector2 centroid { get => default; set { } }
    }
}
