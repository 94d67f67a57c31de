/*
 * Stand-in for the Unity engine: UnityEngine.MaterialPropertyBlock — property values by id that a
 * renderer would draw with, held only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>Per-renderer property values.</summary>
    public class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();

        /// <summary>An empty block.</summary>
        public MaterialPropertyBlock() {  }
        /// <summary>Sets a float property.</summary>
        public void SetFloat(int id, float v) => values[id] = v;
        /// <summary>Sets a colour property.</summary>
        public void SetColor(int id, Color v) => values[id] = v;
    }
}
