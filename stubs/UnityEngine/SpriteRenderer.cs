/*
 * Stand-in for the Unity engine: UnityEngine.SpriteRenderer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; }
        public Sprite sprite { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public Vector2 size { get; set; }
    }
}
