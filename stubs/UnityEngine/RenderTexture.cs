/*
 * Stand-in for the Unity engine: UnityEngine.RenderTexture — a render target holding pixels (bytes
 * for ARGB32, half floats for ARGBHalf), written by Graphics.Blit and read by Texture2D.ReadPixels
 * while it is the active one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A render target with pixels.</summary>
    public class RenderTexture : Texture
    {
        /// <summary>The render target ReadPixels reads from; null is the screen, which holds nothing here.</summary>
        public static RenderTexture active { get; set; }
        /// <summary>Hands back a temporary target: it is destroyed, as the engine's pool does with one left unused.</summary>
        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp is null) return;
            Destroy(temp);
        }
        /// <summary>A new transparent target for temporary use.</summary>
        public static RenderTexture GetTemporary(int width, int height, int depth, RenderTextureFormat format) => new RenderTexture(width, height, depth, format);
        /// <summary>A new transparent target for temporary use; every target here is linear.</summary>
        public static RenderTexture GetTemporary(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) => new RenderTexture(width, height, depth, format);
        /// <summary>A transparent target of the given size and format.</summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) => Allocate(width, height, format == RenderTextureFormat.ARGBHalf);
        /// <summary>Would free the GPU memory; the stand-in has none.</summary>
        public void Release() {  }
    }
}
