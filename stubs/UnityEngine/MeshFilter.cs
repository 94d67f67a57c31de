/*
 * Stand-in for the Unity engine: UnityEngine.MeshFilter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}
