/*
 * Stand-in for the Unity engine: UnityEngine.Camera — renders nothing; its settings are plain values,
 * and it maps viewport and world points for a camera looking along +z without turning (orthographic by
 * its size, perspective by its field of view at the point's depth).
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A camera's settings and viewport mapping; nothing is rendered.</summary>
    public class Camera : Behaviour
    {
        /// <summary>Width over height.</summary>
        public float aspect { get; set; } = 16f / 9f;

        /// <summary>The vertical field of view in degrees.</summary>
        public float fieldOfView { get; set; } = 60f;

        /// <summary>Whether it is orthographic.</summary>
        public bool orthographic { get; set; }

        /// <summary>Half the view's height in world units, when orthographic.</summary>
        public float orthographicSize { get; set; } = 5f;

        /// <summary>Where it would render to.</summary>
        public RenderTexture targetTexture { get; set; }

        /// <summary>The colour it would clear to.</summary>
        public Color backgroundColor { get; set; }

        /// <summary>How it would clear.</summary>
        public CameraClearFlags clearFlags { get; set; }

        /// <summary>The layers it would draw.</summary>
        public int cullingMask { get; set; } = -1;

        /// <summary>Nothing: no rendering.</summary>
        public void Render() {  }

        /// <summary>Half the view's height at a depth in front of the camera.</summary>
        private float HalfHeight(float depth) => orthographic ? orthographicSize : depth * MathF.Tan(fieldOfView * MathF.PI / 360f);

        /// <summary>The world point at viewport x and y (0 to 1) and z units in front of the camera.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            var at = transform.position;
            var h = HalfHeight(p.z);
            return new Vector3(at.x + (p.x - 0.5f) * 2f * h * aspect, at.y + (p.y - 0.5f) * 2f * h, at.z + p.z);
        }

        /// <summary>The viewport x and y (0 to 1) of a world point, and its depth in front of the camera as z.</summary>
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var at = transform.position;
            var depth = p.z - at.z;
            var h = HalfHeight(depth);
            if (h == 0f) return new Vector3(0.5f, 0.5f, depth);
            return new Vector3((p.x - at.x) / (2f * h * aspect) + 0.5f, (p.y - at.y) / (2f * h) + 0.5f, depth);
        }
    }
}
