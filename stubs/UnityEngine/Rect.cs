/*
 * Stand-in for the Unity engine: UnityEngine.Rect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public struct Rect
    {
        public Rect(float x, float y, float width, float height) {  }
        public float height { get => default; set { } }
        public float width { get => default; set { } }
        public float xMin { get => default; set { } }
        public float yMin { get => default; set { } }
        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) => default;
        public float x { get => default; set { } }
        public float xMax { get => default; set { } }
        public float y { get => default; set { } }
        public float yMax { get => default; set { } }
        public Vector2 center { get => default; set { } }
    }
}
