/*
 * Stand-in for the Unity engine: UnityEngine.GUIContent — a control's text and tooltip, held only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>What a control shows.</summary>
    public class GUIContent
    {
        private readonly string text, tooltip;

        /// <summary>Holds the text and the tooltip.</summary>
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }

        /// <summary>The text shown.</summary>
        internal string Text => text;
    }
}
