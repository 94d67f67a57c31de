/*
 * Stand-in for the Unity engine: UnityEngine.Sprite — a rectangle of a texture with a pivot and a
 * scale in pixels per unit, from which its local bounds and its four corner vertices follow. No
 * physics outlines are generated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A picture cut from a texture.</summary>
    public class Sprite : Object
    {
        /// <summary>The local box in units, around the pivot at the origin.</summary>
        public Bounds bounds
        {
            get
            {
                var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                var centre = new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit, 0f);
                return new Bounds(centre, size);
            }
        }
        /// <summary>The texture drawn from.</summary>
        public Texture2D texture { get; private set; }
        /// <summary>The pivot in pixels from the rect's minimum corner.</summary>
        public Vector2 pivot { get; private set; }
        /// <summary>A sprite of the texture's rect; pivot is a fraction of the rect's size.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
            => new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
            };
        /// <summary>Where the sprite lies in its texture, in pixels.</summary>
        public Rect textureRect => rect;
        /// <summary>A sprite of the texture's rect; pivot is a fraction of the rect's size.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
            => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.FullRect);
        /// <summary>Texture pixels per world unit.</summary>
        public float pixelsPerUnit { get; private set; }
        /// <summary>The sprite's rectangle in its texture, in pixels.</summary>
        public Rect rect { get; private set; }
        /// <summary>Clears the list: there are no physics shapes.</summary>
        public int GetPhysicsShape(int shapeIdx, List<Vector2> physicsShape)
        {
            physicsShape.Clear();
            return 0;
        }
        /// <summary>The number of physics shapes: none are generated.</summary>
        public int GetPhysicsShapeCount() => 0;
        /// <summary>The rectangle's four corners in local units, counter-clockwise from the bottom left.</summary>
        public Vector2[] vertices
        {
            get
            {
                Bounds b = bounds;
                return new[] { new Vector2(b.min.x, b.min.y), new Vector2(b.max.x, b.min.y), new Vector2(b.max.x, b.max.y), new Vector2(b.min.x, b.max.y) };
            }
        }
    }
}
