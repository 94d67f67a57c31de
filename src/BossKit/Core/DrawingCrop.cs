/*
 * Crops sprites by height and fades the cut edge, caching what it makes. Pixels reads a sprite's
 * rectangle back from the GPU through GpuCopy and caches it per sprite, failures included as null.
 * Bottom builds on those pixels and caches each new sprite under the sprite name, cut and fade. A
 * teardown callback, registered with Kit when the class is first touched, empties both caches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BossKit.Core;

// Height-cropped drawings, made once per drawing, cut and fade, and freed on teardown.
public static class DrawingCrop
{
    /// <summary>
    /// Keyed by sprite name plus cut and fade to four decimals; holds null for drawings that could
    /// not be read.
    /// </summary>
    static readonly Dictionary<string, Sprite> made = new();
    static readonly Dictionary<Sprite, (Color32[] pixels, int w, int h)?> read = new();

    /// <summary>
    /// Made sprites are handed to Kit.DestroyMade before both caches are cleared, so later calls
    /// rebuild from scratch.
    /// </summary>
    static DrawingCrop() => Kit.OnTeardown("cropped drawings", () =>
    {
        foreach (Sprite s in made.Values) Kit.DestroyMade(s);
        made.Clear();
        read.Clear();
    });

    // Decompressed pixels of the sprite's rect, read back once per drawing.
    public static Color32[] Pixels(Sprite from, out int w, out int h)
    {
        w = h = 0;
        if (!read.TryGetValue(from, out var r))
        {
            r = null;
            try
            {
                var t = from.texture;
                var p = GpuCopy.ReadNow(GpuCopy.Draw(t), GpuCopy.Encode(t));
                var tr = from.textureRect;
                int x = Mathf.RoundToInt(tr.x), y = Mathf.RoundToInt(tr.y),
                    rw = Mathf.RoundToInt(tr.width), rh = Mathf.RoundToInt(tr.height);
                // Rows are copied from the whole texture into a packed array: a rect at x 10, y 20
                // in a 256-wide texture takes its first row from index 20*256+10 = 5130.
                var rect = new Color32[rw * rh];
                for (int row = 0; row < rh; row++)
                    Array.Copy(p, (y + row) * t.width + x, rect, row * rw, rw);
                r = (rect, rw, rh);
            }
            catch (Exception e)
            {
                Kit.Log.LogWarning($"drawing crop: {from.name} could not be read back ({e.Message})");
            }
            // Stored even when null, so a failed read is logged once and not retried.
            read[from] = r;
        }
        if (r == null) return null;
        (w, h) = (r.Value.w, r.Value.h);
        return r.Value.pixels;
    }

    // The part of the drawing above the cut, with its lowest rows fading in, keeping the
    // original pivot so the crop sits where the whole drawing did.
    public static Sprite Bottom(Sprite from, float cut, float fade)
    {
        string key = $"{from.name} {cut:0.0000} {fade:0.0000}";
        if (made.TryGetValue(key, out var cached)) return cached;

        Sprite s = null;
        var px = Pixels(from, out int w, out int h);
        if (px != null)
        {
            // Texture rows run bottom-up, so rows y0..h-1 are the part above the cut: cut 0.25 on
            // h 200 gives y0 50 and a 150-row result.
            int y0 = Mathf.Clamp(Mathf.RoundToInt(cut * h), 0, h - 1);
            int fh = Mathf.RoundToInt(fade * h);
            int nh = h - y0;
            var cropped = new Color32[w * nh];
            for (int y = 0; y < nh; y++)
            {
                Array.Copy(px, (y0 + y) * w, cropped, y * w, w);
                if (y < fh)
                {
                    // Alpha ramps across the lowest fh rows, sampled at row centres: with fh 4,
                    // rows 0 to 3 keep 0.125, 0.375, 0.625 and 0.875 of their alpha; fade 0 makes
                    // fh 0 and skips this.
                    float f = (y + 0.5f) / fh;
                    for (int x = 0; x < w; x++)
                    {
                        var c = cropped[y * w + x];
                        c.a = (byte)Mathf.RoundToInt(c.a * f);
                        cropped[y * w + x] = c;
                    }
                }
            }
            var tex = new Texture2D(w, nh, TextureFormat.RGBA32, false, false)
            {
                name = key,
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp,
                hideFlags = HideFlags.DontUnloadUnusedAsset,
            };
            tex.SetPixelData(cropped, 0);
            tex.Apply(updateMipmaps: false, makeNoLongerReadable: true);
            // The pivot moves down by the removed rows and is renormalised to the new height, so
            // the kept pixels land at the same world position.
            var pivot = new Vector2(from.pivot.x / w, (from.pivot.y - y0) / nh);
            s = Sprite.Create(tex, new Rect(0, 0, w, nh), pivot, from.pixelsPerUnit, 0, SpriteMeshType.FullRect);
            s.name = key;
            s.hideFlags = HideFlags.DontUnloadUnusedAsset;
        }
        made[key] = s;   // failures too, so an unreadable drawing is not read again
        return s;
    }
}
