/*
 * Stand-in for the Unity engine: UnityEngine.Quaternion — a rotation, made from Euler angles in
 * degrees (applied z, then x, then y), applied to vectors, composed, inverted and read back as
 * Euler angles. Composition, Inverse and eulerAngles are there for the Transform stand-in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A rotation as a unit quaternion.</summary>
    public struct Quaternion
    {
        /// <summary>The vector part and the scalar part.</summary>
        public float x, y, z, w;
        /// <summary>Makes a quaternion from its parts.</summary>
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        /// <summary>The rotation by z degrees about z, then x about x, then y about y.</summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            float hx = x * Mathf.Deg2Rad * 0.5f, hy = y * Mathf.Deg2Rad * 0.5f, hz = z * Mathf.Deg2Rad * 0.5f;
            var qx = new Quaternion((float)Math.Sin(hx), 0f, 0f, (float)Math.Cos(hx));
            var qy = new Quaternion(0f, (float)Math.Sin(hy), 0f, (float)Math.Cos(hy));
            var qz = new Quaternion(0f, 0f, (float)Math.Sin(hz), (float)Math.Cos(hz));
            return qy * qx * qz;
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
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        /// <summary>The opposite rotation.</summary>
        public static Quaternion Inverse(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            return n > 0f ? new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n) : identity;
        }
        /// <summary>The Euler angles in degrees, each in 0..360, that Euler turns back into this rotation.</summary>
        public Vector3 eulerAngles
        {
            get
            {
                // The rotation matrix is Ry·Rx·Rz: its row 1, column 2 is -sin x, and the rest of
                // row 1 and column 2 give z and y while cos x is not zero.
                float m12 = 2f * (y * z - w * x);
                float ex, ey, ez;
                if (Math.Abs(m12) < 0.999999f)
                {
                    ex = (float)Math.Asin(-m12);
                    ey = (float)Math.Atan2(2f * (x * z + w * y), 1f - 2f * (x * x + y * y));
                    ez = (float)Math.Atan2(2f * (x * y + w * z), 1f - 2f * (x * x + z * z));
                }
                else
                {
                    // Gimbal lock: z is taken as 0 and y carries the whole turn about the vertical.
                    ex = m12 < 0f ? (float)Math.PI / 2f : -(float)Math.PI / 2f;
                    ey = (float)Math.Atan2(-2f * (x * z - w * y), 1f - 2f * (y * y + z * z));
                    ez = 0f;
                }
                return new Vector3(Wrap(ex * Mathf.Rad2Deg), Wrap(ey * Mathf.Rad2Deg), Wrap(ez * Mathf.Rad2Deg));
            }
        }

        private static float Wrap(float degrees) => Mathf.Repeat(degrees, 360f) % 360f;
    }
}
