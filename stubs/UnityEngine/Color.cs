/*
 * Stand-in for the Unity engine: UnityEngine.Color.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public struct Color
    {
        public Color(float r, float g, float b, float a) {  }
        public static Color white { get; set; }
        public float b;
        public float g;
        public float r;
        public float a;
        public Color(float r, float g, float b) {  }
        public static Color black { get; set; }
        public static implicit operator Color32(Color c) => default;
        public static Color Lerp(Color a, Color b, float t) => default;
        public float grayscale { get => default; set { } }
    }
}
