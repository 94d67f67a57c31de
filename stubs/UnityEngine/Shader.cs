/*
 * Stand-in for the Unity engine: UnityEngine.Shader — shaders by name and property ids by name.
 * Find hands out one shader per name; any name is found.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A shader, known by name.</summary>
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        /// <summary>The id of a property name: the same for the same name, different for different names.</summary>
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }
        /// <summary>The shader of that name, made on first asking.</summary>
        public static Shader Find(string name)
        {
            if (!found.TryGetValue(name, out Shader shader) || shader == null)
                found[name] = shader = new Shader { name = name };
            return shader;
        }
    }
}
