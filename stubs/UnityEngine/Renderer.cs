/*
 * Stand-in for the Unity engine: UnityEngine.Renderer — draws nothing; holds its sorting, materials and
 * enabled flag as plain values, and gives the world box of what it would draw (its sprite's or mesh's
 * box through the transform).
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A renderer's settings; nothing is drawn.</summary>
    public class Renderer : Component
    {
        /// <summary>The order within the sorting layer.</summary>
        public int sortingOrder { get; set; }

        /// <summary>The sorting layer's id.</summary>
        public int sortingLayerID { get; set; }

        /// <summary>The sorting layer's name.</summary>
        public string sortingLayerName { get; set; } = "Default";

        /// <summary>Whether it would draw.</summary>
        public bool enabled { get; set; } = true;

        /// <summary>The materials.</summary>
        public Material[] sharedMaterials { get; set; } = new Material[0];

        /// <summary>The first material.</summary>
        public Material sharedMaterial
        {
            get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
            set
            {
                if (sharedMaterials.Length == 0) sharedMaterials = new[] { value };
                else sharedMaterials[0] = value;
            }
        }

        /// <summary>Nothing: no per-renderer properties are drawn.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock p) {  }

        /// <summary>Nothing: the block is left as it is.</summary>
        public void GetPropertyBlock(MaterialPropertyBlock p) {  }

        /// <summary>The world box around what it would draw (empty at the position when it has nothing).</summary>
        public Bounds bounds
        {
            get
            {
                var local = this switch
                {
                    SpriteRenderer sr when sr.sprite is not null => sr.sprite.bounds,
                    MeshRenderer when GetComponent<MeshFilter>()?.sharedMesh is { } mesh => mesh.bounds,
                    _ => new Bounds(new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f)),
                };
                return WorldBox(transform, local.min, local.max);
            }
        }

        /// <summary>The world box around a local box's eight corners.</summary>
        internal static Bounds WorldBox(Transform t, Vector3 min, Vector3 max)
        {
            var lo = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            var hi = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            for (var i = 0; i < 8; i++)
            {
                var p = t.TransformPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z));
                lo = new Vector3(Math.Min(lo.x, p.x), Math.Min(lo.y, p.y), Math.Min(lo.z, p.z));
                hi = new Vector3(Math.Max(hi.x, p.x), Math.Max(hi.y, p.y), Math.Max(hi.z, p.z));
            }
            return new Bounds(new Vector3((lo.x + hi.x) / 2f, (lo.y + hi.y) / 2f, (lo.z + hi.z) / 2f), new Vector3(hi.x - lo.x, hi.y - lo.y, hi.z - lo.z));
        }
    }
}
