/*
 * Stand-in for the Unity engine: UnityEngine.Vector3 — a 3D vector with the engine's arithmetic
 * and approximate equality.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A 3D vector of floats.</summary>
    public struct Vector3
    {
        /// <summary>The x component.</summary>
        public float x;
        /// <summary>Makes a vector from its components.</summary>
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        /// <summary>The y component.</summary>
        public float y;
        /// <summary>The z component.</summary>
        public float z;
        /// <summary>Adds component by component.</summary>
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        /// <summary>Subtracts component by component.</summary>
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        /// <summary>Scales a vector.</summary>
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        /// <summary>(0, 0, 0).</summary>
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        /// <summary>(1, 1, 1).</summary>
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        /// <summary>Multiplies component by component.</summary>
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        /// <summary>(0, 1, 0).</summary>
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        /// <summary>Not approximately equal.</summary>
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        /// <summary>Approximately equal: the squared distance is below 1e-10.</summary>
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 9.99999944E-11f;
        /// <summary>Interpolates from a to b, with t clamped to 0..1.</summary>
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }
        /// <summary>This vector with length 1, or zero when it is too short to have a direction.</summary>
        public Vector3 normalized
        {
            get
            {
                float m = (float)Math.Sqrt(sqrMagnitude);
                return m > 1E-05f ? this / m : zero;
            }
        }
        /// <summary>The squared length.</summary>
        public float sqrMagnitude => x * x + y * y + z * z;
        /// <summary>Makes a vector with z at 0.</summary>
        public Vector3(float x, float y) { this.x = x; this.y = y; z = 0f; }
        /// <summary>Divides each component.</summary>
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        /// <summary>The cross product.</summary>
        public static Vector3 Cross(Vector3 a, Vector3 b)
            => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        /// <summary>Negates each component.</summary>
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        /// <summary>The distance between two points.</summary>
        public static float Distance(Vector3 a, Vector3 b) => (float)Math.Sqrt((a - b).sqrMagnitude);
        /// <summary>The dot product.</summary>
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        /// <summary>"(x, y, z)" with each component in the given numeric format, invariant culture.</summary>
        public string ToString(string format)
        {
            var c = System.Globalization.CultureInfo.InvariantCulture;
            return $"({x.ToString(format, c)}, {y.ToString(format, c)}, {z.ToString(format, c)})";
        }
        /// <summary>"(x, y, z)" with two decimals, as the engine writes it in logs.</summary>
        public override string ToString() => ToString("F2");
        /// <summary>(0, -1, 0).</summary>
        public static Vector3 down => new Vector3(0f, -1f, 0f);
        /// <summary>Scales a vector.</summary>
        public static Vector3 operator *(float d, Vector3 a) => a * d;
    }
}
