/*
 * Builds a hit-testable mask of one tk2d sprite frame. The frame's region of the atlas is blitted
 * into a 96 by 96 grid, and pixels with alpha of at least 0.5 become body cells. A point is tested
 * by finding the mesh triangle that contains it and looking up the cell under its interpolated UV.
 * The constructor is private, so every instance comes from Of, which returns null when the frame
 * can't be read.
 */
using BepInEx.Logging;
using BossKit.Core;
using UnityEngine;

namespace Bonemaster.Boss
{
    /// <summary>The sprite's body, read back as triangles: hit-testable.</summary>
    internal sealed class Silhouette
    {
        const int GridSize = 96;
        const float Solid = 0.5f;   // alpha at or above this counts as body

        readonly bool[] drawn;
        readonly Vector3[] pos;
        readonly Vector2[] uv;
        readonly int[] tri;
        readonly Vector2 lo, span;
        public readonly Vector2 Min, Max;

        Silhouette(bool[] drawn, tk2dSpriteDefinition def, Vector2 lo, Vector2 span)
        {
            this.drawn = drawn; this.pos = def.positions; this.uv = def.uvs; this.tri = def.indices;
            this.lo = lo; this.span = span;
            // Min and Max are the xy bounding box of the mesh positions; the conversion to Vector2
            // drops z.
            Min = Max = pos[0];
            foreach (Vector3 p in pos) { Min = Vector2.Min(Min, p); Max = Vector2.Max(Max, p); }
        }

        /// <summary>Factory: null if the definition has no readable body.</summary>
        public static Silhouette Of(tk2dSpriteDefinition def)
        {
            if (def == null) return null;
            Material material = def.materialInst != null ? def.materialInst : def.material;
            Texture tex = material != null ? material.mainTexture : null;
            if (tex == null || def.positions == null || def.uvs == null || def.indices == null
                || def.indices.Length < 3 || def.uvs.Length != def.positions.Length) return null;

            // lo and span bound the frame's UVs, and Inside uses them to map a UV back to a grid
            // cell, so a span of zero width or height is rejected.
            Vector2 lo = def.uvs[0], hi = def.uvs[0];
            foreach (Vector2 u in def.uvs) { lo = Vector2.Min(lo, u); hi = Vector2.Max(hi, u); }
            Vector2 span = hi - lo;
            if (span.x <= 0 || span.y <= 0) return null;

            // Rasterize the frame's sub-rect of the atlas.
            var rt = RenderTexture.GetTemporary(GridSize, GridSize, 0, RenderTextureFormat.ARGBHalf);
            var prev = RenderTexture.active;
            // A scale of span and an offset of lo copy just that UV rectangle of the atlas onto
            // the whole grid; the previously active render target is restored afterwards.
            Graphics.Blit(tex, rt, span, lo);
            RenderTexture.active = rt;
            var read = new Texture2D(GridSize, GridSize, TextureFormat.RGBAHalf, false);
            read.ReadPixels(new Rect(0, 0, GridSize, GridSize), 0, 0);
            read.Apply(false);
            RenderTexture.active = prev;
            RenderTexture.ReleaseTemporary(rt);
            Color[] px = read.GetPixels();
            Object.Destroy(read);

            bool[] body = new bool[px.Length];
            for (int i = 0; i < px.Length; i++) body[i] = px[i].a >= Solid;
            return new Silhouette(body, def, lo, span);
        }

        public bool Inside(Vector2 p)
        {
            for (int t = 0; t + 2 < tri.Length; t += 3)
            {
                Vector2 a = pos[tri[t]], b = pos[tri[t + 1]], c = pos[tri[t + 2]];
                float den = (b.y - c.y) * (a.x - c.x) + (c.x - b.x) * (a.y - c.y);
                // Degenerate triangles are skipped so the weights are never divided by a near-zero
                // determinant.
                if (Mathf.Abs(den) < 1e-9f) continue;
                float w1 = ((b.y - c.y) * (p.x - c.x) + (c.x - b.x) * (p.y - c.y)) / den;
                float w2 = ((c.y - a.y) * (p.x - c.x) + (a.x - c.x) * (p.y - c.y)) / den;
                float w3 = 1f - w1 - w2;
                if (w1 < 0 || w2 < 0 || w3 < 0) continue;

                Vector2 u = uv[tri[t]] * w1 + uv[tri[t + 1]] * w2 + uv[tri[t + 2]] * w3;
                // The first triangle that contains p decides the answer, even when its cell is
                // empty. Example: u.x at lo.x plus half the span gives 48; u.x at the top edge
                // gives 96, which is clamped to 95.
                int cx = Mathf.Clamp((int)((u.x - lo.x) / span.x * GridSize), 0, GridSize - 1);
                int cy = Mathf.Clamp((int)((u.y - lo.y) / span.y * GridSize), 0, GridSize - 1);
                return drawn[cy * GridSize + cx];
            }
            return false;
        }
    }
}
