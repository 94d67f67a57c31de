/*
 * Stand-in for the Unity engine: UnityEngine.ScriptableObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }
}
