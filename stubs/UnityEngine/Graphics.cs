/*
 * Stand-in for the Unity engine: UnityEngine.Graphics — Blit, which fills a render texture by
 * sampling a source texture over a UV rectangle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>Drawing calls.</summary>
    public static class Graphics
    {
        /// <summary>
        /// Fills every pixel of dest with the source sampled (bilinear, edges clamped) at offset +
        /// scale × the pixel's centre in 0..1, so scale and offset pick the UV rectangle copied.
        /// A null dest is the screen, which holds nothing here.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
            if (dest is null) return;
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                {
                    Color c = source is null ? default
                        : source.Sample(offset.x + scale.x * (x + 0.5f) / dest.width, offset.y + scale.y * (y + 0.5f) / dest.height);
                    dest.pixels[y * dest.width + x] = dest.Store(c);
                }
        }
        /// <summary>Fills dest with the whole source, resampled to dest's size.</summary>
        public static void Blit(Texture source, RenderTexture dest) => Blit(source, dest, Vector2.one, Vector2.zero);
    }
}
