/*
 * Stand-in for the Unity engine: UnityEngine.RenderTexture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public static void ReleaseTemporary(RenderTexture temp) {  }
        public static RenderTexture GetTemporary(int width, int height, int depth, RenderTextureFormat format) => default;
        public static RenderTexture GetTemporary(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) => default;
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) {  }
        public void Release() {  }
    }
}
