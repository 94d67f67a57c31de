/*
 * Stand-in for the Unity engine: UnityEngine.GUILayoutOption — a layout option, which nothing
 * reads here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A size option for a layout control.</summary>
    public class GUILayoutOption
    {
    }
}
