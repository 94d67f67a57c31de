/*
 * Stand-in for the Unity engine: UnityEngine.GUIStyle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class GUIStyle
    {
        public static implicit operator GUIStyle(string str) => default;
        public GUIStyle(GUIStyle other) {  }
        public int fontSize { get; set; }
        public GUIStyleState normal { get; set; }
    }
}
