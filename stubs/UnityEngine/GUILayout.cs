/*
 * Stand-in for the Unity engine: UnityEngine.GUILayout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public static class GUILayout
    {
        public static GUILayoutOption Width(float w) => default;
        public static void BeginHorizontal(params GUILayoutOption[] options) {  }
        public static void EndHorizontal() {  }
        public static void Label(string text, params GUILayoutOption[] options) {  }
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) => default;
        public static bool Button(string text, params GUILayoutOption[] options) => default;
        public static GUILayoutOption Height(float h) => default;
        public static string TextField(string text, params GUILayoutOption[] options) => default;
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => default;
        public static bool Button(GUIContent content, params GUILayoutOption[] options) => default;
        public static void EndScrollView() {  }
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) => default;
        public static void Label(GUIContent content, params GUILayoutOption[] options) {  }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => default;
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options) => default;
    }
}
