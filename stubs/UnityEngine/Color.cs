/*
 * Stand-in for the Unity engine: UnityEngine.Color — a float RGBA colour with Lerp, grayscale and
 * the conversion to bytes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A colour of float channels, normally 0..1.</summary>
    public struct Color
    {
        /// <summary>Makes a colour from its channels.</summary>
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        /// <summary>Opaque white.</summary>
        public static Color white => new Color(1f, 1f, 1f, 1f);
        /// <summary>Blue.</summary>
        public float b;
        /// <summary>Green.</summary>
        public float g;
        /// <summary>Red.</summary>
        public float r;
        /// <summary>Alpha.</summary>
        public float a;
        /// <summary>Makes an opaque colour.</summary>
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        /// <summary>Opaque black.</summary>
        public static Color black => new Color(0f, 0f, 0f, 1f);
        /// <summary>Each channel clamped to 0..1 and rounded to the nearest of 256 steps.</summary>
        public static implicit operator Color32(Color c)
            => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        /// <summary>Interpolates from a to b, with t clamped to 0..1.</summary>
        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
        /// <summary>The perceived brightness: 0.299 red, 0.587 green and 0.114 blue.</summary>
        public float grayscale => 0.299f * r + 0.587f * g + 0.114f * b;

        private static byte ToByte(float f) => (byte)Mathf.Round(Mathf.Clamp01(f) * 255f);
    }
}
