/*
 * Stand-in for the Unity engine: UnityEngine.Matrix4x4 — a 4x4 transform matrix (row, column
 * fields) that scales, multiplies, inverts and transforms points. identity, TRS, multiplication
 * and inverse are there for the Transform and GUI stand-ins.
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
        public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;

        /// <summary>Transforms a point by the first three rows, ignoring projection.</summary>
        public Vector3 MultiplyPoint3x4(Vector3 p) => new Vector3(
            m00 * p.x + m01 * p.y + m02 * p.z + m03,
            m10 * p.x + m11 * p.y + m12 * p.z + m13,
            m20 * p.x + m21 * p.y + m22 * p.z + m23);
        /// <summary>A matrix that scales by v.</summary>
        public static Matrix4x4 Scale(Vector3 v) => new Matrix4x4 { m00 = v.x, m11 = v.y, m22 = v.z, m33 = 1f };
        /// <summary>The matrix that changes nothing.</summary>
        public static Matrix4x4 identity => Scale(Vector3.one);
        /// <summary>Scales by s, then rotates by q, then moves by pos.</summary>
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            float x = q.x, y = q.y, z = q.z, w = q.w;
            return new Matrix4x4
            {
                m00 = (1f - 2f * (y * y + z * z)) * s.x, m01 = 2f * (x * y - w * z) * s.y, m02 = 2f * (x * z + w * y) * s.z, m03 = pos.x,
                m10 = 2f * (x * y + w * z) * s.x, m11 = (1f - 2f * (x * x + z * z)) * s.y, m12 = 2f * (y * z - w * x) * s.z, m13 = pos.y,
                m20 = 2f * (x * z - w * y) * s.x, m21 = 2f * (y * z + w * x) * s.y, m22 = (1f - 2f * (x * x + y * y)) * s.z, m23 = pos.z,
                m33 = 1f,
            };
        }
        /// <summary>The matrix product: b applied first, then a.</summary>
        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            float[] l = a.ToArray(), r = b.ToArray(), o = new float[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        o[i * 4 + j] += l[i * 4 + k] * r[k * 4 + j];
            return FromArray(o);
        }
        /// <summary>The inverse, or the zero matrix when there is none.</summary>
        public Matrix4x4 inverse
        {
            get
            {
                // Gauss-Jordan elimination with partial pivoting, on doubles.
                float[] f = ToArray();
                var m = new double[4, 8];
                for (int i = 0; i < 4; i++)
                {
                    for (int j = 0; j < 4; j++) m[i, j] = f[i * 4 + j];
                    m[i, 4 + i] = 1;
                }
                for (int c = 0; c < 4; c++)
                {
                    int p = c;
                    for (int r = c + 1; r < 4; r++) if (Math.Abs(m[r, c]) > Math.Abs(m[p, c])) p = r;
                    if (Math.Abs(m[p, c]) < 1e-12) return default;
                    for (int j = 0; j < 8; j++) (m[c, j], m[p, j]) = (m[p, j], m[c, j]);
                    double d = m[c, c];
                    for (int j = 0; j < 8; j++) m[c, j] /= d;
                    for (int r = 0; r < 4; r++)
                    {
                        if (r == c || m[r, c] == 0) continue;
                        double k = m[r, c];
                        for (int j = 0; j < 8; j++) m[r, j] -= k * m[c, j];
                    }
                }
                var o = new float[16];
                for (int i = 0; i < 4; i++)
                    for (int j = 0; j < 4; j++) o[i * 4 + j] = (float)m[i, 4 + j];
                return FromArray(o);
            }
        }

        private float[] ToArray() => new[] { m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33 };

        private static Matrix4x4 FromArray(float[] o) => new Matrix4x4
        {
            m00 = o[0], m01 = o[1], m02 = o[2], m03 = o[3],
            m10 = o[4], m11 = o[5], m12 = o[6], m13 = o[7],
            m20 = o[8], m21 = o[9], m22 = o[10], m23 = o[11],
            m30 = o[12], m31 = o[13], m32 = o[14], m33 = o[15],
        };
    }
}
