/*
 * Keeps a fixed set of sprite-animator copies and hands them out in turn to play clips at a
 * position, scale, mirror and angle. The constructor clones a template under an inactive holder
 * and strips each clone down to its animator and sprite. It also wires each copy to hide itself
 * when its clip completes. FromHornet and FromLibrary find or build that template, while Clip and
 * Cut produce once-playing frame ranges cached by name and range. Measure borrows the first copy
 * to read renderer bounds, Largest folds that over every frame, and Quiet hides everything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BossKit.Core
{
    // A pool of tk2d FX copies. Copied off an FX under Hornet when she's there
    // (HeroController.instance is null in her menu), or built from a sprite animation library.
    // Every copy disables itself when its clip completes.

    internal sealed class TkFx
    {
        /// <summary>
        /// The animators Play cycles through; empty when construction bailed out, which makes Play
        /// return null and Measure return default bounds.
        /// </summary>
        private readonly List<tk2dSpriteAnimator> copies = new List<tk2dSpriteAnimator>();
        /// <summary>
        /// Keyed "name|from|to" after clamping, so requests that clamp to the same range share one
        /// cut clip.
        /// </summary>
        private readonly Dictionary<string, tk2dSpriteAnimationClip> cut = new Dictionary<string, tk2dSpriteAnimationClip>();
        /// <summary>
        /// Round-robin counter; it is bumped by every Play that doesn't reuse a valid `on`, and
        /// taken modulo the copy count.
        /// </summary>
        private int next;

        public tk2dSpriteAnimation Library { get; }

        // False when there was no template with an animator and a library to copy
        public bool Ready => copies.Count > 0;

        // `count` copies of `template`, dropped under `parent`. They are made under an inactive
        // holder so none of them wakes up active.
        public TkFx(GameObject template, Transform parent, int count, string name)
        {
            var ani = template != null ? template.GetComponent<tk2dSpriteAnimator>() : null;
            // Bailing here leaves Library null and the pool empty, so Ready is false.
            if (ani == null || ani.Library == null) return;

            Library = ani.Library;
            var pen = new GameObject(name + " (building)");
            pen.SetActive(false);
            for (var c = 0; c < count; c++)
            {
                var fx = UnityEngine.Object.Instantiate(template, pen.transform);
                fx.name = name;
                //children and other behaviours go; the animator and the sprite are the attack
                foreach (Transform piece in fx.transform)
                    UnityEngine.Object.Destroy(piece.gameObject);
                foreach (var b in fx.GetComponents<Behaviour>())
                    if (!(b is tk2dSpriteAnimator) && !(b is tk2dBaseSprite))
                        UnityEngine.Object.Destroy(b);
                fx.SetActive(false);
                // With worldPositionStays false the clone keeps the template's local position,
                // rotation and scale under the new parent.
                fx.transform.SetParent(parent, false);
                var a = fx.GetComponent<tk2dSpriteAnimator>();
                a.Library = Library;
                a.playAutomatically = false;
                // The lambda captures this iteration's own `a`, so each copy hides only itself.
                a.AnimationCompleted = (_, __) => a.gameObject.SetActive(false);
                copies.Add(a);
            }
            // The copies were already moved under `parent`, so only the empty holder goes.
            UnityEngine.Object.Destroy(pen);
        }

        // A copy off a named FX under Hornet, so her menu (no instance) gets nothing
        public static TkFx FromHornet(string path, Transform parent, int count, string name)
        {
            var hero = HeroController.instance;
            var src = hero != null ? hero.transform.Find(path) : null;
            return new TkFx(src != null ? src.gameObject : null, parent, count, name);
        }

        // The boss builds its own off the sprite library — the sprite starts on the first clip's first
        // frame, and the room doesn't depend on Hornet's scene at all.
        public static TkFx FromLibrary(string library, Transform parent, int count, string name, Renderer like = null)
        {
            var lib = BossKit.Core.Library.Get(library);
            // The first clip that has at least one frame; its first frame becomes the template
            // sprite's starting image.
            var first = lib != null ? Array.Find(lib.clips, c => c != null && c.frames != null && c.frames.Length > 0) : null;
            if (lib == null || first == null)
            {
                Kit.Log.LogWarning("tkfx: library " + library + " not loaded; " + name + " is left out");
                // A null template with a count of zero yields a pool with Ready false.
                return new TkFx(null, parent, 0, name);
            }
            var template = new GameObject(name + " (template)");
            template.SetActive(false);
            tk2dBaseSprite.AddComponent<tk2dSprite>(template, first.frames[0].spriteCollection, first.frames[0].spriteId);
            template.AddComponent<tk2dSpriteAnimator>().Library = lib;
            var mr = template.GetComponent<MeshRenderer>();
            // Same sorting layer as `like`, one order above it, so a renderer at order 5 gives
            // copies at order 6.
            if (mr != null && like != null) { mr.sortingLayerID = like.sortingLayerID; mr.sortingOrder = like.sortingOrder + 1; }
            var fx = new TkFx(template, parent, count, name);
            // The template only serves as the thing cloned; the copies already exist under
            // `parent`.
            UnityEngine.Object.Destroy(template);
            return fx;
        }

        // The largest drawn size over the clip's frames, measured at unit scale.
        public Vector2 Largest(tk2dSpriteAnimationClip clip)
        {
            var best = Vector2.zero;
            if (clip == null) return best;
            for (var f = 0; f < clip.frames.Length; f++)
            {
                // Each frame goes through Measure, which borrows copy 0 and leaves it hidden; an
                // empty pool gives zero for every frame.
                var b = Measure(clip, f, Vector2.one);
                best = Vector2.Max(best, new Vector2(b.size.x, b.size.y));
            }
            return best;
        }

        // A named clip as-is when it is whole and plays once, otherwise a range of its frames cut once and reused.
        public tk2dSpriteAnimationClip Clip(string name, int from = 0, int to = -1)
        {
            var whole = Library != null ? Library.GetClipByName(name) : null;
            if (whole == null || whole.frames == null || whole.frames.Length == 0) return null;
            var last = whole.frames.Length - 1;
            from = Mathf.Clamp(from, 0, last);
            // A negative `to` means through the last frame: with 10 frames, Clip("x", 3) gives
            // 3..9 and Clip("x", 12, 20) clamps to 9..9.
            to = to < 0 ? last : Mathf.Clamp(to, 0, last);
            // A whole clip that loops still gets cut, since a cut plays once and its completion is
            // what hides the copy.
            if (from == 0 && to == last && whole.wrapMode == tk2dSpriteAnimationClip.WrapMode.Once) return whole;
            var key = $"{name}|{from}|{to}";
            // The assignment expression stores the new cut and returns it in one step.
            return cut.TryGetValue(key, out var clip) ? clip : cut[key] = Cut(whole, from, to);
        }

        // Frames from->to inclusive, in either order. Frames are copied so we never hang onto a
        // library's own frames. The cut clip plays once.
        public static tk2dSpriteAnimationClip Cut(tk2dSpriteAnimationClip whole, int from, int to)
        {
            var last = whole.frames.Length - 1;
            from = Mathf.Clamp(from, 0, last);
            to = Mathf.Clamp(to, 0, last);
            // A reversed range plays backwards: from 5 to 2 gives frames 5, 4, 3, 2.
            var step = to >= from ? 1 : -1;
            var frames = new List<tk2dSpriteAnimationFrame>();
            for (var i = from; ; i += step)
            {
                var f = new tk2dSpriteAnimationFrame();
                f.CopyFrom(whole.frames[i], false);
                frames.Add(f);
                // The check comes after the add so `to` itself is included; from == to yields a
                // single frame.
                if (i == to) break;
            }
            return new tk2dSpriteAnimationClip
            {
                name = $"{whole.name} {from}-{to}",
                fps = whole.fps,
                frames = frames.ToArray(),
                wrapMode = tk2dSpriteAnimationClip.WrapMode.Once,
            };
        }

        // Return the copy it played on so the caller can track it and pass it back as `on`.
        // Mirror flips the x scale.
        public tk2dSpriteAnimator Play(tk2dSpriteAnimationClip clip, Vector3 at, Vector2 scale,
                                       bool mirror = false, float angle = 0, tk2dSpriteAnimator on = null)
        {
            if (clip == null || copies.Count == 0) return null;
            // `on` is reused only if it belongs to this pool; otherwise the next copy in turn is
            // taken, even if it is still playing.
            var ani = on != null && copies.Contains(on) ? on : copies[next++ % copies.Count];
            var go = ani.gameObject;
            go.SetActive(false);
            go.transform.position = at;
            go.transform.rotation = Quaternion.Euler(0, 0, angle);
            // Mirror negates only x and z stays 1: scale (2, 3) mirrored gives (-2, 3, 1).
            go.transform.localScale = new Vector3(mirror ? -scale.x : scale.x, scale.y, 1);
            go.SetActive(true);

            //re-enable the renderer every play
            var mr = go.GetComponent<MeshRenderer>();
            if (mr != null) mr.enabled = true;
            ani.Play(clip);
            // Playing from frame 0 restarts the clip even when it is already the animator's
            // current one.
            ani.PlayFromFrame(0);
            return ani;
        }

        // The renderer's bounds with the first copy paused on a frame at the origin; the copy is hidden and put back where it was
        public Bounds Measure(tk2dSpriteAnimationClip clip, int frame, Vector2 scale)
        {
            if (clip == null || copies.Count == 0) return default;
            var ani = copies[0];
            var go = ani.gameObject;
            // Only the position is saved and restored; the scale set below stays on the copy until
            // a later Play sets its own.
            var placed = go.transform.position;
            go.transform.position = Vector3.zero;
            go.transform.localScale = new Vector3(scale.x, scale.y, 1);
            go.SetActive(true);
            ani.Play(clip);
            ani.PlayFromFrame(Mathf.Clamp(frame, 0, clip.frames.Length - 1));
            ani.Pause();
            // World-space bounds at the origin, with the given scale and whatever rotation the
            // copy already has.
            var b = go.GetComponent<Renderer>() != null ? go.GetComponent<Renderer>().bounds : default;
            ani.Resume();
            // Resume before Stop leaves the animator stopped rather than paused.
            ani.Stop();
            go.SetActive(false);
            go.transform.position = placed;
            return b;
        }

        // Hides every copy
        public void Quiet()
        {
            // Unity's null check skips copies whose objects have been destroyed.
            foreach (var ani in copies)
                if (ani != null) ani.gameObject.SetActive(false);
        }
    }
}
