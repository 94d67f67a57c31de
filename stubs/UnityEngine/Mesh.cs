/*
 * Stand-in for the Unity engine: UnityEngine.Mesh — vertex, UV, colour and triangle arrays, handed
 * out and taken in as copies, with bounds recalculated from the vertices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A mesh's arrays and bounds.</summary>
    public class Mesh : Object
    {
        private int[] m_triangles = Array.Empty<int>();
        private Vector2[] m_uv = Array.Empty<Vector2>();
        private Vector3[] m_vertices = Array.Empty<Vector3>();
        private Color32[] m_colors32 = Array.Empty<Color32>();

        /// <summary>Vertex indices, three per triangle; a copy.</summary>
        public int[] triangles { get => (int[])m_triangles.Clone(); set => m_triangles = Copy(value); }
        /// <summary>Texture coordinates per vertex; a copy.</summary>
        public Vector2[] uv { get => (Vector2[])m_uv.Clone(); set => m_uv = Copy(value); }
        /// <summary>Vertex positions; a copy.</summary>
        public Vector3[] vertices { get => (Vector3[])m_vertices.Clone(); set => m_vertices = Copy(value); }
        /// <summary>Vertex colours; a copy.</summary>
        public Color32[] colors32 { get => (Color32[])m_colors32.Clone(); set => m_colors32 = Copy(value); }
        /// <summary>An empty mesh.</summary>
        public Mesh() {  }
        /// <summary>The number of vertices.</summary>
        public int vertexCount => m_vertices.Length;
        /// <summary>Empties every array.</summary>
        public void Clear()
        {
            m_triangles = Array.Empty<int>();
            m_uv = Array.Empty<Vector2>();
            m_vertices = Array.Empty<Vector3>();
            m_colors32 = Array.Empty<Color32>();
        }
        /// <summary>Sets bounds to the box around the vertices.</summary>
        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0) { bounds = default; return; }
            Vector3 lo = m_vertices[0], hi = m_vertices[0];
            foreach (Vector3 v in m_vertices)
            {
                lo = new Vector3(Math.Min(lo.x, v.x), Math.Min(lo.y, v.y), Math.Min(lo.z, v.z));
                hi = new Vector3(Math.Max(hi.x, v.x), Math.Max(hi.y, v.y), Math.Max(hi.z, v.z));
            }
            bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
        }
        /// <summary>The local box around the vertices, as last recalculated or set.</summary>
        public Bounds bounds { get; set; }

        private static T[] Copy<T>(T[] a) => a == null ? Array.Empty<T>() : (T[])a.Clone();
    }
}
