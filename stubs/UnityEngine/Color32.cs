/*
 * Stand-in for the Unity engine: UnityEngine.Color32 — a colour of four bytes, laid out r, g, b, a
 * in memory as pixel data expects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A colour of byte channels, 0..255, in r, g, b, a order.</summary>
    public struct Color32
    {
        /// <summary>Red.</summary>
        public byte r;
        /// <summary>Green.</summary>
        public byte g;
        /// <summary>Blue.</summary>
        public byte b;
        /// <summary>Alpha.</summary>
        public byte a;
        /// <summary>Makes a colour from its channels.</summary>
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }
}
