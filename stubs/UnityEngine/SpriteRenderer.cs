/*
 * Stand-in for the Unity engine: UnityEngine.SpriteRenderer — draws nothing; holds its sprite, colour,
 * flips and size as plain values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A sprite renderer's settings; nothing is drawn.</summary>
    public class SpriteRenderer : Renderer
    {
        /// <summary>The tint, white at first.</summary>
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public Sprite sprite { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public Vector2 size { get; set; }
    }
}
