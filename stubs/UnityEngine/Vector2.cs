/*
 * Stand-in for the Unity engine: UnityEngine.Vector2 — a 2D vector with the engine's arithmetic,
 * approximate equality and conversions to and from Vector3.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A 2D vector of floats.</summary>
    public struct Vector2
    {
        /// <summary>The y component.</summary>
        public float y;
        /// <summary>The x component.</summary>
        public float x;
        /// <summary>Makes a vector from its components.</summary>
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        /// <summary>Scales a vector.</summary>
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        /// <summary>Drops the z component.</summary>
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        /// <summary>(0, 0).</summary>
        public static Vector2 zero => new Vector2(0f, 0f);
        /// <summary>Adds component by component.</summary>
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        /// <summary>Subtracts component by component.</summary>
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        /// <summary>Adds a zero z component.</summary>
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        /// <summary>This vector with length 1, or zero when it is too short to have a direction.</summary>
        public Vector2 normalized
        {
            get
            {
                float m = magnitude;
                return m > 1E-05f ? this / m : zero;
            }
        }
        /// <summary>The squared length.</summary>
        public float sqrMagnitude => x * x + y * y;
        /// <summary>The length.</summary>
        public float magnitude => (float)Math.Sqrt(x * x + y * y);
        /// <summary>(0, -1).</summary>
        public static Vector2 down => new Vector2(0f, -1f);
        /// <summary>(1, 1).</summary>
        public static Vector2 one => new Vector2(1f, 1f);
        /// <summary>(1, 0).</summary>
        public static Vector2 right => new Vector2(1f, 0f);
        /// <summary>(0, 1).</summary>
        public static Vector2 up => new Vector2(0f, 1f);
        /// <summary>Interpolates from a to b, with t clamped to 0..1.</summary>
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }
        /// <summary>The dot product.</summary>
        public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
        /// <summary>The larger of each component.</summary>
        public static Vector2 Max(Vector2 a, Vector2 b) => new Vector2(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
        /// <summary>(-1, 0).</summary>
        public static Vector2 left => new Vector2(-1f, 0f);
        /// <summary>Divides each component.</summary>
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        /// <summary>The smaller of each component.</summary>
        public static Vector2 Min(Vector2 a, Vector2 b) => new Vector2(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
        /// <summary>Not approximately equal.</summary>
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        /// <summary>Approximately equal: the squared distance is below 1e-10.</summary>
        public static bool operator ==(Vector2 a, Vector2 b) => (a - b).sqrMagnitude < 9.99999944E-11f;
        /// <summary>The distance between two points.</summary>
        public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
        /// <summary>Negates each component.</summary>
        public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
        /// <summary>Reflects a direction off the surface with normal n.</summary>
        public static Vector2 Reflect(Vector2 v, Vector2 n) => v - n * (2f * Dot(n, v));
        /// <summary>The angle in degrees from a to b, positive counter-clockwise, in -180..180.</summary>
        public static float SignedAngle(Vector2 a, Vector2 b)
        {
            float den = (float)Math.Sqrt(a.sqrMagnitude * b.sqrMagnitude);
            if (den < 1E-15f) return 0f;
            float angle = (float)Math.Acos(Mathf.Clamp(Dot(a, b) / den, -1f, 1f)) * Mathf.Rad2Deg;
            return a.x * b.y - a.y * b.x < 0f ? -angle : angle;
        }
        /// <summary>"(x, y)" with two decimals, as the engine writes it in logs.</summary>
        public override string ToString() => $"({x.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)}, {y.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)})";
    }
}
