/*
 * Swaps sprites on this object's renderers for copies with four times the pixel size, so they stay
 * sharp when scaled. Begin reads a sprite's pixels back from the GPU and starts the upscale on a
 * worker task under a "name sx x sy" key. Finish turns finished pixel arrays into sprites and
 * records them; it runs in every LateUpdate and, after Prepare, in a coroutine until nothing is
 * pending. The three static tables are shared by all instances and emptied on teardown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using BossKit.Core;
using BossKit.World;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace BossKit.Fight;

/// <summary>
/// Replaces scaled sprite drawings with upscaled copies so they stay crisp when rescaled.
/// </summary>
[DefaultExecutionOrder(32000)]
internal sealed class SharpDrawing : MonoBehaviour
{
    /// <summary>
    /// A key holding null means its work is still pending or has failed, so the key is never
    /// started again.
    /// </summary>
    private static readonly Dictionary<string, Sprite> made = new();
    private static readonly Dictionary<string, (Sprite src, Task<Color32[]> upscale, Stopwatch since)> making = new();
    private static readonly HashSet<Sprite> sharp = new();

    static SharpDrawing() => Kit.OnTeardown("sharp drawings", () =>
    {
        foreach (Sprite s in made.Values) Kit.DestroyMade(s);
        made.Clear();
        making.Clear();
        sharp.Clear();
    });

    private SpriteRenderer[] drawn = Array.Empty<SpriteRenderer>();

    /// <summary>
    /// Includes inactive children, but the list is taken once, so renderers added later are never
    /// sharpened.
    /// </summary>
    private void Start() => drawn = GetComponentsInChildren<SpriteRenderer>(true);

    /// <summary>Start making the upscaled sprites for the named sprites at the given scale.</summary>
    public static void Prepare(string[] sprites, float sx, float sy)
    {
        HashSet<string> want = new(sprites);
        foreach (Sprite s in Resources.FindObjectsOfTypeAll<Sprite>())
            if (s != null && want.Contains(s.name) && !sharp.Contains(s))
            {
                // Scales are rounded to two decimals, so 1.499 and 1.501 share the key "1.50". The
                // format must match the key built in LateUpdate.
                string key = $"{s.name} {sx:0.00}x{sy:0.00}";
                if (!made.ContainsKey(key)) Begin(key, s, sx, sy);
                // Only the first loaded sprite with each name is prepared; later sprites with the
                // same name are skipped.
                want.Remove(s.name);
            }
        if (making.Count > 0) Runner.Run(FinishLater());
    }

    private static IEnumerator FinishLater()
    {
        while (making.Count > 0) { Finish(); yield return null; }
    }

    private void LateUpdate()
    {
        Finish();
        foreach (SpriteRenderer r in drawn)
        {
            if (r == null) continue;
            Sprite s = r.sprite;
            // Sprites that are already sharp copies are skipped so they are never upscaled again.
            if (s is null || sharp.Contains(s)) continue;
            Vector3 sc = r.transform.lossyScale;
            // Absolute scale lets mirrored renderers with negative scale share one key.
            string key = $"{s.name} {Mathf.Abs(sc.x):0.00}x{Mathf.Abs(sc.y):0.00}";
            if (made.TryGetValue(key, out Sprite copy)) { if (copy != null) r.sprite = copy; }
            else Begin(key, s, Mathf.Abs(sc.x), Mathf.Abs(sc.y));
        }
    }

    private static void Begin(string key, Sprite s, float sx, float sy)
    {
        // The key is claimed before the try, so a failed readback leaves null and is not retried
        // every frame.
        made[key] = null;  // claim the key now; Finish registers it once the pixel work is done
        try
        {
            Texture src = s.texture;
            Color32[] full = GpuCopy.ReadNow(GpuCopy.Draw(src), GpuCopy.Encode(src));
            Rect box = s.textureRect;
            int x = Mathf.RoundToInt(box.x), y = Mathf.RoundToInt(box.y);
            int w = Mathf.RoundToInt(box.width), h = Mathf.RoundToInt(box.height);
            Color32[] px = new Color32[w * h];
            for (int row = 0; row < h; row++)
                Array.Copy(full, (y + row) * src.width + x, px, row * w, w);
            Stopwatch since = Stopwatch.StartNew();
            making[key] = (s, Task.Run(() => Upscale.Prop4(px, w, h, sx, sy, 2f)), since);
        }
        catch (Exception e)
        {
            Kit.Log.LogWarning($"sharp drawing: {s.name} could not be read back ({e.Message}); it stays as drawn");
        }
    }

    private static void Finish()
    {
        if (making.Count == 0) return;
        List<string> done = null;
        foreach (KeyValuePair<string, (Sprite src, Task<Color32[]> upscale, Stopwatch since)> kv in making)
        {
            if (!kv.Value.upscale.IsCompleted) continue;
            (done ??= new List<string>()).Add(kv.Key);
            (Sprite s, Task<Color32[]> upscale, _) = kv.Value;
            if (upscale.IsFaulted)
            {
                Kit.Log.LogWarning($"sharp drawing: {s.name} could not be made ({upscale.Exception?.GetBaseException().Message}); it stays as drawn");
                continue;
            }
            Rect box = s.textureRect;
            // The size assumes Prop4 returns four times the width and height; SetPixelData needs
            // the array length to match.
            int w = Mathf.RoundToInt(box.width) * 4, h = Mathf.RoundToInt(box.height) * 4;
            Texture2D tex = new(w, h, TextureFormat.RGBA32, false, false)
            {
                name = s.name + " (sharp)", filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.DontUnloadUnusedAsset,
            };
            tex.SetPixelData(upscale.Result, 0);
            tex.Apply(false, true);
            Vector2 pivotNorm = new(s.pivot.x / s.rect.width, s.pivot.y / s.rect.height);
            // Normalising the pivot keeps it at the same relative spot. Four times the pixels per
            // unit keeps the world size unchanged: 32 px at 100 gives 0.32 units, and so do 128 px
            // at 400.
            Sprite big = Sprite.Create(tex, new Rect(0, 0, w, h), pivotNorm, s.pixelsPerUnit * 4, 0, SpriteMeshType.FullRect);
            big.name = s.name + " (sharp)";
            big.hideFlags = HideFlags.DontUnloadUnusedAsset;
            sharp.Add(big);
            made[kv.Key] = big;
        }
        // Keys are removed only after the loop, because removing them during enumeration would
        // throw.
        if (done != null) foreach (string k in done) making.Remove(k);
    }
}
