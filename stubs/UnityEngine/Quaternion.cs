/*
 * Stand-in for the Unity engine: UnityEngine.Quaternion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public struct Quaternion
    {
        public static Quaternion Euler(float x, float y, float z) => default;
        public static Vector3 operator *(Quaternion a, Vector3 b) => default;
        public static Quaternion identity { get; set; }
        public static Quaternion Euler(Vector3 euler) => default;
    }
}
