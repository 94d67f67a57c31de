/*
 * Reads texture pixels back as bytes. Draw blits the texture into a temporary half-float target.
 * ReadNow copies that target into a half-float texture, releases the temporary and converts each
 * channel through a lookup table. The result of Draw must go to ReadNow, which is what releases
 * it.
 */
using UnityEngine;
using UnityEngine.Experimental.Rendering;

namespace BossKit.Core;

// A texture's contents without a CPU-readable original: one blit copies the texture on
// the GPU, and only the copy is read back.
static class GpuCopy
{
    public static RenderTexture Draw(Texture source)
    {
        var rt = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.ARGBHalf, RenderTextureReadWrite.Linear);
        Graphics.Blit(source, rt);
        return rt;
    }

    // Whether the read-back values must be sRGB-encoded again: an sRGB texture in a linear
    // colour space is decoded to linear by the blit.
    public static bool Encode(Texture source)
        => QualitySettings.activeColorSpace == ColorSpace.Linear && GraphicsFormatUtility.IsSRGBFormat(source.graphicsFormat);

    // Reads the copy back and releases it.
    public static Color32[] ReadNow(RenderTexture rt, bool encode)
    {
        // ReadPixels reads from the active render target, so the copy is made active and the
        // previous target is restored afterwards.
        var previous = RenderTexture.active;
        RenderTexture.active = rt;
        var half = new Texture2D(rt.width, rt.height, TextureFormat.RGBAHalf, mipChain: false, linear: true);
        half.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0, recalculateMipMaps: false);
        RenderTexture.active = previous;
        RenderTexture.ReleaseTemporary(rt);
        var px = half.GetPixelData<ushort>(0).ToArray();
        Object.Destroy(half);
        return ToBytes(px, encode);
    }

    // Byte values for every half-float bit pattern, raw and sRGB-encoded.
    static readonly byte[] Raw = new byte[1 << 16];
    static readonly byte[] Srgb = new byte[1 << 16];
    static GpuCopy()
    {
        for (int h = 0; h < 1 << 16; h++)
        {
            float f = Mathf.Clamp01(HalfToFloat((ushort)h));
            Raw[h] = (byte)Mathf.RoundToInt(f * 255);
            // Linear-to-sRGB transfer: 0.5 becomes 1.055*0.5^(1/2.4)-0.055 ≈ 0.735, byte 188,
            // where Raw gives 128.
            Srgb[h] = (byte)Mathf.RoundToInt(Mathf.Clamp01(f <= 0.0031308f ? f * 12.92f : 1.055f * Mathf.Pow(f, 1 / 2.4f) - 0.055f) * 255);
        }
    }

    // Alpha is never encoded.
    public static Color32[] ToBytes(ushort[] halves, bool encode)
    {
        var table = encode ? Srgb : Raw;
        // Four halves per pixel in RGBA order; a trailing partial pixel is dropped.
        var px = new Color32[halves.Length / 4];
        for (int i = 0, p = 0; i < px.Length; i++, p += 4)
            px[i] = new Color32(table[halves[p]], table[halves[p + 1]], table[halves[p + 2]], Raw[halves[p + 3]]);
        return px;
    }

    static float HalfToFloat(ushort h)
    {
        int s = h >> 15 & 1, e = h >> 10 & 31, m = h & 1023;
        // Exponent 31 is infinity or NaN, and exponent 0 is subnormal, m/2^24. For example, 0x3C00
        // has e 15 and m 0, which gives 1.
        float v = e == 31 ? (m == 0 ? float.PositiveInfinity : float.NaN) : e == 0 ? m / 16777216f : (1 + m / 1024f) * Mathf.Pow(2, e - 15);
        return s == 1 ? -v : v;
    }
}
