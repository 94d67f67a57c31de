/*
 * Stand-in for the Unity engine: UnityEngine.Resources.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => default;
        public static Object[] FindObjectsOfTypeAll(Type t) => default;
    }
}
