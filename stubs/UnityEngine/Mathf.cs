/*
 * Stand-in for the Unity engine: UnityEngine.Mathf — the engine's float math, with its rules for
 * rounding (to even), Sign (zero counts as positive), clamped Lerp and approximate comparison.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>Float math helpers.</summary>
    public static class Mathf
    {
        /// <summary>The larger value.</summary>
        public static float Max(float a, float b) => a > b ? a : b;
        /// <summary>The absolute value.</summary>
        public static float Abs(float f) => Math.Abs(f);
        /// <summary>The value clamped to 0..1.</summary>
        public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;
        /// <summary>The nearest int, halves to the even one.</summary>
        public static int RoundToInt(float f) => (int)Math.Round(f);
        /// <summary>The value clamped to min..max.</summary>
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        /// <summary>The value clamped to min..max.</summary>
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        /// <summary>The smaller value.</summary>
        public static float Min(float a, float b) => a < b ? a : b;
        /// <summary>The larger value.</summary>
        public static int Max(int a, int b) => a > b ? a : b;
        /// <summary>Interpolates from a to b, with t clamped to 0..1.</summary>
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        /// <summary>The sine of an angle in radians.</summary>
        public static float Sin(float f) => (float)Math.Sin(f);
        /// <summary>The cosine of an angle in radians.</summary>
        public static float Cos(float f) => (float)Math.Cos(f);
        /// <summary>The square root.</summary>
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        /// <summary>The angle in radians of the point (x, y).</summary>
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        /// <summary>f raised to the power p.</summary>
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        /// <summary>Degrees to radians.</summary>
        public const float Deg2Rad = (float)(Math.PI * 2.0 / 360.0);
        /// <summary>Pi.</summary>
        public const float PI = (float)Math.PI;
        /// <summary>Radians to degrees.</summary>
        public const float Rad2Deg = (float)(360.0 / (Math.PI * 2.0));
        /// <summary>The smallest int not below f.</summary>
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        /// <summary>Where value lies between a and b, clamped to 0..1; 0 when a equals b.</summary>
        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;
        /// <summary>e raised to the power f.</summary>
        public static float Exp(float f) => (float)Math.Exp(f);
        /// <summary>Interpolates from a to b with smoothing at both ends, t clamped to 0..1.</summary>
        public static float SmoothStep(float a, float b, float t)
        {
            t = Clamp01(t);
            t = -2f * t * t * t + 3f * t * t;
            return b * t + a * (1f - t);
        }
        /// <summary>Whether two floats are equal within a millionth of the larger one (or a few smallest steps near zero).</summary>
        public static bool Approximately(float a, float b) => Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), Epsilon * 8f);
        /// <summary>The smaller value.</summary>
        public static int Min(int a, int b) => a < b ? a : b;
        /// <summary>1 for zero and above, -1 below.</summary>
        public static float Sign(float f) => f >= 0f ? 1f : -1f;
        /// <summary>The largest int not above f.</summary>
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        /// <summary>The natural logarithm.</summary>
        public static float Log(float f) => (float)Math.Log(f);
        /// <summary>The shortest difference from angle a to angle b in degrees, in -180..180.</summary>
        public static float DeltaAngle(float a, float b)
        {
            float d = Repeat(b - a, 360f);
            return d > 180f ? d - 360f : d;
        }
        /// <summary>Interpolates or extrapolates from a to b, t unclamped.</summary>
        public static float LerpUnclamped(float a, float b, float t) => a + (b - a) * t;
        /// <summary>The smallest positive float.</summary>
        public const float Epsilon = float.Epsilon;
        /// <summary>The nearest whole number, halves to the even one.</summary>
        public static float Round(float f) => (float)Math.Round(f);
        /// <summary>The tangent of an angle in radians.</summary>
        public static float Tan(float f) => (float)Math.Tan(f);
        /// <summary>The smallest whole number not below f.</summary>
        public static float Ceil(float f) => (float)Math.Ceiling(f);
        /// <summary>The largest whole number not above f.</summary>
        public static float Floor(float f) => (float)Math.Floor(f);
        /// <summary>t wrapped into 0..length.</summary>
        public static float Repeat(float t, float length) => Clamp(t - Floor(t / length) * length, 0f, length);
    }
}
