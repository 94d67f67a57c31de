/*
 * Stand-in for the Unity engine: UnityEngine.Camera.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float aspect { get; set; }
        public float fieldOfView { get; set; }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; }
        public RenderTexture targetTexture { get; set; }
        public void Render() {  }
        public Vector3 ViewportToWorldPoint(Vector3 p) => default;
        public Vector3 WorldToViewportPoint(Vector3 p) => default;
        public Color backgroundColor { get; set; }
        public CameraClearFlags clearFlags { get; set; }
        public int cullingMask { get; set; }
    }
}
