/*
 * Stand-in for the Unity engine: UnityEngine.Quaternion — a rotation, made from Euler angles in
 * degrees (applied z, then x, then y) and applied to vectors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A rotation as a unit quaternion.</summary>
    public struct Quaternion
    {
        private float x, y, z, w;

        private Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        /// <summary>The rotation by z degrees about z, then x about x, then y about y.</summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            float hx = x * Mathf.Deg2Rad * 0.5f, hy = y * Mathf.Deg2Rad * 0.5f, hz = z * Mathf.Deg2Rad * 0.5f;
            var qx = new Quaternion((float)Math.Sin(hx), 0f, 0f, (float)Math.Cos(hx));
            var qy = new Quaternion(0f, (float)Math.Sin(hy), 0f, (float)Math.Cos(hy));
            var qz = new Quaternion(0f, 0f, (float)Math.Sin(hz), (float)Math.Cos(hz));
            return Times(qy, Times(qx, qz));
        }
        /// <summary>Rotates a vector.</summary>
        public static Vector3 operator *(Quaternion a, Vector3 b)
        {
            // v + 2w(q×v) + 2q×(q×v), with q the vector part.
            var q = new Vector3(a.x, a.y, a.z);
            Vector3 t = Vector3.Cross(q, b) * 2f;
            return b + t * a.w + Vector3.Cross(q, t);
        }
        /// <summary>The rotation that rotates nothing.</summary>
        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);
        /// <summary>The rotation by euler.z about z, then euler.x about x, then euler.y about y.</summary>
        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        /// <summary>The rotation b followed by the rotation a.</summary>
        private static Quaternion Times(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
    }
}
