/*
 * Stand-in for the Unity engine: UnityEngine.Mathf.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public static class Mathf
    {
        public static float Max(float a, float b) => default;
        public static float Abs(float f) => default;
        public static float Clamp01(float value) => default;
        public static int RoundToInt(float f) => default;
        public static int Clamp(int value, int min, int max) => default;
        public static float Clamp(float value, float min, float max) => default;
        public static float Min(float a, float b) => default;
        public static int Max(int a, int b) => default;
        public static float Lerp(float a, float b, float t) => default;
        public static float Sin(float f) => default;
        public static float Cos(float f) => default;
        public static float Sqrt(float f) => default;
        public static float Atan2(float y, float x) => default;
        public static float Pow(float f, float p) => default;
        public const float Deg2Rad = default;
        public const float PI = default;
        public const float Rad2Deg = default;
        public static int CeilToInt(float f) => default;
        public static float InverseLerp(float a, float b, float value) => default;
        public static float Exp(float f) => default;
        public static float SmoothStep(float a, float b, float t) => default;
        public static bool Approximately(float a, float b) => default;
        public static int Min(int a, int b) => default;
        public static float Sign(float f) => default;
        public static int FloorToInt(float f) => default;
        public static float Log(float f) => default;
        public static float DeltaAngle(float a, float b) => default;
        public static float LerpUnclamped(float a, float b, float t) => default;
        public const float Epsilon = default;
        public static float Round(float f) => default;
        public static float Tan(float f) => default;
        public static float Ceil(float f) => default;
        public static float Floor(float f) => default;
        public static float Repeat(float t, float length) => default;
    }
}
