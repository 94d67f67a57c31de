/*
 * Stand-in for the Unity engine: UnityEngine.PolygonCollider2D — a shape of closed paths of local points.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace UnityEngine
{
    /// <summary>A polygon collider holding its paths; nothing collides.</summary>
    public class PolygonCollider2D : Collider2D
    {
        private Vector2[][] paths = new Vector2[0][];

        /// <summary>How many paths; setting it adds empty paths or drops the last ones.</summary>
        public int pathCount
        {
            get => paths.Length;
            set
            {
                var old = paths;
                paths = new Vector2[value][];
                for (var i = 0; i < value; i++) paths[i] = i < old.Length ? old[i] : new Vector2[0];
            }
        }

        /// <summary>Sets the path at the index to a copy of the points.</summary>
        public void SetPath(int index, Vector2[] points) => paths[index] = (Vector2[])points.Clone();

        /// <summary>A copy of the path at the index.</summary>
        public Vector2[] GetPath(int index) => (Vector2[])paths[index].Clone();

        internal override (Vector2 min, Vector2 max) Extent()
        {
            var all = paths.SelectMany(p => p).ToList();
            if (all.Count == 0) return base.Extent();
            var o = offset;
            return (new Vector2(all.Min(p => p.x) + o.x, all.Min(p => p.y) + o.y), new Vector2(all.Max(p => p.x) + o.x, all.Max(p => p.y) + o.y));
        }
    }
}
