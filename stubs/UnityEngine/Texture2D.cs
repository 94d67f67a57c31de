/*
 * Stand-in for the Unity engine: UnityEngine.Texture2D — a texture whose pixels the code reads and
 * writes: as colours, as bytes, or as raw data in its format (RGBA32: four bytes per pixel;
 * RGBAHalf: four half floats per pixel), and by ReadPixels from the active render texture. There
 * is no GPU copy, so Apply changes nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace UnityEngine
{
    /// <summary>A 2D texture holding its pixels.</summary>
    public class Texture2D : Texture
    {
        private TextureFormat format;

        /// <summary>A transparent texture of the given size and format.</summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.format = format;
            Allocate(width, height, format == TextureFormat.RGBAHalf);
        }
        /// <summary>Would upload the pixels to the GPU; the stand-in samples its pixels directly.</summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) {  }
        /// <summary>A transparent texture of the given size and format; every format here is linear.</summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear) : this(width, height, format, mipChain) { }
        /// <summary>Sets every pixel from bytes, bottom row first.</summary>
        public void SetPixels32(Color32[] c)
        {
            Need(c.Length);
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Store(new Color(c[i].r / 255f, c[i].g / 255f, c[i].b / 255f, c[i].a / 255f));
        }
        /// <summary>Would upload the pixels to the GPU; the stand-in samples its pixels directly.</summary>
        public void Apply() {  }
        /// <summary>Sets every pixel from raw data in the texture's format, starting at element sourceDataStartIndex.</summary>
        public void SetPixelData<T>(T[] data, int mipLevel, int sourceDataStartIndex = 0)
        {
            int size = Unsafe.SizeOf<T>();
            var bytes = new byte[Math.Max(0, data.Length - sourceDataStartIndex) * size];
            if (bytes.Length > 0)
                Unsafe.CopyBlockUnaligned(ref bytes[0], ref Unsafe.As<T, byte>(ref data[sourceDataStartIndex]), (uint)bytes.Length);
            int per = halves ? 8 : 4;
            Need(bytes.Length / per);
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = halves
                    ? new Color(HalfAt(bytes, i * 8), HalfAt(bytes, i * 8 + 2), HalfAt(bytes, i * 8 + 4), HalfAt(bytes, i * 8 + 6))
                    : new Color(bytes[i * 4] / 255f, bytes[i * 4 + 1] / 255f, bytes[i * 4 + 2] / 255f, bytes[i * 4 + 3] / 255f);
        }
        /// <summary>A copy of every pixel, bottom row first.</summary>
        public Color[] GetPixels() => (Color[])pixels.Clone();
        /// <summary>Copies a rectangle of the active render texture to (destX, destY); nothing without one.</summary>
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);
        /// <summary>A transparent RGBA32 texture of the given size.</summary>
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>Would upload the pixels to the GPU; the stand-in samples its pixels directly.</summary>
        public void Apply(bool updateMipmaps) {  }
        /// <summary>Sets every pixel, bottom row first.</summary>
        public void SetPixels(Color[] c)
        {
            Need(c.Length);
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Store(c[i]);
        }
        /// <summary>The pixels as raw data in the texture's format, read as elements of T.</summary>
        public NativeArray<T> GetPixelData<T>(int mipLevel) where T : struct
        {
            var bytes = new byte[pixels.Length * (halves ? 8 : 4)];
            for (int i = 0; i < pixels.Length; i++)
            {
                Color c = pixels[i];
                if (halves)
                {
                    PutHalf(bytes, i * 8, c.r); PutHalf(bytes, i * 8 + 2, c.g);
                    PutHalf(bytes, i * 8 + 4, c.b); PutHalf(bytes, i * 8 + 6, c.a);
                }
                else
                {
                    Color32 b = c;
                    bytes[i * 4] = b.r; bytes[i * 4 + 1] = b.g; bytes[i * 4 + 2] = b.b; bytes[i * 4 + 3] = b.a;
                }
            }
            return new NativeArray<T>(MemoryMarshal.Cast<byte, T>(bytes).ToArray());
        }
        /// <summary>Copies a rectangle of the active render texture to (destX, destY), clipped to both textures; nothing without one.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            RenderTexture from = RenderTexture.active;
            if (from is null) return;
            int sx = (int)source.x, sy = (int)source.y;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                {
                    int fx = sx + i, fy = sy + j, tx = destX + i, ty = destY + j;
                    if (fx < 0 || fy < 0 || fx >= from.width || fy >= from.height) continue;
                    if (tx < 0 || ty < 0 || tx >= width || ty >= height) continue;
                    pixels[ty * width + tx] = Store(from.pixels[fy * from.width + fx]);
                }
        }
        /// <summary>Sets one pixel; a pixel outside the texture is ignored.</summary>
        public void SetPixel(int x, int y, Color c)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = Store(c);
        }
        /// <summary>A 4x4 opaque white texture, made once.</summary>
        public static Texture2D whiteTexture
        {
            get
            {
                if (white == null)
                {
                    white = new Texture2D(4, 4) { name = "UnityWhite" };
                    for (int i = 0; i < white.pixels.Length; i++) white.pixels[i] = Color.white;
                }
                return white;
            }
        }

        private static Texture2D white;

        /// <summary>Throws when fewer pixels are given than the texture holds.</summary>
        private void Need(int given)
        {
            if (given < pixels.Length)
                throw new ArgumentException($"{given} pixels given for a {width}x{height} {format} texture");
        }

        private static float HalfAt(byte[] b, int at) => (float)BitConverter.UInt16BitsToHalf(BitConverter.ToUInt16(b, at));

        private static void PutHalf(byte[] b, int at, float f) => BitConverter.TryWriteBytes(b.AsSpan(at), BitConverter.HalfToUInt16Bits((Half)f));
    }
}
