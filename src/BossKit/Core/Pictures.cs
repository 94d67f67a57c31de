/*
 * Finds loaded sprites by name and builds renderers for them, optionally on an offset child so a
 * chosen edge or in-between point sits on the parent's position. Make goes through Find, which
 * fills a static name table on demand. Root walks back from a renderer to the object to move. The
 * table and the single plain material are shared by every picture, and a later call rebuilds them
 * after teardown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace BossKit.Core
{
    /// <summary>
    /// Pictures: loaded sprites found by name, and renderers made for them. A picture may name a material,
    /// otherwise it draws with a plain sprite material made once and kept until teardown.
    /// </summary>
    internal static class Pictures
    {
        static Pictures()
        {
            // the plain material is made by the kit and the sprite names can change across a reload,
            // so both are let go on the way out
            Kit.OnTeardown("pictures", () =>
            {
                Kit.DestroyMade(plain);
                plain = null;
                sprites = null;
            });
        }

        static Dictionary<string, Sprite> sprites;
        static Material plain;

        /// <summary>The loaded sprite of that name; otherwise null, with loaded names like it in why.</summary>
        public static Sprite Find(string name, out string why)
        {
            why = "";
            // A miss rescans every loaded sprite, so sprites loaded since the last scan are picked
            // up.
            if (sprites == null || !sprites.TryGetValue(name, out Sprite cached) || cached == null)
                Rebuild();
            if (sprites.TryGetValue(name, out Sprite sprite) && sprite != null)
                return sprite;

            // Suggestions match on the first six characters, ignoring case, and stop at 24: asking
            // for "BossWingLeft" lists loaded names containing "bosswi".
            string key = name.Length > 6 ? name.Substring(0, 6) : name;
            var close = sprites.Keys.Where(k => k.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0).Take(24);
            why = "no sprite " + name + "; loaded names like it: " + string.Join(", ", close);
            return null;
        }

        static void Rebuild()
        {
            sprites = new Dictionary<string, Sprite>();
            // FindObjectsOfTypeAll also returns assets outside any scene; where names repeat, the
            // first one returned wins.
            foreach (var sprite in Resources.FindObjectsOfTypeAll<Sprite>())
                if (sprite != null && !sprites.ContainsKey(sprite.name))
                    sprites[sprite.name] = sprite;
        }

        /// <summary>
        /// A renderer for a picture, on an object of its own. Pivot says which point of the picture sits on
        /// that object's point: none (the sprite's own pivot), "start" (its right edge), "end" (its left
        /// edge), or "start:0.3" (a place between, 0 the right edge and 1 the left). With a pivot the
        /// renderer sits on a child, so Root gives the object to move.
        /// </summary>
        public static SpriteRenderer Make(string spriteName, string material, string pivot, out string why)
        {
            var sprite = Find(spriteName ?? "", out why);
            if (sprite == null) return null;

            var go = new GameObject("Picture " + sprite.name);
            var holder = go;
            float pivotAt = 0f;
            // A "start:" value that does not parse as an invariant-culture number matches neither
            // edge below, so the sprite keeps its own pivot and gets no child.
            if (pivot != null && pivot.StartsWith("start:")
                && float.TryParse(pivot.Substring(6), NumberStyles.Float,
                    CultureInfo.InvariantCulture, out float at))
            {
                pivotAt = Mathf.Clamp01(at);
                pivot = "start";
            }
            if (pivot == "start" || pivot == "end")
            {
                // a child shifted so the chosen edge of the sprite lands on the parent's point
                holder = new GameObject("Picture Drawing");
                holder.transform.SetParent(go.transform, false);
                var bounds = sprite.bounds;   // local to the sprite, its origin the anchor it was given
                // ends is the sprite-space x that lands on the parent: for bounds from -1 to 1,
                // "start:0.3" gives 1 - 0.3 * 2 = 0.4 and a child at x -0.4, while "end" gives -1
                // and a child at x 1; y is always centred.
                float ends = pivot == "start"
                    ? bounds.max.x - pivotAt * bounds.size.x : bounds.min.x;
                holder.transform.localPosition = new Vector3(-ends, -bounds.center.y, 0f);
            }
            var sr = holder.AddComponent<SpriteRenderer>();
            sr.sprite = sprite;
            // a picture with no material of its own, or one that is not found, draws with the plain
            // sprite material
            var mat = !string.IsNullOrEmpty(material) ? Spray.FindMaterial(material) : null;
            if (mat == null)
            {
                // Made at most once and shared by every plain picture, so changing it changes them
                // all; if the shader is not found, nothing is assigned and the renderer keeps its
                // default.
                if (plain == null)
                {
                    var shader = Shader.Find("Sprites/Default");
                    if (shader != null)
                        plain = new Material(shader) { name = "Picture Plain" };
                }
                mat = plain;
            }
            if (mat != null) sr.sharedMaterial = mat;
            return sr;
        }

        /// <summary>The object to move, keep, or destroy: a picture drawn about a pivot has a holder above its renderer.</summary>
        public static GameObject Root(SpriteRenderer sr)
        {
            // This depends on the child name given in Make; a renderer under any other parent
            // counts as its own root.
            return sr.transform.parent != null && sr.gameObject.name == "Picture Drawing"
                ? sr.transform.parent.gameObject : sr.gameObject;
        }
    }
}
