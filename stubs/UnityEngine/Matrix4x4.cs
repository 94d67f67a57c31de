/*
 * Stand-in for the Unity engine: UnityEngine.Matrix4x4.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public struct Matrix4x4
    {
        public Vector3 MultiplyPoint3x4(Vector3 p) => default;
        public static Matrix4x4 Scale(Vector3 v) => default;
    }
}
