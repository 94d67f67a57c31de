/*
 * Stand-in for the Unity engine: UnityEngine.Bounds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center { get => default; set { } }
        public Vector3 size { get => default; set { } }
        public Vector3 min { get => default; set { } }
        public Vector3 max { get => default; set { } }
        public Vector3 extents { get => default; set { } }
        public Bounds(Vector3 center, Vector3 size) {  }
        public bool Contains(Vector3 p) => default;
        public void Expand(float amount) {  }
    }
}
