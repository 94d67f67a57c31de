/*
 * Stand-in for the Unity engine: UnityEngine.GUI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public static class GUI
    {
        public static Matrix4x4 matrix { get; set; }
        public static void DragWindow() {  }
        public static void DrawTexture(Rect r, Texture t) {  }
        public static void Label(Rect r, string text, GUIStyle s) {  }
        public static GUISkin skin { get; set; }
        public static string tooltip { get; set; }
        public delegate void WindowFunction(int id);
    }
}
