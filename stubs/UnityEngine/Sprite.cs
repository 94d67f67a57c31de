/*
 * Stand-in for the Unity engine: UnityEngine.Sprite.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class Sprite : Object
    {
        public Bounds bounds { get; set; }
        public Texture2D texture { get; set; }
        public Vector2 pivot { get; set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) => default;
        public Rect textureRect { get; set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => default;
        public float pixelsPerUnit { get; set; }
        public Rect rect { get; set; }
        public int GetPhysicsShape(int shapeIdx, List<Vector2> physicsShape) => default;
        public int GetPhysicsShapeCount() => default;
        public Vector2[] vertices { get; set; }
    }
}
