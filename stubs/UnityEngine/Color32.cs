/*
 * Stand-in for the Unity engine: UnityEngine.Color32.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public struct Color32
    {
        public byte a;
        public Color32(byte r, byte g, byte b, byte a) {  }
        public byte b;
        public byte g;
        public byte r;
    }
}
