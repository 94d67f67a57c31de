/*
 * Stand-in for the Unity engine: UnityEngine.Graphics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset) {  }
        public static void Blit(Texture source, RenderTexture dest) {  }
    }
}
