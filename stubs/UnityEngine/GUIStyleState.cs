/*
 * Stand-in for the Unity engine: UnityEngine.GUIStyleState — the text colour of a style's state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>How a control looks in one state.</summary>
    public class GUIStyleState
    {
        /// <summary>The text colour.</summary>
        public Color textColor { get; set; }
    }
}
