/*
 * Stand-in for the Unity engine: UnityEngine.GUI — immediate-mode GUI calls that draw nothing,
 * with a settable GUI matrix, a skin whose label style exists, and no tooltip (nothing is hovered).
 * The texts of the labels and window titles drawn in a GUI pass are kept for the host (Engine.Labels).
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>Immediate-mode GUI state and drawing calls.</summary>
    public static class GUI
    {
        /// <summary>The transform applied to GUI drawing; identity to begin with.</summary>
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.Scale(Vector3.one);
        /// <summary>Would let the window be dragged; there is no mouse here.</summary>
        public static void DragWindow() {  }
        /// <summary>Draws nothing.</summary>
        public static void DrawTexture(Rect r, Texture t) {  }
        /// <summary>Draws nothing; keeps the text.</summary>
        public static void Label(Rect r, string text, GUIStyle s) => Labels.Add(text);
        /// <summary>The texts of the labels and window titles drawn in this GUI pass.</summary>
        internal static readonly List<string> Labels = new List<string>();
        /// <summary>The styles controls are drawn with.</summary>
        public static GUISkin skin { get; set; } = new GUISkin();
        /// <summary>The tooltip of the control under the mouse: none here.</summary>
        public static string tooltip { get; set; } = "";
        /// <summary>Draws a window's contents.</summary>
        public delegate void WindowFunction(int id);
    }
}
