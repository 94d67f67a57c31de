/*
 * Stand-in for the Unity engine: UnityEngine.GUILayout — automatic-layout GUI calls that draw
 * nothing and, with no user input, hand back the values they were given: toggles their value,
 * fields their text, sliders their value, buttons false, windows their rect and scroll views their
 * position. A window still runs its function, as the engine does each GUI pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>Automatic-layout GUI controls.</summary>
    public static class GUILayout
    {
        /// <summary>A fixed-width option.</summary>
        public static GUILayoutOption Width(float w) => new GUILayoutOption();
        /// <summary>Starts a row; draws nothing.</summary>
        public static void BeginHorizontal(params GUILayoutOption[] options) {  }
        /// <summary>Ends a row.</summary>
        public static void EndHorizontal() {  }
        /// <summary>Draws nothing.</summary>
        public static void Label(string text, params GUILayoutOption[] options) {  }
        /// <summary>The value unchanged: nobody clicks.</summary>
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) => value;
        /// <summary>False: nobody clicks.</summary>
        public static bool Button(string text, params GUILayoutOption[] options) => false;
        /// <summary>A fixed-height option.</summary>
        public static GUILayoutOption Height(float h) => new GUILayoutOption();
        /// <summary>The text unchanged: nobody types.</summary>
        public static string TextField(string text, params GUILayoutOption[] options) => text;
        /// <summary>The position unchanged: nobody scrolls.</summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        /// <summary>False: nobody clicks.</summary>
        public static bool Button(GUIContent content, params GUILayoutOption[] options) => false;
        /// <summary>Ends a scroll view.</summary>
        public static void EndScrollView() {  }
        /// <summary>The value unchanged: nobody drags.</summary>
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) => value;
        /// <summary>Draws nothing.</summary>
        public static void Label(GUIContent content, params GUILayoutOption[] options) {  }
        /// <summary>The value unchanged: nobody clicks.</summary>
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => value;
        /// <summary>Runs the window's function with its id and returns the rect unchanged: nobody drags.</summary>
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
        {
            func(id);
            return screenRect;
        }
    }
}
