/*
 * Stand-in for the Unity engine: UnityEngine.Rect — a rectangle by corner and size, with its edges
 * and centre readable and settable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A rectangle: position of the minimum corner and size.</summary>
    public struct Rect
    {
        private float m_x, m_y, m_width, m_height;
        /// <summary>Makes a rectangle from its minimum corner and size.</summary>
        public Rect(float x, float y, float width, float height) { m_x = x; m_y = y; m_width = width; m_height = height; }
        /// <summary>The height.</summary>
        public float height { get => m_height; set => m_height = value; }
        /// <summary>The width.</summary>
        public float width { get => m_width; set => m_width = value; }
        /// <summary>The left edge; setting it keeps the right edge where it is.</summary>
        public float xMin { get => Math.Min(m_x, m_x + m_width); set { float max = xMax; m_x = value; m_width = max - m_x; } }
        /// <summary>The bottom edge; setting it keeps the top edge where it is.</summary>
        public float yMin { get => Math.Min(m_y, m_y + m_height); set { float max = yMax; m_y = value; m_height = max - m_y; } }
        /// <summary>A rectangle from its edges.</summary>
        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) => new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
        /// <summary>The x of the minimum corner.</summary>
        public float x { get => m_x; set => m_x = value; }
        /// <summary>The right edge; setting it keeps the left edge where it is.</summary>
        public float xMax { get => Math.Max(m_x, m_x + m_width); set => m_width = value - m_x; }
        /// <summary>The y of the minimum corner.</summary>
        public float y { get => m_y; set => m_y = value; }
        /// <summary>The top edge; setting it keeps the bottom edge where it is.</summary>
        public float yMax { get => Math.Max(m_y, m_y + m_height); set => m_height = value - m_y; }
        /// <summary>The centre; setting it moves the rectangle.</summary>
        public Vector2 center
        {
            get => new Vector2(m_x + m_width / 2f, m_y + m_height / 2f);
            set { m_x = value.x - m_width / 2f; m_y = value.y - m_height / 2f; }
        }
    }
}
