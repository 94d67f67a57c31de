/*
 * Stand-in for the Unity engine: UnityEngine.MeshRenderer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}
