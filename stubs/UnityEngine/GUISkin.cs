/*
 * Stand-in for the Unity engine: UnityEngine.GUISkin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class GUISkin
    {
        public GUIStyle label { get; set; }
    }
}
