/*
 * Stand-in for the Unity engine: UnityEngine.GUIStyleState.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }
}
