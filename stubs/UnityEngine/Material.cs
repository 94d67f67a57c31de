/*
 * Stand-in for the Unity engine: UnityEngine.Material.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class Material : Object
    {
        public Texture mainTexture { get; set; }
        public Material(Shader shader) {  }
        public Material(Material source) {  }
        public Shader shader { get; set; }
        public Color color { get; set; }
        public void EnableKeyword(string k) {  }
        public bool HasProperty(int id) => default;
        public bool IsKeywordEnabled(string k) => default;
        public void SetColor(string name, Color v) {  }
    }
}
