/*
 * Stand-in for the Unity engine: UnityEngine.Matrix4x4 — a 4x4 transform matrix (row, column
 * elements) that scales and transforms points. Its elements are internal, for other stand-ins to
 * fill.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A 4x4 matrix; mRC is row R, column C, and points are columns multiplied on the right.</summary>
    public struct Matrix4x4
    {
        /// <summary>The elements by row and column.</summary>
        internal float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;

        /// <summary>Transforms a point by the first three rows, ignoring projection.</summary>
        public Vector3 MultiplyPoint3x4(Vector3 p) => new Vector3(
            m00 * p.x + m01 * p.y + m02 * p.z + m03,
            m10 * p.x + m11 * p.y + m12 * p.z + m13,
            m20 * p.x + m21 * p.y + m22 * p.z + m23);
        /// <summary>A matrix that scales by v.</summary>
        public static Matrix4x4 Scale(Vector3 v) => new Matrix4x4 { m00 = v.x, m11 = v.y, m22 = v.z, m33 = 1f };
    }
}
