/*
 * Stand-in for the Unity engine: UnityEngine.Vector3.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public struct Vector3
    {
        public float x;
        public Vector3(float x, float y, float z) {  }
        public float y;
        public float z;
        public static Vector3 operator +(Vector3 a, Vector3 b) => default;
        public static Vector3 operator -(Vector3 a, Vector3 b) => default;
        public static Vector3 operator *(Vector3 a, float d) => default;
        public static Vector3 zero { get; set; }
        public static Vector3 one { get; set; }
        public static Vector3 Scale(Vector3 a, Vector3 b) => default;
        public static Vector3 up { get; set; }
        public static bool operator !=(Vector3 a, Vector3 b) => default;
        public static bool operator ==(Vector3 a, Vector3 b) => default;
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => default;
        public Vector3 normalized { get => default; set { } }
        public float sqrMagnitude { get => default; set { } }
        public Vector3(float x, float y) {  }
        public static Vector3 operator /(Vector3 a, float d) => default;
        public static Vector3 Cross(Vector3 a, Vector3 b) => default;
        public static Vector3 operator -(Vector3 a) => default;
        public static float Distance(Vector3 a, Vector3 b) => default;
        public static float Dot(Vector3 a, Vector3 b) => default;
        public string ToString(string format) => default;
        public static Vector3 down { get; set; }
        public static Vector3 operator *(float d, Vector3 a) => default;
    }
}
