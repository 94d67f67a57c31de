/*
 * Stand-in for the Unity engine: UnityEngine.Resources — finds every live object of a type (assets,
 * GameObjects and components, active or not).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace UnityEngine
{
    /// <summary>Lookups over all loaded objects.</summary>
    public static class Resources
    {
        /// <summary>Every live object of the type.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.Values.OfType<T>().ToArray();

        /// <summary>Every live object of the type.</summary>
        public static Object[] FindObjectsOfTypeAll(Type t) => Object.Live.Values.Where(t.IsInstanceOfType).ToArray();
    }
}
