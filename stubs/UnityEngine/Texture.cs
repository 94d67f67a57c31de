/*
 * Stand-in for the Unity engine: UnityEngine.Texture — the base of textures that hold pixels: a
 * colour per pixel, bottom row first, kept at the precision of the texture's format (bytes or
 * half floats), and bilinear sampling with clamped edges for Graphics.Blit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A texture: size, sampling settings and its pixels.</summary>
    public class Texture : Object
    {
        /// <summary>The width in pixels.</summary>
        public int width { get; set; }
        /// <summary>The height in pixels.</summary>
        public int height { get; set; }
        /// <summary>How sampling outside 0..1 behaves.</summary>
        public TextureWrapMode wrapMode { get; set; }
        /// <summary>How sampling between pixels behaves.</summary>
        public FilterMode filterMode { get; set; }
        /// <summary>The anisotropic filtering level, held only.</summary>
        public int anisoLevel { get; set; }
        /// <summary>The format on the graphics side; none of the stand-in's formats is sRGB.</summary>
        public GraphicsFormat graphicsFormat { get; set; }

        /// <summary>The pixels, width by height, bottom row first.</summary>
        internal Color[] pixels = Array.Empty<Color>();
        /// <summary>Whether the format keeps half floats; otherwise it keeps bytes.</summary>
        internal bool halves;

        /// <summary>Sets the size and clears every pixel to transparent black.</summary>
        internal void Allocate(int w, int h, bool halfFloats)
        {
            width = w;
            height = h;
            halves = halfFloats;
            pixels = new Color[w * h];
        }

        /// <summary>A colour as the format keeps it: rounded to bytes (clamped to 0..1) or to half floats.</summary>
        internal Color Store(Color c)
        {
            if (halves) return new Color((float)(Half)c.r, (float)(Half)c.g, (float)(Half)c.b, (float)(Half)c.a);
            Color32 b = c;
            return new Color(b.r / 255f, b.g / 255f, b.b / 255f, b.a / 255f);
        }

        /// <summary>The colour at a UV, blended from the four nearest pixel centres; edges are clamped.</summary>
        internal Color Sample(float u, float v)
        {
            if (width == 0 || height == 0) return default;
            float fx = u * width - 0.5f, fy = v * height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color bottom = Color.Lerp(At(x0, y0), At(x0 + 1, y0), tx);
            Color top = Color.Lerp(At(x0, y0 + 1), At(x0 + 1, y0 + 1), tx);
            return Color.Lerp(bottom, top, ty);
        }

        private Color At(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
    }
}
