/*
 * Stand-in for the Unity engine: UnityEngine.GUILayoutOption.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class GUILayoutOption
    {
    }
}
