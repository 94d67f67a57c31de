/*
 * Stand-in for the Unity engine: UnityEngine.GUILayout — automatic-layout GUI calls that draw
 * nothing and, with no user input, hand back the values they were given: toggles their value,
 * fields their text, sliders their value, buttons false, windows their rect and scroll views their
 * position. A window still runs its function, as the engine does each GUI pass. A toggle or button
 * whose text the host clicked (Engine.Click) flips or reads true during the next frame step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>Automatic-layout GUI controls.</summary>
    public static class GUILayout
    {
        private static HashSet<string> clicking = new HashSet<string>();
        private static HashSet<string> clicked = new HashSet<string>();

        /// <summary>Clicks the controls showing this text in the next frame.</summary>
        internal static void Click(string text) => clicking.Add(text);

        /// <summary>Starts a frame: the texts clicked since the last one are clicked, the others not.</summary>
        internal static void NextFrame()
        {
            clicked = clicking;
            clicking = new HashSet<string>();
        }

        /// <summary>Nothing clicked.</summary>
        internal static void Reset()
        {
            clicking.Clear();
            clicked.Clear();
        }

        /// <summary>A fixed-width option.</summary>
        public static GUILayoutOption Width(float w) => new GUILayoutOption();
        /// <summary>Starts a row; draws nothing.</summary>
        public static void BeginHorizontal(params GUILayoutOption[] options) {  }
        /// <summary>Ends a row.</summary>
        public static void EndHorizontal() {  }
        /// <summary>Draws nothing.</summary>
        public static void Label(string text, params GUILayoutOption[] options) {  }
        /// <summary>The value, flipped if the host clicked the text.</summary>
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) => value != clicked.Contains(text);
        /// <summary>Whether the host clicked the text.</summary>
        public static bool Button(string text, params GUILayoutOption[] options) => clicked.Contains(text);
        /// <summary>A fixed-height option.</summary>
        public static GUILayoutOption Height(float h) => new GUILayoutOption();
        /// <summary>The text unchanged: nobody types.</summary>
        public static string TextField(string text, params GUILayoutOption[] options) => text;
        /// <summary>The position unchanged: nobody scrolls.</summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        /// <summary>Whether the host clicked the content's text.</summary>
        public static bool Button(GUIContent content, params GUILayoutOption[] options) => clicked.Contains(content.Text);
        /// <summary>Ends a scroll view.</summary>
        public static void EndScrollView() {  }
        /// <summary>The value unchanged: nobody drags.</summary>
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) => value;
        /// <summary>Draws nothing.</summary>
        public static void Label(GUIContent content, params GUILayoutOption[] options) {  }
        /// <summary>The value, flipped if the host clicked the text.</summary>
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => value != clicked.Contains(text);
        /// <summary>Keeps the title, runs the window's function with its id and returns the rect unchanged: nobody drags.</summary>
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
        {
            GUI.Labels.Add(text);
            func(id);
            return screenRect;
        }
    }
}
