/*
 * Stand-in for the Unity engine: UnityEngine.GUIContent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class GUIContent
    {
        public GUIContent(string text, string tooltip) {  }
    }
}
