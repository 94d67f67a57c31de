/*
 * Adds clips to a body's 2D Toolkit animation library, always working in a per-body copy made by
 * OwnLibrary so the original library's clip array is left unchanged. Add builds plain clips that
 * show named drawings one frame each. Splice stitches runs of existing clips or named drawings
 * into one clip at a single base rate, stretching slower runs with held frames and carrying or
 * adding events. FromJson reads one splice spec and SpliceAll reads every spec embedded in the
 * assembly. Every change to a library's clip array is followed by Relist, since the library's name
 * lookup would otherwise miss the new clips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using HarmonyLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace BossKit.Core;

internal static class Clips
{
    /// <summary>The body's own copy of its animation library, made on first use so that clips added to it reach no other body.</summary>
    public static tk2dSpriteAnimation OwnLibrary(GameObject body)
    {
        tk2dSpriteAnimator animator = body.GetComponent<tk2dSpriteAnimator>();
        if (animator == null || animator.Library == null) return null;

        // The copy is recognised by this suffix on its name, so a second call returns the copy
        // made by the first instead of copying again.
        string own = " (" + Kit.Tag + ")";
        if (animator.Library.name.EndsWith(own, StringComparison.Ordinal)) return animator.Library;

        // The copy lives on an inactive child of the body, so it is destroyed along with the body.
        GameObject holder = new GameObject(animator.Library.name + own);
        holder.transform.SetParent(body.transform, false);
        holder.SetActive(false);

        tk2dSpriteAnimation library = holder.AddComponent<tk2dSpriteAnimation>();
        library.name = holder.name;
        // Clone copies only the array, so the clip objects are still shared with the original
        // library. Only clips appended to this array stay local to the body.
        library.clips = (tk2dSpriteAnimationClip[])animator.Library.clips.Clone();
        Relist(library);
        animator.Library = library;
        return library;
    }

    /// <summary>Clips made of the body's drawings, one frame each; a clip whose name is already taken is left as it is.</summary>
    public static int Add(GameObject body, params Spec[] specs)
    {
        tk2dSpriteAnimation library = OwnLibrary(body);
        if (library == null) return 0;

        // Maps each drawing name to a frame, taken from every frame of every clip; when two frames
        // show the same drawing the later one wins. A drawing that appears in no clip is not found
        // here, unlike FindDrawing, which also asks the sheets by name.
        Dictionary<string, tk2dSpriteAnimationFrame> drawings = new Dictionary<string, tk2dSpriteAnimationFrame>();

        foreach (tk2dSpriteAnimationClip clip in library.clips)
            if (clip?.frames != null) foreach (tk2dSpriteAnimationFrame frame in clip.frames)
                if (frame?.spriteCollection != null)
                {
                    tk2dSpriteDefinition[] defs = frame.spriteCollection.spriteDefinitions;
                    if (frame.spriteId >= 0 && frame.spriteId < defs.Length) drawings[defs[frame.spriteId].name] = frame;
                }

        List<tk2dSpriteAnimationClip> clips = new List<tk2dSpriteAnimationClip>(library.clips);
        int made = 0;

        foreach (Spec spec in specs)
        {
            // The check runs against the growing list, so a name added earlier in the same call is
            // skipped too.
            if (clips.Exists(c => c != null && c.name == spec.Name)) continue;

            List<tk2dSpriteAnimationFrame> frames = new List<tk2dSpriteAnimationFrame>();
            string missing = null;

            foreach (string name in spec.Drawings)
            {
                // One missing drawing drops the whole spec, but the remaining specs are still
                // tried.
                if (!drawings.TryGetValue(name, out tk2dSpriteAnimationFrame f)) { missing = name; break; }
                // Fresh frames carry only the drawing, never the source frame's event.
                frames.Add(new tk2dSpriteAnimationFrame { spriteCollection = f.spriteCollection, spriteId = f.spriteId });
            }

            if (missing != null) { Kit.Log.LogWarning($"clips: {spec.Name} not made; {body.name} has no drawing called {missing}"); continue; }

            clips.Add(new tk2dSpriteAnimationClip
            {
                name = spec.Name,
                fps = spec.Fps,
                loopStart = 0,
                wrapMode = spec.Loops ? tk2dSpriteAnimationClip.WrapMode.Loop : tk2dSpriteAnimationClip.WrapMode.Once,
                frames = frames.ToArray()
            });
            made++;
        }

        library.clips = clips.ToArray();
        Relist(library);
        return made;
    }

    /// <summary>
    /// Splices every embedded resource named BossKit.clips.*.json onto the body and counts those
    /// that yield a clip. A spec whose name already exists also counts, because Splice returns the
    /// existing clip. A resource that fails to parse or convert is logged and skipped without
    /// stopping the rest.
    /// </summary>
    public static int SpliceAll(GameObject body)
    {
        int made = 0;
        Assembly kit = typeof(Clips).Assembly;

        foreach (string res in kit.GetManifestResourceNames())
        {
            if (!res.StartsWith("BossKit.clips.", StringComparison.Ordinal) || !res.EndsWith(".json", StringComparison.Ordinal)) continue;

            try
            {
                using (Stream s = kit.GetManifestResourceStream(res))
                {
                    if (s == null) continue;
                    using (StreamReader r = new StreamReader(s))
                        if (FromJson(body, JObject.Parse(r.ReadToEnd())) != null) made++;
                }
            }
            catch (Exception e) { Kit.Log.LogWarning($"clips: {res} unreadable: {e.Message}"); }
        }

        return made;
    }

    /// <summary>A clip spliced from a JSON spec: {name, base, loop, loopStart, runs:[{clip, from, to, reverse, fps, keepEvents, drawings, holds:{i: n}, events:{i: name}}]}.</summary>
    public static tk2dSpriteAnimationClip FromJson(GameObject body, JObject j)
    {
        List<Segment> runs = new List<Segment>();

        foreach (JToken t in (j["runs"] as JArray) ?? new JArray())
            if (t is JObject r)
            {
                // Defaults are from 0, to -1 (the source's last frame), keepEvents true, and fps
                // 0, which later means the source clip's own rate, or the base rate for a drawings
                // run.
                Segment run = new Segment
                {
                    Clip = (string)r["clip"],
                    From = (int?)r["from"] ?? 0,
                    To = (int?)r["to"] ?? -1,
                    Reverse = (bool?)r["reverse"] ?? false,
                    Fps = (float?)r["fps"] ?? 0,
                    KeepEvents = (bool?)r["keepEvents"] ?? true,
                    Drawings = r["drawings"] is JArray d ? d.Select(x => (string)x).ToArray() : null
                };

                // Hold and event keys are pose indexes in the run as played, after any reverse.
                // Keys that are not integers are ignored, but a hold value that cannot be
                // converted to an integer throws, which SpliceAll catches and logs.
                if (r["holds"] is JObject h)
                    foreach (JProperty p in h.Properties())
                        if (int.TryParse(p.Name, out int i)) run.Holds[i] = (int)p.Value;

                if (r["events"] is JObject e)
                    foreach (JProperty p in e.Properties())
                        if (int.TryParse(p.Name, out int i)) run.Events[i] = (string)p.Value ?? "";

                runs.Add(run);
            }

        // Top-level defaults are name Splice, base 12 fps, no loop, and loop start 0.
        return Splice(body, (string)j["name"] ?? "Splice", (float?)j["base"] ?? 12f, (bool?)j["loop"] ?? false, (int?)j["loopStart"] ?? 0, runs.ToArray());
    }

    /// <summary>
    /// One Add request: a clip name, its rate and the drawings shown in order, one frame each.
    /// Loops picks Loop over Once.
    /// </summary>
    internal sealed class Spec
    {
        public readonly string Name; public readonly float Fps; public bool Loops { get; set; } public readonly string[] Drawings;
        public Spec(string name, float fps, params string[] drawings) { Name = name; Fps = fps; Drawings = drawings; }
    }

    /// <summary>
    /// Same as the overload below, with the loop returning to frame 0.
    /// </summary>
    public static tk2dSpriteAnimationClip Splice(GameObject body, string name, float baseFps, bool loops, params Segment[] runs)
        => Splice(body, name, baseFps, loops, 0, runs);

    /// <summary>
    /// Builds the clip run by run at baseFps. If a clip with this name exists it is returned as it
    /// is and the runs are ignored. If any run cannot be resolved, nothing is added and null is
    /// returned.
    /// </summary>
    public static tk2dSpriteAnimationClip Splice(GameObject body, string name, float baseFps, bool loops, int loopStart, params Segment[] runs)
    {
        tk2dSpriteAnimation library = OwnLibrary(body);
        if (library == null) { Kit.Log.LogWarning($"clips: {body.name} has no animator to splice {name} for"); return null; }

        tk2dSpriteAnimationClip existing = library.GetClipByName(name);
        if (existing != null) return existing;

        List<tk2dSpriteAnimationFrame> frames = new List<tk2dSpriteAnimationFrame>();

        foreach (Segment run in runs)
        {
            List<tk2dSpriteAnimationFrame> poses = RunFrames(body, library, run, out float fps, out string why);
            if (poses == null) { Kit.Log.LogWarning($"clips: {name} not made: {why}"); return null; }

            // A run with no rate of its own (a drawings run without fps, or a source clip at 0
            // fps) plays one game frame per pose at the base rate.
            if (fps <= 0) fps = baseFps;
            if (fps > baseFps + 0.01f) Kit.Log.LogWarning($"clips: {name}: a run at {fps} fps is faster than the splice's base {baseFps}: it is played at {baseFps} (slower than drawn)");
            // This is the number of game frames per pose. With base 24 and a run at 10, step is
            // 2.4 and the carry below gives holds 2, 3, 2, 3, 2, so five poses take 12 frames,
            // half a second, as at 10 fps.
            float step = baseFps / Mathf.Max(0.01f, fps);
            float carry = 0;

            for (int i = 0; i < poses.Count; i++)
            {
                // each pose is held base/run fps frames, the rounding carried so the holds spread evenly across the run
                carry += step;
                // Each pose gets at least one frame, so a run faster than the base never drops
                // poses and plays slower instead.
                int hold = Mathf.Max(1, Mathf.RoundToInt(carry));
                carry -= hold;
                // Extra holds are added after the rounding and are not carried. Negative values
                // add nothing.
                if (run.Holds.TryGetValue(i, out int extra)) hold += Mathf.Max(0, extra);

                tk2dSpriteAnimationFrame f = poses[i];

                for (int k = 0; k < hold; k++)
                {
                    bool first = k == 0;
                    tk2dSpriteAnimationFrame copy = new tk2dSpriteAnimationFrame { spriteCollection = f.spriteCollection, spriteId = f.spriteId };

                    // an event is a hook the pose carries (a strike, a sound, a return): it survives the splice only on the first frame of the held span, where the poses began
                    if (first && run.KeepEvents && f.triggerEvent)
                    {
                        copy.triggerEvent = true;
                        copy.eventInfo = f.eventInfo;
                        copy.eventInt = f.eventInt;
                        copy.eventFloat = f.eventFloat;
                    }

                    // A named event from the spec is applied after the kept one, so it replaces
                    // the kept event's name while the kept int and float stay.
                    if (first && run.Events.TryGetValue(i, out string ev)) { copy.triggerEvent = true; copy.eventInfo = ev; }
                    frames.Add(copy);
                }
            }
        }

        // Reached when no run gave a pose, such as an empty runs list or a drawings run with no
        // names.
        if (frames.Count == 0) { Kit.Log.LogWarning($"clips: {name} not made: no frames"); return null; }

        // loopStart counts spliced frames, holds included, not poses: if the first pose is held 3
        // frames, the second pose starts at frame 3. The wrap mode is picked from the unclamped
        // value, then the index is clamped into the frames.
        tk2dSpriteAnimationClip clip = new tk2dSpriteAnimationClip
        {
            name = name,
            fps = baseFps,

            // LOOP FROM A BEAT: a clip with a loop start above zero loops back to that frame rather than to its first
            loopStart = Mathf.Clamp(loopStart, 0, frames.Count - 1),
            wrapMode = loops ? (loopStart > 0 ? tk2dSpriteAnimationClip.WrapMode.LoopSection : tk2dSpriteAnimationClip.WrapMode.Loop) : tk2dSpriteAnimationClip.WrapMode.Once,
            frames = frames.ToArray()
        };

        // The clip is appended, then Relist runs so GetClipByName finds it.
        List<tk2dSpriteAnimationClip> clips = new List<tk2dSpriteAnimationClip>(library.clips) { clip };
        library.clips = clips.ToArray();
        Relist(library);
        return clip;
    }

    /// <summary>
    /// Resolves one run to the frames it shows, in play order, and to the run's rate. Returns null
    /// with a reason when a drawing or clip is missing. For clip runs the frames are the library's
    /// own, so Splice copies them rather than editing them.
    /// </summary>
    private static List<tk2dSpriteAnimationFrame> RunFrames(GameObject body, tk2dSpriteAnimation library, Segment run, out float fps, out string why)
    {
        fps = run.Fps;
        why = ""; List<tk2dSpriteAnimationFrame> poses = new List<tk2dSpriteAnimationFrame>();

        // A RUN OF DRAWINGS: a body's drawings in sequence, one frame each
        if (run.Drawings != null)
        {
            foreach (string name in run.Drawings)
            {
                tk2dSpriteAnimationFrame f = FindDrawing(body, library, name);
                if (f == null) { why = $"{body.name} has no drawing called {name}"; return null; }
                poses.Add(f);
            }
            return poses;
        }

        tk2dSpriteAnimationClip source = run.Clip != null ? library.GetClipByName(run.Clip) : null;
        if (source == null || source.frames == null || source.frames.Length == 0) { why = $"{body.name} has no clip called {run.Clip}"; return null; }

        // A To below zero means the last frame, and a larger To is cut down to it. From is clamped
        // into 0..to, so a clip run always has at least one frame: with 10 frames, From 3 and To
        // -1 give frames 3 to 9, while From 12 with To 5 gives frame 5 alone.
        int to = run.To < 0 ? source.frames.Length - 1 : Mathf.Min(run.To, source.frames.Length - 1);
        for (int f = Mathf.Clamp(run.From, 0, to); f <= to; f++) poses.Add(source.frames[f]);
        // Reversing after the slice turns 3..9 into 9..3, and Holds and Events then index this
        // reversed order.
        if (run.Reverse) poses.Reverse();

        // A clip run without a rate takes the source clip's rate.
        if (fps <= 0) fps = source.fps;
        else if (fps > source.fps + 0.01f) Kit.Log.LogWarning($"clips: a run of {source.name} at {fps} fps is faster than drawn ({source.fps}): Gate 6");
        return poses;
    }

    /// <summary>Where a named drawing's frame is held among a body's loaded sheets: ITS OWN FIRST, then any sheet the body carries.</summary>
    public static tk2dSpriteAnimationFrame FindDrawing(GameObject body, tk2dSpriteAnimation library, string name)
    {
        // Gathers every sheet that a clip frame uses while looking for a frame that already shows
        // the drawing. The body's own sprite sheet is added afterwards.
        HashSet<tk2dSpriteCollectionData> sheets = new HashSet<tk2dSpriteCollectionData>();

        foreach (tk2dSpriteAnimationClip clip in library.clips)
            if (clip?.frames != null) foreach (tk2dSpriteAnimationFrame frame in clip.frames)
                if (frame?.spriteCollection != null)
                {
                    sheets.Add(frame.spriteCollection);
                    tk2dSpriteDefinition[] defs = frame.spriteCollection.spriteDefinitions;
                    if (frame.spriteId >= 0 && frame.spriteId < defs.Length && defs[frame.spriteId].name == name)
                        return new tk2dSpriteAnimationFrame { spriteCollection = frame.spriteCollection, spriteId = frame.spriteId };
                }

        tk2dBaseSprite sprite = body.GetComponent<tk2dBaseSprite>();
        if (sprite != null && sprite.Collection != null) sheets.Add(sprite.Collection);

        // A HashSet keeps no set order, so when several sheets hold the name, which one answers is
        // not fixed. Either way the returned frame is new and carries no event.
        foreach (tk2dSpriteCollectionData sheet in sheets)
        {
            int id = sheet.GetSpriteIdByName(name, -1);
            if (id >= 0) return new tk2dSpriteAnimationFrame { spriteCollection = sheet, spriteId = id };
        }

        return null;
    }

    /// <summary>The name of the drawing shown on a frame of one of the body's clips, or null.</summary>
    public static string DrawingName(GameObject body, string clip, int index)
    {
        // Looks the clip up through the animator, so it sees whatever library the animator holds,
        // which is the body's copy once OwnLibrary has run.
        tk2dSpriteAnimator animator = body.GetComponent<tk2dSpriteAnimator>();
        tk2dSpriteAnimationClip c = animator != null ? animator.GetClipByName(clip) : null;
        if (c == null || index < 0 || index >= c.frames.Length) return null;

        tk2dSpriteAnimationFrame f = c.frames[index];
        tk2dSpriteDefinition[] defs = f.spriteCollection != null ? f.spriteCollection.spriteDefinitions : null;
        // Returns null when the frame has no sheet or its id lies outside the sheet's definitions.
        return defs != null && f.spriteId >= 0 && f.spriteId < defs.Length ? defs[f.spriteId].name : null;
    }

    /// <summary>The library keeps a lookup of its clips; it is marked stale and rebuilt so new clips are found.</summary>
    private static void Relist(tk2dSpriteAnimation library) { Traverse.Create(library).Field("isValid").SetValue(false); library.ValidateLookup(); }

    /// <summary>
    /// One piece of a splice: either a slice of an existing clip (Clip, From, To, Reverse) or, when
    /// Drawings is set, a list of named drawings.
    /// </summary>
    internal sealed class Segment
    {
        /// <summary>
        /// A To of -1 means up to the clip's last frame.
        /// </summary>
        public string Clip; public int From, To = -1; public bool Reverse;

        // holds: a pose kept a number of extra game frames
        public readonly Dictionary<int, int> Holds = new Dictionary<int, int>();

        // drawings: when set, the run is these drawings, and the Clip/From/To run is not used
        public string[] Drawings; public float Fps;

        /// <summary>
        /// When true, the source frames' own events survive on the first frame of each held pose.
        /// </summary>
        public bool KeepEvents = true;
        /// <summary>
        /// Named events placed on the first frame of the pose at that index, replacing a kept
        /// event's name.
        /// </summary>
        public readonly Dictionary<int, string> Events = new Dictionary<int, string>();
    }
}
