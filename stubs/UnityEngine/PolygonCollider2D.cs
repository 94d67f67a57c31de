/*
 * Stand-in for the Unity engine: UnityEngine.PolygonCollider2D.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class PolygonCollider2D : Collider2D
    {
        public int pathCount { get; set; }
        public void SetPath(int index, Vector2[] points) {  }
        public Vector2[] GetPath(int index) => default;
    }
}
