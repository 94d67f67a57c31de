/*
 * Stand-in for the Unity engine: UnityEngine.GUISkin — the styles controls are drawn with; its
 * label style exists from the start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A set of control styles.</summary>
    public class GUISkin
    {
        /// <summary>The style of labels.</summary>
        public GUIStyle label { get; set; } = new GUIStyle();
    }
}
