/*
 * Makes Unity sprites from part of a 2D Toolkit drawing. The region is given in the drawing's own
 * position units, and the matching area of the sheet texture is copied through the GPU. Each
 * output pixel keeps its colour but gets an alpha from how bright, grey and opaque it is. Results
 * are cached by sheet, drawing, region and two thresholds, and at teardown every cached sprite is
 * passed to Kit.DestroyMade and the cache is emptied.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BossKit.Core;

/// <summary>Pulls a sliver of a flat drawing out of a sprite sheet as a sprite, keeping the pale surface the drawing was inked on and dropping the ink.</summary>
internal static class Cutout
{
    private static readonly Dictionary<string, Sprite> made = new Dictionary<string, Sprite>();

    static Cutout()
    {
        Kit.OnTeardown("cutouts", () =>
        {
            foreach (Sprite sprite in made.Values) Kit.DestroyMade(sprite);
            made.Clear();
        });
    }

    /// <summary>The sprites in the region out of a drawing on a loaded library's sheets.</summary>
    public static Sprite FromLibrary(string library, string drawing, Rect region, Keep keep, out string why)
    {
        why = "";
        tk2dSpriteAnimation lib = Library.Get(library);
        if (lib == null) { why = $"library {library} is not loaded"; return null; }

        // Uses the first sheet, in clip and frame order, that knows the drawing by name; the
        // drawing need not appear on any frame.
        foreach (tk2dSpriteAnimationClip clip in lib.clips)
            if (clip?.frames != null) foreach (tk2dSpriteAnimationFrame frame in clip.frames)
                if (frame?.spriteCollection != null)
                {
                    int id = frame.spriteCollection.GetSpriteIdByName(drawing, -1);
                    if (id >= 0) return Make(frame.spriteCollection, id, region, keep, out why);
                }

        why = $"no drawing {drawing} in {library}'s sheets";
        return null;
    }

    /// <summary>A sprite of the region of a drawing, given in the drawing's position space; pixels that are not pale and grey enough are made transparent.</summary>
    public static Sprite Make(tk2dSpriteCollectionData sheet, int spriteId, Rect region, Keep keep, out string why)
    {
        why = "";
        string key = string.Format("{0}/{1}/{2}/{3}/{4}", sheet.name, spriteId, region, keep.MinBright, keep.MaxSaturation);
        // A cached sprite that Unity has destroyed compares equal to null, so it is made again.
        if (made.TryGetValue(key, out Sprite cached) && cached != null) return cached;

        tk2dSpriteDefinition def = sheet.spriteDefinitions[spriteId];
        // Only four-cornered drawings are handled, since the UV mapping below interpolates between
        // four corners.
        if (def.positions == null || def.positions.Length != 4 || def.uvs == null || def.uvs.Length != 4) { why = $"{def.name} is not a plain quad"; return null; }

        Texture texture = def.material != null ? def.material.mainTexture : null;
        if (texture == null) { why = $"{def.name} has no sheet texture"; return null; }

        float minX = float.MaxValue, maxX = float.MinValue, minY = float.MaxValue, maxY = float.MinValue;

        // Maps a drawing position to a UV by bilinear interpolation between the corner UVs nearest
        // the bounds' corners, which follows a drawing stored rotated or flipped on the sheet. It
        // reads minX to maxY, so it is only called after the loop below fills them.
        Vector2 UvAt(float x, float y)
        {
            float u = Mathf.InverseLerp(minX, maxX, x);
            float v = Mathf.InverseLerp(minY, maxY, y);
            Vector2 bottom = Vector2.Lerp(Corner(def, minX, minY), Corner(def, maxX, minY), u);
            Vector2 top = Vector2.Lerp(Corner(def, minX, maxY), Corner(def, maxX, maxY), u);
            return Vector2.Lerp(bottom, top, v);
        }

        foreach (Vector3 p in def.positions)
        {
            minX = Mathf.Min(minX, p.x);
            maxX = Mathf.Max(maxX, p.x);
            minY = Mathf.Min(minY, p.y);
            maxY = Mathf.Max(maxY, p.y);
        }

        // The region is clipped to the drawing's bounds: bounds -1..1 and a region of 0..3 leave
        // 0..1.
        Rect cut = Rect.MinMaxRect(Mathf.Max(region.xMin, minX), Mathf.Max(region.yMin, minY), Mathf.Min(region.xMax, maxX), Mathf.Min(region.yMax, maxY));
        if (cut.width <= 0 || cut.height <= 0)
        {
            why = string.Format("the region misses {0}'s drawing ({1:0.00}..{2:0.00}, {3:0.00}..{4:0.00})", def.name, minX, maxX, minY, maxY);
            return null;
        }

        // pixels per unit: from the drawing's texel size, else from the UVs across it
        float density = def.texelSize.x > 1e-5f ? 1f / def.texelSize.x : 0f;
        if (density <= 0)
        {
            Vector2 low = UvAt(minX, minY), high = UvAt(maxX, maxY);
            // When the drawing is flipped, its width is measured along the texture's height.
            density = def.flipped != tk2dSpriteDefinition.FlipMode.None
                ? Mathf.Abs(high.y - low.y) * texture.height / (maxX - minX)
                : Mathf.Abs(high.x - low.x) * texture.width / (maxX - minX);
        }
        // Clamped to 8..512 pixels per unit, with the output sizes below held to 2..2048, so a
        // tiny or huge region still gives a bounded texture.
        density = Mathf.Clamp(density, 8f, 512f);

        int width = Mathf.Clamp(Mathf.CeilToInt(cut.width * density), 2, 2048);
        int height = Mathf.Clamp(Mathf.CeilToInt(cut.height * density), 2, 2048);

        Vector2 cornerA = UvAt(cut.xMin, cut.yMin), cornerB = UvAt(cut.xMax, cut.yMax);
        Vector2 uvMin = Vector2.Min(cornerA, cornerB), uvMax = Vector2.Max(cornerA, cornerB);
        // The size in sheet pixels of the UV rectangle under the cut, which sets the resolution
        // that is read back.
        int sourceWidth = Mathf.Clamp(Mathf.CeilToInt((uvMax.x - uvMin.x) * texture.width), 2, 4096);
        int sourceHeight = Mathf.Clamp(Mathf.CeilToInt((uvMax.y - uvMin.y) * texture.height), 2, 4096);

        RenderTexture target = RenderTexture.GetTemporary(sourceWidth, sourceHeight, 0, RenderTextureFormat.ARGBHalf, RenderTextureReadWrite.Linear);
        // A scale of uvMax - uvMin and an offset of uvMin copy only that UV rectangle of the sheet
        // into the temporary target.
        Graphics.Blit(texture, target, uvMax - uvMin, uvMin);
        Color32[] source = GpuCopy.ReadNow(target, GpuCopy.Encode(texture));

        Color32[] pixels = new Color32[width * height];
        int kept = 0;

        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                // Each output pixel samples at its centre, mapped to UV and then to the nearest
                // pixel of the read-back copy.
                Vector2 uv = UvAt(cut.xMin + (x + 0.5f) / width * cut.width, cut.yMin + (y + 0.5f) / height * cut.height);
                int sx = Mathf.Clamp((int)((uv.x - uvMin.x) / (uvMax.x - uvMin.x) * sourceWidth), 0, sourceWidth - 1);
                int sy = Mathf.Clamp((int)((uv.y - uvMin.y) / (uvMax.y - uvMin.y) * sourceHeight), 0, sourceHeight - 1);
                Color32 c = source[sy * sourceWidth + sx];

                // Brightness is the largest channel and saturation is the spread over it: (200,
                // 190, 180) gives 0.78 and 0.1, which passes the default Keep fully.
                float bright = Mathf.Max(c.r, Mathf.Max(c.g, c.b)) / 255f;
                float dull = Mathf.Min(c.r, Mathf.Min(c.g, c.b)) / 255f;
                float saturation = bright > 0 ? (bright - dull) / bright : 0f;
                float alpha = c.a / 255f;
                // Saturation is negated so lower saturation ramps toward keeping the pixel. The
                // three ramps multiply, so any one at zero drops the pixel.
                float weight = Ramp(bright, keep.MinBright, keep.Soft) * Ramp(-saturation, -keep.MaxSaturation, keep.Soft) * Ramp(alpha, keep.MinAlpha, keep.Soft);

                byte coverage = (byte)Mathf.RoundToInt(alpha * weight * 255f);
                // A pixel counts only above 8 of 255, so faint fringes alone do not make a sprite.
                if (coverage > 8) kept++;
                pixels[y * width + x] = new Color32(c.r, c.g, c.b, coverage);
            }

        if (kept == 0) { why = $"nothing in the region of {def.name} is pale and grey enough"; return null; }

        Texture2D result = new Texture2D(width, height, TextureFormat.RGBA32, false)
        {
            name = "Cutout " + def.name,
            wrapMode = TextureWrapMode.Clamp,
            filterMode = FilterMode.Bilinear
        };
        result.SetPixels32(pixels);
        // No mipmaps are built, and the CPU copy is released because the pixels are not read
        // again.
        result.Apply(false, true);

        // The pivot sits at the drawing's origin, so the sprite lands where the region lay: a cut
        // from -1 to 1 gives pivot 0.5. Pixels per unit is width over cut width, which makes the
        // sprite the cut's size in units.
        Vector2 pivot = new Vector2(-cut.xMin / cut.width, -cut.yMin / cut.height);
        Sprite sprite = Sprite.Create(result, new Rect(0, 0, width, height), pivot, width / cut.width, 0, SpriteMeshType.FullRect);
        sprite.name = result.name;
        made[key] = sprite;
        return sprite;
    }

    /// <summary>The UV of the drawing's corner nearest a position.</summary>
    private static Vector2 Corner(tk2dSpriteDefinition def, float x, float y)
    {
        int nearest = 0;
        float best = float.MaxValue;

        for (int i = 0; i < 4; i++)
        {
            // Uses Manhattan distance; on a tie the lower index is kept.
            float distance = Mathf.Abs(def.positions[i].x - x) + Mathf.Abs(def.positions[i].y - y);
            if (distance < best) { best = distance; nearest = i; }
        }

        return def.uvs[nearest];
    }

    /// <summary>
    /// Returns 0.5 at the edge, rising linearly to 1 half a soft width above it and falling to 0
    /// half below: with edge 0.72 and soft 0.08, 0.76 gives 1 and 0.68 gives 0.
    /// </summary>
    private static float Ramp(float v, float edge, float soft) => Mathf.Clamp01((v - edge) / Mathf.Max(0.0001f, soft) + 0.5f);

    /// <summary>
    /// Thresholds on 0..1 channel values; Soft is the width of the fade around each edge.
    /// </summary>
    public sealed class Keep
    {
        public float MinBright = 0.72f;
        public float MaxSaturation = 0.38f;
        public float MinAlpha = 0.05f;
        public float Soft = 0.08f;
    }
}
