/*
 * Stand-in for the Unity engine: UnityEngine.Vector2.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public struct Vector2
    {
        public float y;
        public float x;
        public Vector2(float x, float y) {  }
        public static Vector2 operator *(Vector2 a, float d) => default;
        public static implicit operator Vector2(Vector3 v) => default;
        public static Vector2 zero { get; set; }
        public static Vector2 operator +(Vector2 a, Vector2 b) => default;
        public static Vector2 operator -(Vector2 a, Vector2 b) => default;
        public static implicit operator Vector3(Vector2 v) => default;
        public Vector2 normalized { get => default; set { } }
        public float sqrMagnitude { get => default; set { } }
        public float magnitude { get => default; set { } }
        public static Vector2 down { get; set; }
        public static Vector2 one { get; set; }
        public static Vector2 right { get; set; }
        public static Vector2 up { get; set; }
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => default;
        public static float Dot(Vector2 a, Vector2 b) => default;
        public static Vector2 Max(Vector2 a, Vector2 b) => default;
        public static Vector2 left { get; set; }
        public static Vector2 operator /(Vector2 a, float d) => default;
        public static Vector2 Min(Vector2 a, Vector2 b) => default;
        public static bool operator !=(Vector2 a, Vector2 b) => default;
        public static bool operator ==(Vector2 a, Vector2 b) => default;
        public static float Distance(Vector2 a, Vector2 b) => default;
        public static Vector2 operator -(Vector2 a) => default;
        public static Vector2 Reflect(Vector2 v, Vector2 n) => default;
        public static float SignedAngle(Vector2 a, Vector2 b) => default;
    }
}
