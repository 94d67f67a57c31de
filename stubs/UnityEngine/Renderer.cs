/*
 * Stand-in for the Unity engine: UnityEngine.Renderer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class Renderer : Component
    {
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public Material sharedMaterial { get; set; }
        public bool enabled { get; set; }
        public Material[] sharedMaterials { get; set; }
        public string sortingLayerName { get; set; }
        public void SetPropertyBlock(MaterialPropertyBlock p) {  }
        public void GetPropertyBlock(MaterialPropertyBlock p) {  }
        public Bounds bounds { get; set; }
    }
}
