/*
 * Stand-in for the Unity engine: UnityEngine.Bounds — an axis-aligned box by centre and extents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>An axis-aligned box: a centre and half its size.</summary>
    public struct Bounds
    {
        private Vector3 m_Center, m_Extents;
        /// <summary>The centre.</summary>
        public Vector3 center { get => m_Center; set => m_Center = value; }
        /// <summary>The full size, twice the extents.</summary>
        public Vector3 size { get => m_Extents * 2f; set => m_Extents = value * 0.5f; }
        /// <summary>The minimum corner; setting it keeps the maximum corner.</summary>
        public Vector3 min { get => m_Center - m_Extents; set => SetMinMax(value, max); }
        /// <summary>The maximum corner; setting it keeps the minimum corner.</summary>
        public Vector3 max { get => m_Center + m_Extents; set => SetMinMax(min, value); }
        /// <summary>Half the size.</summary>
        public Vector3 extents { get => m_Extents; set => m_Extents = value; }
        /// <summary>Makes a box from its centre and full size.</summary>
        public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }
        /// <summary>Whether the point lies in the box, edges included.</summary>
        public bool Contains(Vector3 p)
        {
            Vector3 lo = min, hi = max;
            return p.x >= lo.x && p.x <= hi.x && p.y >= lo.y && p.y <= hi.y && p.z >= lo.z && p.z <= hi.z;
        }
        /// <summary>Grows the size by amount on every axis.</summary>
        public void Expand(float amount)
        {
            amount *= 0.5f;
            m_Extents += new Vector3(amount, amount, amount);
        }

        private void SetMinMax(Vector3 lo, Vector3 hi)
        {
            m_Extents = (hi - lo) * 0.5f;
            m_Center = lo + m_Extents;
        }
    }
}
