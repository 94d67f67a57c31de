/*
 * Stand-in for the Unity engine: UnityEngine.Material — a shader with property values by id (the
 * main texture is _MainTex and the colour _Color) and enabled keywords; copying a material copies
 * all of them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A shader with property values and keywords.</summary>
    public class Material : Object
    {
        private static readonly int MainTex = Shader.PropertyToID("_MainTex");
        private static readonly int ColorId = Shader.PropertyToID("_Color");
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();
        private readonly HashSet<string> keywords = new HashSet<string>();

        /// <summary>The _MainTex property.</summary>
        public Texture mainTexture { get => values.TryGetValue(MainTex, out object t) ? (Texture)t : null; set => values[MainTex] = value; }
        /// <summary>A material of the shader, with no values set.</summary>
        public Material(Shader shader) { this.shader = shader; }
        /// <summary>A copy of another material: name, shader, values and keywords.</summary>
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            values = new Dictionary<int, object>(source.values);
            keywords = new HashSet<string>(source.keywords);
        }
        /// <summary>The shader.</summary>
        public Shader shader { get; set; }
        /// <summary>The _Color property, white when unset.</summary>
        public Color color { get => values.TryGetValue(ColorId, out object c) ? (Color)c : Color.white; set => values[ColorId] = value; }
        /// <summary>Turns a shader keyword on.</summary>
        public void EnableKeyword(string k) => keywords.Add(k);
        /// <summary>Whether the material holds a value for the property.</summary>
        public bool HasProperty(int id) => values.ContainsKey(id);
        /// <summary>Whether a shader keyword is on.</summary>
        public bool IsKeywordEnabled(string k) => keywords.Contains(k);
        /// <summary>Sets a colour property by name.</summary>
        public void SetColor(string name, Color v) => values[Shader.PropertyToID(name)] = v;
    }
}
