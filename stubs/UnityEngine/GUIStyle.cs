/*
 * Stand-in for the Unity engine: UnityEngine.GUIStyle — a control's font size and normal-state
 * text colour; a style named by a string is a fresh default style.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>How a control looks.</summary>
    public class GUIStyle
    {
        /// <summary>A default style: font size 0 (the skin's) and a default normal state.</summary>
        internal GUIStyle() {  }
        /// <summary>A default style, standing for the skin's style of that name.</summary>
        public static implicit operator GUIStyle(string str) => new GUIStyle();
        /// <summary>A copy of another style, its normal state copied too.</summary>
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            normal = new GUIStyleState { textColor = other.normal.textColor };
        }
        /// <summary>The font size; 0 means the skin's.</summary>
        public int fontSize { get; set; }
        /// <summary>How the control looks when nothing is happening to it.</summary>
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }
}
