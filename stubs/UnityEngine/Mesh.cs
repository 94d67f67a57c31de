/*
 * Stand-in for the Unity engine: UnityEngine.Mesh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class Mesh : Object
    {
        public int[] triangles { get; set; }
        public Vector2[] uv { get; set; }
        public Vector3[] vertices { get; set; }
        public Color32[] colors32 { get; set; }
        public Mesh() {  }
        public int vertexCount { get; set; }
        public void Clear() {  }
        public void RecalculateBounds() {  }
        public Bounds bounds { get; set; }
    }
}
