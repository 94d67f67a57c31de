/*
 * Loads JSON effect recipes into a book keyed by name, and plays each one as a set of timed layers
 * on an anchor transform. Load reads the built-in resources and then the recipes folder, and asks
 * Library and Borrow for the assets the layers name. When live recipes are on, it starts a file
 * watcher whose events only mark the book dirty, and the static Tick rereads the book on the main
 * thread. Play or PlayData creates a GameObject carrying a Player, and Begin turns every layer
 * spec into a Layer with its own clock. Each Player Tick starts the layers that are due through
 * Make and drives their place, turn, scale and colour from keyframes. Once its clock passes the
 * computed end it calls Stop, which puts back what the layers changed and destroys what they made.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BossKit.Fight;
using BossKit.World;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace BossKit.Core;

/// <summary>
/// Plays a recipe at an anchor. Reads the built-in recipes and every *.json in Plugins/recipes/, so a new
/// .json is the next effect, no code. Recipes are plain JSON.
/// </summary>
internal static class Recipe
{
    /// <summary>
    /// A manifest resource counts as a built-in recipe only if its name starts with this prefix and
    /// ends in ".json". The part in between becomes its fallback name.
    /// </summary>
    private const string Embedded = "BossKit.recipes.";
    /// <summary>
    /// Read fills this book from scratch each time. Has, Get, Spec and Play look recipes up in it
    /// by the key Add gave them.
    /// </summary>
    private static readonly Dictionary<string, JObject> book = new();
    private static FileSystemWatcher watch;
    /// <summary>
    /// The watcher callbacks set this flag on their own threads, and the static Tick reads and
    /// clears it on the main thread, which is why it is volatile.
    /// </summary>
    private static volatile bool dirty;
    private static string dir = "";

    /// <summary>Read the recipes and start watching recipes/, so a saved file takes effect without the game closing.</summary>
    public static void Load(string pluginDir)
    {
        // The folder path has to be set before Read, because Read checks this same path for user
        // files.
        dir = Path.Combine(pluginDir, "recipes");
        // Spray's log hook is replaced with one that drops every message.
        Spray.Log = _ => { };
        Picks.Load(pluginDir);
        Pack.Load(pluginDir);
        Read();

        // Asks in advance for every asset a loaded layer names, so later plays can look them up.
        // Only the recipes in the book at this point are asked for.
        foreach (JObject r in book.Values)
        {
            foreach (JObject L in (r["layers"] as JArray ?? new JArray()).OfType<JObject>())
            {
                // Only clip layers that name a library, and prefab or sound layers that name a
                // bundle, are asked for. A prefab layer passes its "also" list along with its name
                // and bundle, or an empty array when there is none.
                if ((string)L["kind"] == "clip" && L["library"] != null) Library.Ask((string)L["library"]);
                if ((string)L["kind"] == "prefab" && L["bundle"] != null)
                    Borrow.Ask<GameObject>((string)L["name"], (string)L["bundle"], ((L["also"] as JArray ?? new JArray()).Select(x => (string)x)).ToArray());
                if ((string)L["kind"] == "sound" && L["bundle"] != null) Borrow.Ask<AudioClip>((string)L["name"], (string)L["bundle"]);
            }
        }

        // With live recipes off, no watcher is made. The static Tick then returns at once, so
        // neither file edits nor F10 reload the book.
        if (!Kit.LiveRecipes()) return;

        try
        {
            // The folder is created first so the watcher has a path to watch. Any failure here is
            // logged, and recipes still play without reloading.
            Directory.CreateDirectory(dir);
            watch = new FileSystemWatcher(dir, "*.json") { NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite, EnableRaisingEvents = true };
            // Every event only marks the book dirty, so a burst of saves collapses into one reread
            // on the next Tick, on the main thread.
            watch.Changed += (_, _) => dirty = true;
            watch.Created += (_, _) => dirty = true;
            watch.Deleted += (_, _) => dirty = true;
            watch.Renamed += (_, _) => dirty = true;
            // On teardown the watcher is disposed and cleared. The static Tick then sees null and
            // stops rereading.
            Kit.OnTeardown("recipe watch", () => { watch?.Dispose(); watch = null; });
        }
        catch (Exception e) { Kit.Log.LogWarning($"recipe: not watching {dir} ({e.Message})"); }
    }

    /// <summary>
    /// The recipes, filed under their "name": the ones compiled inside and then the files in
    /// Plugins/recipes/. Either kind replaces one already read, so a file over a built-in wins.
    /// </summary>
    private static void Read()
    {
        // The book is emptied first, so a recipe found in neither source is gone after a reread
        // rather than kept from before.
        book.Clear();
        int fromInside = 0, fromFiles = 0;
        var asm = typeof(Recipe).Assembly;
        foreach (var name in asm.GetManifestResourceNames())
        {
            // A resource named "BossKit.recipes.slash.json" passes this filter, while any other
            // resource in the assembly is skipped.
            if (!name.StartsWith(Embedded, StringComparison.Ordinal) || !name.EndsWith(".json", StringComparison.Ordinal)) continue;
            try
            {
                using var s = asm.GetManifestResourceStream(name);
                // A name listed without a readable stream is skipped, and is not counted.
                if (s == null) continue;
                using var reader = new StreamReader(s);
                // The fallback name is the resource name with the prefix and ".json" cut off:
                // "BossKit.recipes.slash.json" gives "slash". A parse error is caught per
                // resource, so one bad built-in does not stop the others.
                Add(JObject.Parse(reader.ReadToEnd()), name.Substring(Embedded.Length, name.Length - Embedded.Length - ".json".Length));
                fromInside++;
            }
            catch (Exception e) { Kit.Log.LogWarning($"recipe: built-in {name} unreadable: {e.Message}"); }
        }
        // User files are read after the built-ins, so a file whose recipe name matches a built-in
        // replaces it in the book. With no folder, only the built-ins are loaded.
        if (Directory.Exists(dir))
        {
            foreach (var f in Directory.GetFiles(dir, "*.json"))
            {
                // A file's fallback name is its file name without the extension. Each file is
                // parsed on its own, and an unreadable one is logged and left out.
                try { Add(JObject.Parse(File.ReadAllText(f)), Path.GetFileNameWithoutExtension(f)); fromFiles++; }
                catch (Exception e) { Kit.Log.LogWarning($"recipe: {Path.GetFileName(f)} unreadable: {e.Message}"); }
            }
        }
    }

    /// <summary>
    /// A recipe's own "name" field wins over the fallback. When two recipes share a key, the one
    /// added last stays, and the order GetFiles returns files in is not fixed.
    /// </summary>
    private static void Add(JObject r, string fallbackName) { book[(string)r["name"] ?? fallbackName] = r; }

    /// <summary>Reread the folder when something under it changed, or when F10 is pressed.</summary>
    public static void Tick()
    {
        // Without a watcher, nothing is ever reread, and F10 does nothing either.
        if (watch == null) return;
        if (UnityEngine.Input.GetKeyDown(KeyCode.F10)) dirty = true;
        if (!dirty) return;
        // The flag is cleared before the reread, so a save that lands while Read runs marks the
        // book again for the next Tick.
        dirty = false;
        Read();
    }

    /// <summary>True when a recipe with this name is loaded.</summary>
    public static bool Has(string name) => book.ContainsKey(name);

    /// <summary>The recipe itself, by name.</summary>
    public static JObject Get(string name) => book.TryGetValue(name, out var r) ? r : null;

    /// <summary>Any layer of a recipe, found by its id.</summary>
    public static JObject Spec(string name, string id)
    {
        if (!book.TryGetValue(name, out var r)) return null;
        // Returns the first layer whose "id" matches. It is null when the recipe is missing, has
        // no "layers" array, or has no layer with that id.
        return (r["layers"] as JArray ?? new JArray()).OfType<JObject>().FirstOrDefault(l => (string)l["id"] == id);
    }

    /// <summary>
    /// A prefab by name and bundle: the recipe layer says which bundle a prefab lives in, so a search of the
    /// loaded objects is not the only way a recipe finds one.
    /// </summary>
    public static Func<string, string, GameObject> FindPrefab { get; set; }

    /// <summary>A player on recipe data given directly rather than a loaded recipe.</summary>
    public static Player PlayData(JObject r, Transform anchor, bool facingRight, string name)
    {
        // The player gets a fresh root object, not parented to the anchor. It follows the anchor
        // only through the positions Tick writes each frame.
        var go = new GameObject("Recipe " + name);
        var player = go.AddComponent<Player>();
        player.Begin(r, anchor, facingRight, name);
        return player;
    }

    /// <summary>
    /// An unknown name is logged and gives null, so callers must check the result before using the
    /// player.
    /// </summary>
    public static Player Play(string name, Transform anchor, bool facingRight)
    {
        if (!book.TryGetValue(name, out var r)) { Kit.Log.LogWarning($"recipe: no recipe {name}"); return null; }
        return PlayData(r, anchor, facingRight, name);
    }

    /// <summary>
    /// A high default execution order makes this component's Update and LateUpdate run after
    /// scripts of lower order in the same frame.
    /// </summary>
    [DefaultExecutionOrder(32000)]
    internal sealed class Player : MonoBehaviour
    {
        /// <summary>Where the layers start to stack when a SortLayer is set.</summary>
        public int SortBase { get; set; } = 31600;
        /// <summary>
        /// Layers keep their JSON order. That order decides the stacking order OntoStage hands out,
        /// and which layer another finds when it names one by id.
        /// </summary>
        private readonly List<Layer> layers = new();
        private string recipeName = "";

        /// <summary>The sorting layer everything in the recipe is put on, when set.</summary>
        public int? SortLayer { get; set; }

        /// <summary>The caller drives the clock through Tick instead of the frame.</summary>
        public bool Driven { get; set; }

        /// <summary>An extra turn, in degrees, added to every layer's place and rotation.</summary>
        public float BaseTurn { get; set; }

        /// <summary>
        /// Counts the objects already stacked by OntoStage or by a particle layer on a SortLayer,
        /// so each new one goes one order above the last.
        /// </summary>
        private int sorted;
        /// <summary>
        /// -1 means no frame of the current clip has been seen yet, so the next frame
        /// WatchAnimation sees walks from frame 0.
        /// </summary>
        private int seenFrame = -1;
        /// <summary>
        /// Each FSM name is looked up once. A name that is not found is cached as null, and a state
        /// moment naming it then never comes.
        /// </summary>
        private readonly Dictionary<string, PlayMakerFSM> machines = new();
        private readonly List<EchoCopy> echoes = new();

        private Transform anchor;
        /// <summary>
        /// The player's own clock in seconds, starting at 0. Tick advances it last, and Stop runs
        /// once it reaches end.
        /// </summary>
        private float t;
        private float end;
        /// <summary>
        /// Either +1 or -1. It multiplies every x offset and every turn, so a recipe written facing
        /// right mirrors when facing left.
        /// </summary>
        private float face;

        /// <summary>Move one part to a point given each frame, so it follows that point exactly.</summary>
        public void Place(string id, Vector3 world)
        {
            // Sets Point on every layer with that id. Tick then uses this point instead of the
            // anchor or the fixed start place, until it is set again.
            foreach (var l in layers) if ((string)l.S["id"] == id) l.Point = world;
        }

        private tk2dSpriteAnimator animr;
        private tk2dSpriteAnimationClip seenClip;
        private tk2dSpriteAnimationClip eventClip;                // the clip the last event came from
        private int eventFrame = -1;                              // the frame on it; the same frame twice is no new press
        private int eventOrdinal;                                 // which pass of that frame, to tell two notes on one frame apart
        /// <summary>The events of this frame, each with which pass of its frame it is, for several notes on one frame.</summary>
        private readonly List<(string, int)> heard = new();
        /// <summary>The frames the clip passed this tick, and whether each fires an event.</summary>
        private readonly List<(int, bool)> passed = new();

        /// <summary>
        /// Records whether the animation event was subscribed, so OnDestroy unsubscribes only what
        /// Begin added.
        /// </summary>
        private bool hooked;

        public void Begin(JObject r, Transform at, bool right, string name = "")
        {
            // The anchor must not be null here, because its components are read at once.
            anchor = at;
            recipeName = name;
            face = right ? 1f : -1f;
            // The first renderer on the anchor, or else in its children. Sort, glow, sprite and
            // particle layers take their sorting layer and order from it.
            body = at.GetComponent<Renderer>() ?? at.GetComponentInChildren<Renderer>();
            animr = at.GetComponent<tk2dSpriteAnimator>();
            if (animr != null)
            {
                // Animation events arrive through OnAnimEvent between ticks. They pile up in heard
                // until Tick clears them.
                animr.AnimationEventTriggeredEvent += OnAnimEvent;
                hooked = true;
            }
            foreach (JObject s in (r["layers"] as JArray ?? new JArray()).OfType<JObject>())
            {
                // Without "t" a layer starts at 0. Without "until" it gets 999, which Begin and
                // StartLayer treat as open-ended whenever it is 900 or more.
                var L = new Layer { S = s, T = (float?)s["t"] ?? 0f, Until = (float?)s["until"] ?? 999f, Keys = s["keys"] as JArray };
                L.When = s["when"] as JObject;
                L.For = (float?)s["for"];
                // A layer waiting on a moment keeps its "t" as a fallback start time, in case that
                // moment never comes.
                if (L.When != null) L.Fallback = (float?)s["t"];
                // "for" is a length from the start: t 0.5 with for 0.3 gives Until 0.8. For a
                // layer waiting on a moment, it is applied in StartLayer instead.
                if (L.For.HasValue && L.When == null) L.Until = L.T + L.For.Value;
                // "follow" naming another layer's id hangs this one off that layer; true follows the anchor.
                if (s["follow"] is JToken fw && fw.Type == JTokenType.String) L.FollowId = (string)fw;
                else L.Follow = (bool?)s["follow"] ?? false;
                L.Turn = (bool?)s["turn"] ?? false;
                // A whiten colour needs at least three numbers. Its flash amount defaults to 1.
                if (s["whiten"] is JArray wc && wc.Count >= 3)
                {
                    L.Whiten = new Color((float)wc[0], (float)wc[1], (float)wc[2], 1f);
                    L.Flash = (float?)s["flash"] ?? 1f;
                }
                L.Echo = s["echo"] as JObject;
                // "at" and "vel" need two numbers each. Otherwise they stay zero.
                if (s["at"] is JArray a && a.Count >= 2) L.At = new Vector2((float)a[0], (float)a[1]);
                if (s["vel"] is JArray v && v.Count >= 2) L.Vel = new Vector2((float)v[0], (float)v[1]);
                // "scale" is either an array, where a single number scales both axes, or a plain
                // number for both.
                if (s["scale"] is JArray sc && sc.Count >= 1) L.Scale = new Vector2((float)sc[0], sc.Count > 1 ? (float)sc[1] : (float)sc[0]);
                else if (s["scale"] != null) L.Scale = Vector2.one * (float)s["scale"];
                L.Rot = (float?)s["rot"] ?? 0f;
                L.Spin = (float?)s["spin"] ?? 0f;
                // The tint alpha defaults to 1 when only three numbers are given.
                if (s["tint"] is JArray tc && tc.Count >= 3) L.Tint = new Color((float)tc[0], (float)tc[1], (float)tc[2], tc.Count > 3 ? (float)tc[3] : 1f);
                layers.Add(L);
            }
            // The end is the largest of "seconds" and each layer's own finish. For example, t 0.2
            // with until 0.8 finishes at 0.8, and an open particle layer at t 0 with life [0.3,
            // 0.6] finishes at 0 + 1.5 + 0.6 = 2.1.
            end = (float?)r["seconds"] ?? 0f;
            foreach (var L in layers)
            {
                // A layer waiting on a moment keeps the player alive for at least "wait" seconds,
                // 10 by default. StartLayer extends the end again once the moment comes.
                if (L.When != null) end = Mathf.Max(end, (float?)r["wait"] ?? 10f);
                else end = Mathf.Max(end, L.T + (L.Until < 900f ? L.Until - L.T : 1.5f) + Tail(L));
            }
        }

        /// <summary>How long a particle layer's last particles live after it stops emitting.</summary>
        private static float Tail(Layer L)
        {
            // A particle layer's tail is the upper bound of a two-number "life", the plain number,
            // or 0.8. Every other kind has no tail.
            if ((string)L.S["kind"] != "particles") return 0f;
            return L.S["life"] is JArray life && life.Count >= 2 ? (float)life[1] : (float?)L.S["life"] ?? 0.8f;
        }

        private void WatchAnimation()
        {
            // Cleared on every tick, so Due only matches frames crossed since the last tick.
            passed.Clear();
            if (animr == null || animr.CurrentClip == null) return;
            var clip = animr.CurrentClip;
            int now = animr.CurrentFrame;
            // On a new clip, seenFrame goes back to -1, so the walk starts from frame 0 of that
            // clip.
            if (clip != seenClip) { seenClip = clip; seenFrame = -1; }
            // Nothing is recorded while the frame stands still or the clip has no frames.
            if (now == seenFrame || clip.frames == null || clip.frames.Length == 0) return;
            // Walks forward over every frame since the last one seen. From seen 2 to now 5 it adds
            // 3, 4 and 5; after a loop back, with now below seenFrame, it walks from 0 to now.
            for (int f = now > seenFrame ? seenFrame + 1 : 0; f <= now && f < clip.frames.Length; f++)
                passed.Add((f, clip.frames[f].triggerEvent));       // a frame skipped in the same tick is seen, marked or not
            seenFrame = now;
        }

        private void OnAnimEvent(tk2dSpriteAnimator a, tk2dSpriteAnimationClip playing, int index)
        {
            // When the frame belongs to the clip last seen, the clip it names is not the one playing.
            var clip = playing;
            // When the last seen clip has an event flag at this index but the event names another
            // clip, the event is credited to the seen clip, so a clip switch in the same frame
            // does not lose it.
            if (seenClip != null && seenClip != playing && seenClip.frames != null && index < seenClip.frames.Length
                && seenClip.frames[index].triggerEvent) clip = seenClip;
            if (clip == null) return;
            // Ordinals count events within one forward run of a clip. With events on frames 2 and
            // 6, they are heard as 1 and 2, and looping back to frame 2 restarts at 1.
            if (clip != eventClip || index <= eventFrame) eventOrdinal = 0;
            eventClip = clip; eventFrame = index;
            // The pre-increment makes the first event of a run ordinal 1, which matches "event": 1
            // in a recipe.
            heard.Add((clip.name, ++eventOrdinal));
        }

        /// <summary>The moment a layer plays by: an FSM state, an animation event, or a sprite frame.</summary>
        private bool Due(Layer L)
        {
            // The three kinds are checked in order: a "state" wins over an "event", which wins
            // over a "frame", and a "when" with none of them is never due.
            var w = L.When;
            string clipName = (string)w["clip"];
            if (w["state"] != null)
            {
                // The FSM name defaults to "Control". The moment is due on every tick while that
                // machine's active state has the given name.
                string fsmName = (string)w["fsm"] ?? "Control";
                if (!machines.TryGetValue(fsmName, out var machine))
                    machines[fsmName] = machine = anchor != null ? PlayMakerFSM.FindFsmOnGameObject(anchor.gameObject, fsmName) : null;
                return machine != null && machine.ActiveStateName == (string)w["state"];
            }
            if (w["event"] != null)
            {
                // The n-th time this clip crosses its event, counted within the run, for a recipe whose clip
                // crosses the same event more than once.
                int ord = (int)w["event"];
                // Only events heard since the last tick count, because Tick clears heard. Without
                // a "clip", any clip's event with that ordinal matches.
                return heard.Exists(h => h.Item2 == ord && (clipName == null || h.Item1 == clipName));
            }
            // A frame moment needs a crossed frame this tick. With a "clip" given, the seen clip
            // must also have that name.
            if (passed.Count == 0 || seenClip == null) return false;
            if (clipName != null && seenClip.name != clipName) return false;
            return w["frame"] != null && passed.Exists(p => p.Item1 == (int)w["frame"]);
        }

        private void StartLayer(Layer L, string why)
        {
            // Made allows Restore to act later, and Started keeps Tick from starting the layer
            // again.
            L.Started = true;
            L.Made = true;
            if (L.When != null)
            {
                // A layer waiting on a moment is rebased, so its keyframes and velocity count from
                // the moment it actually started.
                L.T = t;
                // Held from its moment for its own "for", or until its "until", or until the recipe ends.
                L.Until = L.For.HasValue ? t + L.For.Value : (L.Until > t ? L.Until : 999f);
                // The end is recomputed the same way as in Begin. A layer with until 2 that starts
                // at 2.5 is open and adds 1.5 seconds past its start.
                end = Mathf.Max(end, L.T + (L.Until < 900f ? L.Until - L.T : 1.5f) + Tail(L));
            }
            Make(L);
            // The anchor's place at start is fixed here. Layers that do not follow stay at this
            // point.
            L.Fixed = Origin();
            var p = L.Fixed;
            string name = (string)L.S["id"] ?? (string)L.S["kind"] ?? "layer";
            // Marks.Show gets the layer's id, or else its kind, with its start point mirrored by
            // facing.
            Marks.Show($"recipe {name}", new Vector3(p.x + L.At.x * face, p.y + L.At.y, p.z));
        }

        /// <summary>The layers that act on the anchor itself: jitter, tint, fov and light. True when the layer is one of them.</summary>
        private bool Body(Layer L)
        {
            // For these four kinds, Tick does nothing more after Body returns true. Every other
            // kind returns false at once.
            string kind = (string)L.S["kind"] ?? "";
            if (kind != "jitter" && kind != "tint" && kind != "fov" && kind != "light") return false;
            if (L.Restored) return true;
            // Once a body layer's time is up, it is put back once and then skipped.
            if (t >= L.Until) { Restore(L); return true; }
            if (anchor == null) return true;
            // Keyframe alpha, times the fade-out factor, scales how strong the jitter and the tint
            // are.
            float alpha = 1f, size = 1f;
            if (L.Keys != null) Keyed(L.Keys, t - L.T, ref alpha, ref size);
            alpha *= fade;
            if (kind == "jitter")
            {
                float x = (float?)L.S["x"] ?? 0.075f, y = (float?)L.S["y"] ?? 0.075f;
                var shift = new Vector3(UnityEngine.Random.Range(-x, x) * alpha, UnityEngine.Random.Range(-y, y) * alpha, 0f);
                // Only the change from last frame's shift is applied, so the anchor is never more
                // than one shift away from where it would be: going from (0.05, 0) to (-0.02,
                // 0.01) moves it by (-0.07, 0.01).
                anchor.localPosition += shift - L.JitterBase;
                L.JitterBase = shift;
            }
            else if (kind == "tint")
            {
                var sprite = anchor.GetComponent<tk2dBaseSprite>();
                // The sprite blends from its colour before the layer toward the tint, by alpha
                // times the tint's own alpha, clamped to 0..1.
                if (sprite != null) sprite.color = Color.Lerp(L.TintWas, L.Tint, Mathf.Clamp01(alpha * L.Tint.a));
            }
            return true;
        }

        /// <summary>Puts back what a layer changed on the anchor, the camera or the lighting.</summary>
        private void Restore(Layer L)
        {
            // Each layer is put back at most once, and only if Make ran for it. Stop, Release,
            // Body and OnDestroy can all call this without undoing anything twice.
            if (L.Restored || !L.Made) return;
            L.Restored = true;
            string kind = (string)L.S["kind"] ?? "";
            try
            {
                // Only the jitter's last shift is taken off, so anything else that moved the
                // anchor meanwhile stays.
                if (kind == "jitter" && anchor != null) anchor.localPosition -= L.JitterBase;
                else if (kind == "tint" && anchor != null && anchor.GetComponent<tk2dBaseSprite>() is tk2dBaseSprite sprite) sprite.color = L.TintWas;
                else if (kind == "fov" && ((bool?)L.S["back"] ?? true) && GameCameras.instance != null)
                    GameCameras.instance.forceCameraAspect.SetFovOffset(0f, (float?)L.S["time"] ?? 0.5f, AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
                else if (kind == "light")
                {
                    // The sentinels written by Make show what was changed. Only a darkness level
                    // or hero light that the layer actually set is put back.
                    if (L.DarkWas != int.MinValue) DarknessRegion.SetDarknessLevel(L.DarkWas);
                    // HeroLightWas is only set when Make changed the hero light, so a value below
                    // 0 means the light was not touched.
                    if (L.HeroLightWas >= 0f && HeroController.instance != null)
                    {
                        var light = HeroController.instance.GetComponent<HeroLight>();
                        if (light != null) light.Alpha = L.HeroLightWas;
                    }
                }
            }
            catch (Exception e) { Kit.Log.LogWarning($"recipe: putting back {kind} failed: {e.Message}"); }
        }

        private Renderer body;
        private bool released;
        /// <summary>The caller taking the recipe back early, so the layers end now instead of at their last frame; sprays only stop emitting.</summary>
        public void Release()
        {
            // A second Release, or one on a destroyed player, does nothing.
            if (this == null || released) return;
            released = true;
            float tail = 0f;
            foreach (var L in layers)
            {
                // Marking every layer Started keeps the ones that had not begun from starting
                // later, and setting the form glow to 0 hides it at once.
                Restore(L);
                L.Started = true;
                L.Form?.Set(0f);
                if (L.Spray != null)
                {
                    L.Spray.Emitting = false; // what is already out is left to fly
                    // The longest particle life is kept, so the player outlives the particles
                    // already emitted.
                    tail = Mathf.Max(tail, (L.S["life"] as JArray is { Count: >= 2 } jl ? (float)jl[1] : (float?)L.S["life"] ?? 0.8f));
                }
                else if (L.Go != null) L.Go.SetActive(false);
            }
            // For example, releasing at t 1.0 with a 0.8 particle life ends the player at 1.85.
            // Until then Tick only ages echoes.
            end = t + tail + 0.05f;
        }

        /// <summary>Dim the layers' whole alpha to nothing over seconds, then take them back.</summary>
        public void FadeOut(float seconds)
        {
            // A fade already running, or a player that was released, ignores further calls.
            if (released || fadeFrom >= 0f) return;
            // Zero or negative seconds stop the player at once.
            if (seconds <= 0f) { Stop(); return; }
            fadeFrom = t;
            fadeFor = seconds;
        }

        /// <summary>
        /// fadeFrom is -1 while no fade runs. fade multiplies every layer's alpha, from 1 down to
        /// 0.
        /// </summary>
        private float fadeFrom = -1f;
        private float fadeFor;
        private float fade = 1f;

        /// <summary>Take the recipe back: the layers put back and destroyed, the echoes too, then the player itself.</summary>
        public void Stop()
        {
            // Checked because Unity objects compare equal to null once destroyed.
            if (this == null) return;
            // Everything is put back before anything is destroyed, so the anchor, camera and light
            // are back to their earlier values first.
            foreach (var L in layers) Restore(L);
            foreach (var L in layers) if (L.Go != null) Destroy(L.Go);
            foreach (var L in layers) if (L.Form != null) L.Form.Destroy();
            foreach (var L in layers) if (L.Mesh != null) Destroy(L.Mesh);
            // Echoes are separate objects, not children of a layer, so they are destroyed on their
            // own.
            foreach (var e in echoes) { if (e.Go != null) Destroy(e.Go); if (e.Mesh != null) Destroy(e.Mesh); }
            echoes.Clear();
            // Destroying the player's object also triggers OnDestroy, which unhooks the animation
            // event.
            Destroy(gameObject);
        }

        /// <summary>
        /// When the anchor is gone, the player's own position stands in for it.
        /// </summary>
        private Vector3 Origin() => anchor != null ? anchor.position : transform.position;

        /// <summary>
        /// With Driven set, only the caller's calls to Tick move the clock.
        /// </summary>
        private void Update() { if (!Driven) Tick(Time.deltaTime); }

        /// <summary>One step of this player's clock; Update calls it with the frame's time unless the caller drives it.</summary>
        public void Tick(float dt)
        {
            // Begins by recording the frames crossed since the last tick, before any layer checks
            // whether its moment is due.
            if (this == null) return;
            WatchAnimation();
            if (fadeFrom >= 0f)
            {
                // For a 0.5 second fade, 0.25 seconds in gives a fade of 0.5. At 0 the player
                // stops and this tick ends.
                fade = 1f - Mathf.Clamp01((t - fadeFrom) / fadeFor);
                if (fade <= 0f) { Stop(); return; }
            }
            foreach (var L in layers)
            {
                if (released) break;                           // the recipe ends with the release, not with its own last frame
                if (!L.Started && fadeFrom >= 0f) continue;    // fading away before its beat: a late layer does not start

                if (!L.Started)
                {
                    // A timed layer starts once the clock reaches T. A layer waiting on a moment
                    // starts when Due is true, or at its fallback time.
                    if (L.When == null) { if (t >= L.T) StartLayer(L, ""); else continue; }
                    else if (Due(L)) StartLayer(L, "");
                    else if (L.Fallback.HasValue && t >= L.Fallback.Value) StartLayer(L, " (its moment never came: started at its fallback time)");
                    else continue;
                }
                // Anchor-acting kinds are fully handled by Body, so nothing below runs for them.
                if (Body(L)) continue;
                if (L.Form != null)
                {
                    // The form glow takes the keyframes' alpha times the tint's alpha.
                    float fa = 1f, fs = 1f;
                    if (L.Keys != null) Keyed(L.Keys, t - L.T, ref fa, ref fs);
                    // After its Until, the form glow is held at 0 rather than removed. Stop
                    // destroys it.
                    L.Form.Set(t >= L.Until ? 0f : fa * L.Tint.a * fade);
                    continue;
                }
                if (L.Go == null) continue;
                float lt = t - L.T;
                // A spray past its Until only stops emitting, so its live particles finish.
                if (t >= L.Until && L.Spray != null) { L.Spray.Emitting = false; continue; }
                // Other objects are hidden, not destroyed, once their time is up.
                if (t >= L.Until) { if (L.Go.activeSelf) L.Go.SetActive(false); continue; }

                float alpha = 1f, size = 1f;
                Vector2 shift = Vector2.zero, fit = Vector2.one;
                if (L.Keys != null)
                {
                    // Alpha and size come from the alpha and scale keys. shift and fit come from
                    // the offset and axis keys, all read at the layer's own time.
                    Keyed(L.Keys, lt, ref alpha, ref size);
                    shift = KeyedShift(L.Keys, lt);
                    fit = Keys.Axis(L.Keys, lt);
                }
                alpha *= fade;
                // A point placed by the caller wins. Otherwise the layer sits on the anchor when
                // it follows, or on its start place.
                var at = L.Point ?? (L.Follow ? Origin() : L.Fixed);
                // Its offset, moved along by its velocity and the keyframes' shift, mirrored by facing and
                // turned with the anchor when the layer follows and turns.
                Vector2 p = L.At + L.Vel * lt + shift;
                // Facing left, an offset of (1, 0) becomes (-1, 0). A BaseTurn of 90 then turns it
                // to (0, -1).
                var local = new Vector2(p.x * face, p.y);
                // The anchor's z angle only turns the offset when the layer both follows and
                // turns.
                if (L.Turn && L.Follow && anchor != null) local = Quaternion.Euler(0f, 0f, anchor.eulerAngles.z) * local;
                if (BaseTurn != 0f) local = Quaternion.Euler(0f, 0f, BaseTurn) * local;
                // The layer sits 0.05 in front of its base point on z.
                L.Go.transform.position = new Vector3(at.x + local.x, at.y + local.y, at.z - 0.05f);
                // A layer whose `follow` names another layer hangs off that one instead.
                if (L.FollowId != null)
                {
                    var host = layers.Find(x => (string)x.S["id"] == L.FollowId);
                    // The host's current position is used, so a host later in the list has not
                    // moved yet this tick and gives last tick's place.
                    if (host != null && host.Go != null) L.Go.transform.position = host.Go.transform.position + new Vector3(L.At.x * face, L.At.y, -0.01f);
                }

                // Rotation adds the start angle, the spin over time and the keyed turn. The sum is
                // mirrored by facing, then BaseTurn is added unmirrored.
                L.Go.transform.rotation = Quaternion.Euler(0f, 0f, (L.Rot + L.Spin * lt + (L.Keys != null ? KeyedTurn(L.Keys, lt) : 0f)) * face + BaseTurn);
                // Timeline steps run after the layer is placed, so children it turns on appear at
                // this frame's place.
                if (L.Timeline != null) RunTimeline(L, lt);

                // Only the alpha is scaled: keyframe alpha times fade times the tint's alpha.
                var c = new Color(L.Tint.r, L.Tint.g, L.Tint.b, L.Tint.a * alpha);
                if (L.Mesh != null)
                {
                    // An anchor's scale multiplies a drawing.
                    var root = anchor != null ? anchor.localScale : Vector3.one;
                    // The anchor's scale is multiplied in, so a silhouette matches the drawing it
                    // copies.
                    L.Go.transform.localScale = new Vector3(root.x * L.Scale.x * size * fit.x, root.y * L.Scale.y * size * fit.y, 1f);
                    // Grown or shrunk from its middle rather than around its pivot.
                    if ((string)L.S["about"] == "centre")
                    {
                        var m = L.Mesh.bounds.center;
                        float sx = L.Scale.x * size * fit.x, sy = L.Scale.y * size * fit.y;
                        // The offset keeps the mesh bounds' centre where it would be unscaled.
                        // With a centre x of 2, root 1 and scale 0.5, it adds 1, so the centre
                        // stays 2 from the pivot.
                        L.Go.transform.position += new Vector3(m.x * root.x * (1f - sx), m.y * root.y * (1f - sy), 0f);
                    }
                    Tint(L, c);
                }
                else
                {
                    // The x scale is flipped by -face, so when facing right a sprite is mirrored
                    // unless "drawnRight" is set. Facing left with drawnRight set, it is mirrored
                    // too.
                    L.Go.transform.localScale = new Vector3(L.Scale.x * size * fit.x * -face * (((bool?)L.S["drawnRight"] ?? false) ? -1f : 1f), L.Scale.y * size * fit.y, 1f);
                    if (L.Sprite != null) L.Sprite.color = c;
                    if (L.Glow != null) L.Glow.color = c;
                    if (L.Spray != null) { L.Spray.Colour = c; L.Spray.Strength = alpha; }
                    if (L.Whiten.HasValue)
                    {
                        // A whitened mesh: the flash amount and colour set on its renderer's property block.
                        var rend = L.Go.GetComponent<MeshRenderer>();
                        if (rend != null)
                        {
                            // The block is created once per layer and reused. GetPropertyBlock
                            // loads the renderer's current values before the flash amount and
                            // colour are written over them.
                            L.Block ??= new MaterialPropertyBlock();
                            rend.GetPropertyBlock(L.Block);
                            L.Block.SetFloat(FlashAmount, L.Flash);
                            L.Block.SetColor(FlashColor, L.Whiten.Value);
                            rend.SetPropertyBlock(L.Block);
                        }
                    }
                }
            }
            // Echoes age even after a release, because only the layer loop above is cut short.
            AgeEchoes();
            heard.Clear();                                       // this frame's events are spent
            // Stop runs at the end of the tick on which t reaches end. t only advances after this
            // check, so the first tick runs at t 0.
            if (t >= end) { Stop(); return; }
            t += dt;
        }

        private void LateUpdate()
        {
            // A trail of each moving layer with an "echo", left where it was this frame, mesh and all, to
            // fade. Read after the layer has moved.
            foreach (var L in layers)
            {
                // Echoes are only left by layers whose object is active and still within their
                // time.
                if (L.Echo == null || L.Go == null || !L.Go.activeInHierarchy || t >= L.Until) continue;
                float every = (float?)L.Echo["every"] ?? 0.05f;
                // By default, one echo every 0.05 seconds. The 0.001 slack keeps a frame that
                // lands just short of the interval from being skipped.
                if (L.EchoAt >= 0f && t - L.EchoAt < every - 0.001f) continue;
                L.EchoAt = t;
                var f = L.Go.GetComponent<MeshFilter>();
                var r = L.Go.GetComponent<MeshRenderer>();
                if (f == null || f.sharedMesh == null || r == null) continue;
                var go = new GameObject("Recipe Echo");
                // Each echo sits 0.01 behind the live layer on z.
                go.transform.position = L.Go.transform.position + new Vector3(0f, 0f, 0.01f);
                go.transform.rotation = L.Go.transform.rotation;
                go.transform.localScale = L.Go.transform.lossyScale;          // baked at this moment
                var src = f.sharedMesh;                                     // a snapshot of the shape as it now is
                // The mesh's vertices, UVs and triangles are copied now, so a live mesh that
                // changes later does not change the echo.
                var mesh = new Mesh { vertices = src.vertices, uv = src.uv, triangles = src.triangles };
                go.AddComponent<MeshFilter>().sharedMesh = mesh;
                var drawn = go.AddComponent<MeshRenderer>();
                drawn.sharedMaterials = r.sharedMaterials;
                drawn.sortingLayerID = r.sortingLayerID;
                drawn.sortingOrder = r.sortingOrder - 1;               // behind the live layer it came from
                echoes.Add(new EchoCopy { Go = go, Mesh = mesh, Drawn = drawn, Born = t, Life = (float?)L.Echo["life"] ?? 0.25f,
                                          Alpha = (float?)L.Echo["alpha"] ?? 0.5f, Tint = L.Whiten ?? Color.white });
            }
        }

        /// <summary>Fade each echo's mesh toward nothing and take it back at the end of its life.</summary>
        private void AgeEchoes()
        {
            // The loop walks backwards so RemoveAt does not skip the next echo.
            for (int i = echoes.Count - 1; i >= 0; i--)
            {
                var e = echoes[i];
                // Age is a fraction of the echo's life, with the life floored at 0.01 so it never
                // divides by zero.
                float age = (t - e.Born) / Mathf.Max(0.01f, e.Life);
                if (age >= 1f || e.Go == null) { if (e.Go != null) Destroy(e.Go); if (e.Mesh != null) Destroy(e.Mesh); echoes.RemoveAt(i); continue; }
                var cols = new Color32[e.Mesh.vertexCount];
                // Every vertex gets white with a fading alpha. For alpha 0.5 at age 0.5, the alpha
                // byte is 0.5 × 0.5 × 255 = 63.75, rounded to 64.
                var white = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(e.Alpha * (1f - age) * 255f));
                for (int k = 0; k < cols.Length; k++) cols[k] = white;
                e.Mesh.colors32 = cols;
                // Each echo carries the whitening colour of its layer at full flash, or white when
                // the layer had none.
                e.Drawn.GetPropertyBlock(e.Block);
                e.Block.SetFloat(FlashAmount, 1f);
                e.Block.SetColor(FlashColor, e.Tint);
                e.Drawn.SetPropertyBlock(e.Block);
            }
        }

        /// <summary>A layer's turn at one moment of its own clock, read off its keyframes, no extrapolation past them.</summary>
        private static float KeyedTurn(JArray keys, float t)
        {
            // Only keys that have an "r" count, so turn keys can sit among alpha or offset keys
            // without effect.
            JObject before = null, after = null;
            foreach (var k in keys.OfType<JObject>())
            {
                if (k["r"] == null) continue;
                if (((float?)k["t"] ?? 0f) <= t) before = k; else { after = k; break; }
            }
            // Before the first key, its value is held. After the last key, the last value is held.
            before ??= after;
            if (before == null) return 0f;
            float a = (float)before["r"];
            if (after == null || ReferenceEquals(after, before)) return a;
            // Linear between the two keys: r 0 at t 0 and r 90 at t 1 give 45 at t 0.5.
            float f = Mathf.InverseLerp((float?)before["t"] ?? 0f, (float?)after["t"] ?? 0f, t);
            return Mathf.Lerp(a, (float)after["r"], f);
        }

        private static Transform Child(Transform root, string name)
        {
            // A depth-first search that checks the root itself first and returns the first
            // transform with that name.
            if (root.name == name) return root;
            foreach (Transform c in root) { var f = Child(c, name); if (f != null) return f; }
            return null;
        }

        /// <summary>Whether a transform's name, or one above it up to root, is among the names.</summary>
        private static bool Under(Transform t, Transform root, JArray names)
        {
            // The walk goes up from t and stops after checking root, so names above the copy's
            // root never match.
            for (var x = t; x != null; x = x == root ? null : x.parent)
                if (names.Any(n => (string)n == x.name)) return true;
            return false;
        }

        /// <summary>
        /// A prefab on the layer's clock, from the recipe's "timeline": which children hide, which particles
        /// stop or play, which renderers show, and which clips play, each at its moment.
        /// </summary>
        private void RunTimeline(Layer L, float lt)
        {
            // Steps run in array order, each at most once, because TimelineNext only moves
            // forward. A step runs once its "t" is reached, with 0.0001 slack.
            while (L.Go != null && L.TimelineNext < L.Timeline.Count)
            {
                if (L.Timeline[L.TimelineNext] is not JObject step) { L.TimelineNext++; continue; }
                // A step without "t" compares as not later, so it runs at once. A step with a
                // larger "t" holds back every step after it, even ones with smaller times.
                if ((float?)step["t"] > lt + 0.0001f) break;
                L.TimelineNext++;
                var go = L.Go.transform;
                // "hide" deactivates named children and warns when a name is not found.
                foreach (string c in (step["hide"] as JArray ?? new JArray()).Select(x => (string)x))
                {
                    var t = Child(go, c);
                    if (t != null) t.gameObject.SetActive(false); else Kit.Log.LogWarning($"recipe: timeline: no child {c}");
                }
                // "off" stops emission on every particle system under the named child, inactive
                // ones included, and leaves the particles already out.
                foreach (string c in (step["off"] as JArray ?? new JArray()).Select(x => (string)x))
                {
                    var t = Child(go, c);
                    if (t != null)
                        foreach (var ps in t.GetComponentsInChildren<ParticleSystem>(true)) ps.Stop(false, ParticleSystemStopBehavior.StopEmitting);
                }
                // "on" reactivates the named child and plays each particle system under it.
                foreach (string c in (step["on"] as JArray ?? new JArray()).Select(x => (string)x))
                {
                    var t = Child(go, c);
                    if (t != null)
                    {
                        t.gameObject.SetActive(true);
                        foreach (var ps in t.GetComponentsInChildren<ParticleSystem>(true)) ps.Play(false);
                    }
                }
                if (step["mesh"] != null)
                {
                    var mr = L.Go.GetComponent<MeshRenderer>();
                    // "mesh" switches the root's mesh renderer on or off.
                    if (mr != null) mr.enabled = (bool)step["mesh"];
                }
                // A sprite clip played on the object's own sprite animator, from a given time; a clip the
                // object lacks is left and warned.
                string clip = (string)step["clip"];
                if (clip != null)
                {
                    var animator = L.Go.GetComponent<tk2dSpriteAnimator>();
                    if (animator != null && animator.Library != null)
                    {
                        var found = animator.Library.GetClipByName(clip);
                        // A "from" time is passed along, 0 by default, and the clip's own fps is
                        // used.
                        if (found != null) animator.Play(found, (float?)step["from"] ?? 0f, found.fps);
                        else Kit.Log.LogWarning($"recipe: timeline: no clip {clip} on {L.Go.name}");
                    }
                }
                // A state on the object's own Animator, played from a normalized time.
                string anim = (string)step["anim"];
                if (anim != null)
                {
                    var an = L.Go.GetComponentInChildren<Animator>(true);
                    // The first Animator in the children, inactive ones included, is enabled
                    // before the state plays. Its layer index is 0.
                    if (an != null) { an.enabled = true; an.Play(anim, 0, (float?)step["from"] ?? 0f); }
                }
                // Renderers on named children switched on or off.
                foreach (string c in (step["sprites"] as JArray ?? new JArray()).Select(x => (string)x))
                {
                    var t = Child(go, c);
                    // "sprites" and "unsprite" switch only the renderers on the named child
                    // itself, not its children.
                    if (t != null) foreach (var r in t.GetComponents<Renderer>()) r.enabled = true;
                }
                foreach (string c in (step["unsprite"] as JArray ?? new JArray()).Select(x => (string)x))
                {
                    var t = Child(go, c);
                    if (t != null) foreach (var r in t.GetComponents<Renderer>()) r.enabled = false;
                }
                // The root GameObject's own drawing, switched without stopping its behaviours.
                if (step["root"] != null)
                {
                    var rootRenderer = L.Go.GetComponent<Renderer>();
                    // "root" switches only the root object's renderer.
                    if (rootRenderer != null) rootRenderer.enabled = (bool)step["root"];
                }
            }
        }

        /// <summary>The prefab or sprite recoloured toward grey, or toward a colour.</summary>
        private static void Recoloured(GameObject go, JObject spec)
        {
            // Nothing is added unless the spec asks for desaturation or a recolour, and only
            // objects with a 2D Toolkit sprite or a SpriteRenderer get the component.
            if (spec["desaturate"] == null && spec["recolour"] == null) return;
            if (go.GetComponent<tk2dBaseSprite>() == null && go.GetComponent<SpriteRenderer>() == null) return;
            var r = go.AddComponent<Recolour>();
            // Desaturation defaults to full, 1, when only a recolour is given.
            r.Desaturation = (float?)spec["desaturate"] ?? 1f;
            if (spec["recolour"] is JArray cc && cc.Count >= 3) r.Colour = new Color((float)cc[0], (float)cc[1], (float)cc[2], cc.Count > 3 ? (float)cc[3] : 1f);
        }

        /// <summary>
        /// Puts the whole thing on SortLayer, stacked from SortBase in the order the layers are made, with what
        /// is behind 200 steps under.
        /// </summary>
        private void OntoStage(GameObject go, bool behind)
        {
            if (SortLayer == null) return;                  // without a SortLayer the recipe moves nothing onto it
            // With SortBase 31600, the first object in front gets 31600. A second one, behind,
            // gets 31401.
            int order = behind ? SortBase - 200 + sorted : SortBase + sorted;
            sorted++;
            foreach (var r in go.GetComponentsInChildren<Renderer>(true))
            {
                r.sortingLayerID = SortLayer.Value;
                // Each renderer's own order is added to the base, keeping a prefab's internal
                // stacking. The result is clamped between SortBase - 400 and 32700.
                r.sortingOrder = Mathf.Clamp(order + r.sortingOrder, SortBase - 400, 32700);
            }
        }

        /// <summary>How far a layer has been shifted at one moment of its own clock, from the recipe's keyframes, no extrapolation past them.</summary>
        private static Vector2 KeyedShift(JArray keys, float t)
        {
            JObject before = null, after = null;
            foreach (var k in keys.OfType<JObject>())
            {
                // Every key counts here, so a key without dx or dy reads as 0 for the missing axis
                // when it is the key in force.
                if (((float?)k["t"] ?? 0f) <= t) before = k; else { after = k; break; }
            }
            before ??= after;
            if (before == null) return Vector2.zero;
            var a = new Vector2((float?)before["dx"] ?? 0f, (float?)before["dy"] ?? 0f);
            if (after == null || ReferenceEquals(after, before)) return a;
            // A later key missing dx or dy keeps the earlier key's value on that axis.
            var b = new Vector2((float?)after["dx"] ?? a.x, (float?)after["dy"] ?? a.y);
            float bt = Mathf.InverseLerp((float?)before["t"] ?? 0f, (float?)after["t"] ?? 0f, t);
            // Eased rather than linear: a quarter of the way between keys, SmoothStep gives
            // 0.15625 of the distance.
            return Vector2.Lerp(a, b, Mathf.SmoothStep(0, 1, bt));
        }

        /// <summary>The alpha and scale at one moment of a layer's own clock, from the recipe's keyframes.</summary>
        private static void Keyed(JArray keys, float t, ref float alpha, ref float scale)
        {
            // The key in force is the last one with t at or before the given time. The search
            // stops at the first later key.
            JObject before = null, after = null;
            foreach (var k in keys.OfType<JObject>())
            {
                if (((float?)k["t"] ?? 0f) <= t) before = k; else { after = k; break; }
            }
            before ??= after;
            if (before == null) return;
            // A key without alpha or scale keeps the value passed in, which Tick starts at 1.
            float a = (float?)before["alpha"] ?? alpha, s = (float?)before["scale"] ?? scale;
            if (after == null || ReferenceEquals(after, before)) { alpha = a; scale = s; return; }
            float bt = Mathf.InverseLerp((float?)before["t"] ?? 0f, (float?)after["t"] ?? 0f, t);
            // Linear: alpha 0 at t 0 and alpha 1 at t 0.5 give 0.5 at t 0.25.
            alpha = Mathf.Lerp(a, (float?)after["alpha"] ?? a, bt);
            scale = Mathf.Lerp(s, (float?)after["scale"] ?? s, bt);
        }

        /// <summary>Puts renderers on the body's sorting layer, one step in front of it or behind.</summary>
        private void Sort(GameObject go, bool behind)
        {
            // Does nothing when the anchor has no renderer. OntoStage, called after this,
            // overrides it when a SortLayer is set.
            if (body == null) return;
            foreach (var r in go.GetComponentsInChildren<Renderer>(true))
            {
                r.sortingLayerID = body.sortingLayerID;
                r.sortingOrder = body.sortingOrder + (behind ? -1 : 1);
            }
        }

        /// <summary>Builds what one layer shows or does, by its "kind".</summary>
        private void Make(Layer L)
        {
            // A layer without a "kind" is treated as a clip. Each case fills L.Go, or leaves it
            // null when nothing can be made, so Tick then skips the layer.
            string kind = (string)L.S["kind"] ?? "clip";
            bool behind = (bool?)L.S["behind"] ?? false;
            try
            {
                switch (kind)
                {
                    case "clip":
                    {
                        // The clip must exist and have frames. Otherwise the layer logs a warning
                        // and makes nothing.
                        var lib = Library.Get((string)L.S["library"] ?? "");
                        var clip = lib != null ? lib.GetClipByName((string)L.S["clip"] ?? "") : null;
                        if (clip == null || clip.frames.Length == 0)
                        {
                            Kit.Log.LogWarning($"recipe: no clip {(string)L.S["clip"]} in {(string)L.S["library"]}");
                            return;
                        }
                        var go = new GameObject("Recipe " + clip.name);
                        // The sprite starts on the clip's first frame, which is taken before any
                        // frame cut.
                        var sprite = tk2dBaseSprite.AddComponent<tk2dSprite>(go, clip.frames[0].spriteCollection, clip.frames[0].spriteId);
                        var animator = go.AddComponent<tk2dSpriteAnimator>();
                        animator.Library = lib;
                        float speed = (float?)L.S["speed"] ?? 1f;
                        bool loop = (bool?)L.S["loop"] ?? false;
                        // "frames" passes its first two numbers to TkFx.Cut, which gives the clip
                        // that is played.
                        if (L.S["frames"] is JArray cut && cut.Count >= 2) clip = TkFx.Cut(clip, (int)cut[0], (int)cut[1]);
                        var play = clip;
                        // A clip set to play once is copied with a looping wrap mode when the
                        // layer loops, leaving the library's clip as it is.
                        if (loop && clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Once)
                            play = new tk2dSpriteAnimationClip { name = clip.name + " (loop)", fps = clip.fps, wrapMode = tk2dSpriteAnimationClip.WrapMode.Loop, frames = clip.frames };
                        // The speed multiplies the clip's fps: speed 2 on a 12 fps clip plays at
                        // 24.
                        animator.Play(play, (float?)L.S["from"] ?? 0f, play.fps * speed);
                        // Unless it loops or holds, the object hides itself when the clip
                        // completes.
                        if (!loop && !((bool?)L.S["hold"] ?? false))
                            animator.AnimationCompleted = (x, _) => x.gameObject.SetActive(false);
                        L.Go = go;
                        L.Sprite = sprite;
                        // The sprite is first put beside the anchor's body, then onto SortLayer
                        // when one is set.
                        Sort(go, behind);
                        OntoStage(go, behind);
                        Recoloured(go, L.S);
                        break;
                    }
                    case "prefab":
                    {
                        string pname = (string)L.S["name"] ?? "";
                        var found = FindPrefab?.Invoke(pname, (string)L.S["bundle"]);
                        // Lookups in order: the FindPrefab hook, then Borrow, then Pool. The first
                        // that finds something wins.
                        found ??= Borrow.Get<GameObject>(pname) ?? Pool.Find(pname);
                        if (found == null) { Kit.Log.LogWarning($"recipe: no prefab {pname}"); return; }
                        var copy = Instantiate(found);
                        copy.SetActive(true);
                        // The copy's FSMs are switched off unless "keepMachines" is set.
                        if (!((bool?)L.S["keepMachines"] ?? false))
                            foreach (var fsm in copy.GetComponentsInChildren<PlayMakerFSM>(true)) fsm.enabled = false;
                        bool inert = (bool?)L.S["inert"] ?? false;
                        // "inert" stops physics simulation and switches off colliders, and
                        // particles then inherit velocity from the transform.
                        if (inert)
                        {
                            foreach (var rb in copy.GetComponentsInChildren<Rigidbody2D>(true)) rb.simulated = false;
                            foreach (var col in copy.GetComponentsInChildren<Collider2D>(true)) col.enabled = false;
                        }
                        // "quiet" switches off every behaviour except Animators.
                        if ((bool?)L.S["quiet"] ?? false)
                            foreach (var b in copy.GetComponentsInChildren<Behaviour>(true)) if (!(b is Animator)) b.enabled = false;
                        var only = L.S["only"] as JArray;
                        // "particleScale" multiplies both the start size and the start speed of
                        // every system.
                        float pscale = (float?)L.S["particleScale"] ?? 1f;
                        foreach (var ps in copy.GetComponentsInChildren<ParticleSystem>(true))
                        {
                            var main = ps.main;
                            main.startSizeMultiplier *= pscale;
                            main.startSpeedMultiplier *= pscale;
                            if (inert) main.emitterVelocityMode = ParticleSystemEmitterVelocityMode.Transform;
                            // With "only", just the systems under the named transforms play. The
                            // rest stop and clear.
                            if (only == null) ps.Play(true);
                            else if (Under(ps.transform, copy.transform, only)) ps.Play(false);
                            else ps.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
                        }
                        // The timeline is kept for RunTimeline, which advances it on the layer's
                        // clock.
                        L.Timeline = L.S["timeline"] as JArray;
                        L.Go = copy;
                        L.Sprite = copy.GetComponent<tk2dBaseSprite>();
                        OntoStage(copy, behind);
                        Recoloured(copy, L.S);
                        break;
                    }
                    case "glow":
                    {
                        var aura = Aura.Make(transform, "Recipe Glow", (string)L.S["material"], body);
                        if (aura == null) return;
                        // "behind" puts the glow one order under the body. OntoStage may override
                        // this afterwards.
                        if (behind && body != null) aura.Renderer.sortingOrder = body.sortingOrder - 1;
                        aura.enabled = false;
                        aura.gameObject.SetActive(true);
                        L.Go = aura.gameObject;
                        L.Glow = aura.Renderer;
                        OntoStage(aura.gameObject, behind);
                        break;
                    }
                    case "formglow":
                    {
                        if (anchor == null) return;
                        var rings = new List<(float, float)>();
                        if (L.S["rings"] is JArray rs)
                            foreach (var ring in rs)
                                if (ring is JArray pair && pair.Count >= 2) rings.Add(((float)pair[0], (float)pair[1]));
                        // With no valid rings given, two default rings are used.
                        if (rings.Count == 0)
                        {
                            rings.Add((1.03f, 0.32f));
                            rings.Add((1.07f, 0.16f));
                        }
                        // The form glow takes the tint's colour without its alpha. Tick feeds it
                        // the alpha on every frame.
                        L.Form = new FormGlow(anchor.gameObject, "Recipe Form Glow", new Color(L.Tint.r, L.Tint.g, L.Tint.b), rings.ToArray());
                        break;
                    }
                    case "sprite":
                    {
                        string why = "";
                        SpriteRenderer drawn;
                        string cutName = (string)L.S["cut"];
                        // A cutout needs both a "cut" name and a four-number "region", read as min
                        // x, min y, max x and max y. Otherwise the sprite comes from Pictures.
                        if (cutName != null && L.S["region"] is JArray region && region.Count >= 4)
                        {
                            var rect = Rect.MinMaxRect((float)region[0], (float)region[1], (float)region[2], (float)region[3]);
                            var keep = new Cutout.Keep { MinBright = (float?)L.S["bright"] ?? 0.72f, MaxSaturation = (float?)L.S["saturation"] ?? 0.38f };
                            var picture = Cutout.FromLibrary((string)L.S["library"] ?? "", cutName, rect, keep, out why);
                            drawn = picture != null ? new GameObject("Recipe Cutout").AddComponent<SpriteRenderer>() : null;
                            if (drawn != null) drawn.sprite = picture;
                        }
                        else drawn = Pictures.Make((string)L.S["sprite"], (string)L.S["material"], (string)L.S["pivot"], out why);
                        // Either path reports why it failed, and that reason is logged.
                        if (drawn == null) { Kit.Log.LogWarning($"recipe: {why}"); return; }
                        if (body != null)
                        {
                            drawn.sortingLayerID = body.sortingLayerID;
                            drawn.sortingOrder = body.sortingOrder + (behind ? -1 : 1);
                        }
                        // L.Go is the root that Pictures gives for the renderer, while L.Glow is
                        // the renderer that Tick colours.
                        L.Go = Pictures.Root(drawn);
                        L.Glow = drawn;
                        OntoStage(L.Go, behind);
                        Recoloured(drawn.gameObject, L.S);
                        break;
                    }
                    case "silhouette":
                    {
                        // A silhouette needs an anchor that has both a MeshFilter and, for its
                        // materials, a MeshRenderer.
                        if (anchor == null || anchor.GetComponent<MeshFilter>() == null)
                        {
                            Kit.Log.LogWarning("recipe: a silhouette needs an anchor with a drawing");
                            return;
                        }
                        var go = new GameObject("Recipe Silhouette");
                        L.Mesh = new Mesh();
                        go.AddComponent<MeshFilter>().sharedMesh = L.Mesh;
                        L.Drawn = go.AddComponent<MeshRenderer>();
                        L.Drawn.sharedMaterials = anchor.GetComponent<MeshRenderer>().sharedMaterials;
                        L.Block = new MaterialPropertyBlock();
                        // The copier takes the anchor's mesh into L.Mesh. "live" is passed along
                        // to it.
                        L.Live = (bool?)L.S["live"] ?? false;
                        L.Copier = go.AddComponent<LiveMesh>();
                        L.Copier.From = anchor.GetComponent<MeshFilter>();
                        L.Copier.Into = L.Mesh;
                        L.Copier.Live = L.Live;
                        L.Go = go;
                        Sort(go, behind);
                        OntoStage(go, behind);
                        break;
                    }
                    case "particles":
                    {
                        // The emitter starts at the anchor's mirrored offset. Tick moves it every
                        // frame afterwards.
                        var go = new GameObject("Recipe Particles");
                        var o = Origin();
                        go.transform.position = new Vector3(o.x + L.At.x * face, o.y + L.At.y, o.z - 0.05f);
                        int layerId = body != null ? body.sortingLayerID : 0;
                        int order = body != null ? body.sortingOrder + (behind ? -1 : 1) : 0;
                        // A SortLayer replaces the body's layer and takes the next stacking slot,
                        // in the same way as OntoStage.
                        if (SortLayer.HasValue)
                        {
                            layerId = SortLayer.Value;
                            order = behind ? SortBase - 200 + sorted : SortBase + sorted;
                            sorted++;
                        }
                        var over = body;
                        // "on" takes its renderer from another layer by id. That layer must
                        // already have been made, or the body is used.
                        string on = (string)L.S["on"];
                        if (on != null)
                        {
                            var host = layers.Find(x => (string)x.S["id"] == on);
                            if (host != null && host.Go != null) over = host.Go.GetComponent<Renderer>();
                        }
                        L.Spray = Spray.Make(go, L.S, face, layerId, order, over);
                        // When the spray cannot be made, the empty object is destroyed and the
                        // layer shows nothing.
                        if (L.Spray == null) { Destroy(go); return; }
                        L.Go = go;
                        break;
                    }
                    case "sound":
                    {
                        string sname = (string)L.S["name"] ?? "";
                        string pick = (string)L.S["pick"];
                        // A "pick" sound goes through Picks, with "name" passed along only when it
                        // is not empty.
                        if (pick != null)
                        {
                            // A two-number pitch picks a random value between them on each play. A
                            // plain number is used as it is, and the default is 1.
                            float pickPitch = L.S["pitch"] is JArray pr && pr.Count >= 2 ? UnityEngine.Random.Range((float)pr[0], (float)pr[1]) : (float?)L.S["pitch"] ?? 1f;
                            Picks.Play(pick, Origin(), (float?)L.S["volume"] ?? 1f, sname.Length > 0 ? sname : null, pickPitch, anchor != null ? anchor.gameObject : null);
                            break;
                        }
                        // With a "bundle", the sound comes from Sound.Pick, otherwise from
                        // Sound.Loaded.
                        var sound = L.S["bundle"] != null ? Sound.Pick(sname, null) : Sound.Loaded(sname);
                        float pitch = L.S["pitch"] is JArray pw && pw.Count >= 2 ? UnityEngine.Random.Range((float)pw[0], (float)pw[1]) : (float?)L.S["pitch"] ?? 1f;
                        Sound.Play(sound, Origin(), pitch, (float?)L.S["volume"] ?? 1f);
                        break;
                    }
                    case "flash":
                    {
                        // The flash runs on the anchor, with the preset "flashWhiteQuick" by
                        // default.
                        if (anchor != null) Flash(anchor.gameObject, (string)L.S["preset"] ?? "flashWhiteQuick");
                        break;
                    }
                    case "hitstop":
                    {
                        string type = (string)L.S["type"] ?? "QuickFreeze";
                        // The type must name a member of the freeze enum. An unknown name is
                        // logged, and nothing freezes.
                        if (Enum.TryParse<GlobalEnums.FreezeMomentTypes>(type, out var freeze) && GameManager.instance != null)
                            GameManager.instance.FreezeMoment(freeze, (Action)null);
                        else Kit.Log.LogWarning($"recipe: no freeze type {type}");
                        break;
                    }
                    case "fov":
                    {
                        // The default offset is -1 over 0.5 seconds, eased. Restore eases it back
                        // to 0 unless "back" is false.
                        if (GameCameras.instance != null)
                            GameCameras.instance.forceCameraAspect.SetFovOffset((float?)L.S["offset"] ?? -1f, (float?)L.S["time"] ?? 0.5f, AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
                        break;
                    }
                    case "light":
                    {
                        // The darkness level before the change is stored, so Restore can put it
                        // back.
                        if (L.S["darkness"] != null)
                        {
                            L.DarkWas = DarknessRegion.GetDarknessLevel();
                            DarknessRegion.SetDarknessLevel((int)L.S["darkness"]);
                        }
                        // The hero light's alpha before the change is stored, and only when the
                        // hero has a HeroLight.
                        if (L.S["heroLight"] != null && HeroController.instance != null)
                        {
                            var light = HeroController.instance.GetComponent<HeroLight>();
                            if (light != null)
                            {
                                L.HeroLightWas = light.Alpha;
                                light.Alpha = (float)L.S["heroLight"];
                            }
                        }
                        break;
                    }
                    case "jitter":
                    {
                        // The jitter starts from no shift. Body then moves the anchor by the
                        // change each frame.
                        L.JitterBase = Vector3.zero;
                        break;
                    }
                    case "tint":
                    {
                        // The anchor sprite's colour is kept so that tinting blends from it and
                        // Restore returns to it.
                        if (anchor != null && anchor.GetComponent<tk2dBaseSprite>() is tk2dBaseSprite sprite) L.TintWas = sprite.color;
                        break;
                    }
                    case "shot":
                    {
                        // Without a "shot" object, the layer only logs a warning.
                        if (!(L.S["shot"] is JObject shotJson))
                        {
                            Kit.Log.LogWarning("recipe: a shot layer needs a \"shot\" spec");
                            return;
                        }
                        var spec = Shot.Spec.FromJson(shotJson);
                        var o = Origin();
                        var from = new Vector3(o.x + L.At.x * face, o.y + L.At.y, o.z);
                        var owner = anchor != null ? anchor.gameObject : null;
                        // "aim": "hero" fires toward the hero's position at this moment. Otherwise
                        // the shot goes along "angle".
                        if ((string)L.S["aim"] == "hero" && HeroController.instance != null)
                            Shot.Aim(spec, from, HeroController.instance.transform.position, owner, (float?)L.S["delay"] ?? 0f);
                        else
                        {
                            // The angle is in degrees, and its x part is mirrored: 30 facing left
                            // gives the direction (-0.866, 0.5).
                            float angle = ((float?)L.S["angle"] ?? 0f) * Mathf.Deg2Rad;
                            Shot.Fire(spec, from, new Vector2(Mathf.Cos(angle) * face, Mathf.Sin(angle)), owner, (float?)L.S["delay"] ?? 0f);
                        }
                        break;
                    }
                    case "shake":
                    {
                        // The profile defaults to "TinyShake", and the "seconds" value is passed
                        // along with it.
                        var profile = Shake.Shortened((string)L.S["profile"] ?? "TinyShake", (float?)L.S["seconds"] ?? 0f);
                        if (profile != null) Shake.Do(profile, this);
                        else Kit.Log.LogWarning($"recipe: no camera profile \"{(string)L.S["profile"]}\" (GlobalSettings.Camera's: TinyShake, SmallShake, AverageShake, AverageShakeQuick, BigShake, BigShakeQuick, EnemyKillShake, TinyRumble, SmallRumble, MedRumble, BigRumble)");
                        break;
                    }
                }
                // Every object a layer makes gets a Made component, at most one.
                if (L.Go != null && L.Go.GetComponent<Made>() == null) L.Go.AddComponent<Made>();
            }
            catch (Exception e) { Kit.Log.LogWarning($"recipe: layer {kind} failed: {e.Message}"); }
        }

        /// <summary>A silhouette's colour: the copied mesh's alpha, and the flash colour on its renderer.</summary>
        private static void Tint(Layer L, Color c)
        {
            // Only silhouettes have all three of these, so other layers do nothing here.
            if (L.Mesh == null || L.Drawn == null || L.Block == null) return;
            // The alpha is handed to the copier as a white colour with a 0..255 alpha byte: 0.5
            // becomes 128.
            if (L.Copier != null) L.Copier.Colour = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(Mathf.Clamp01(c.a) * 255f));
            L.Drawn.GetPropertyBlock(L.Block);
            L.Block.SetFloat(FlashAmount, (float?)L.S["flash"] ?? 1f);
            L.Block.SetColor(FlashColor, new Color(c.r, c.g, c.b, 1f));
            L.Drawn.SetPropertyBlock(L.Block);
        }

        /// <summary>Runs a SpriteFlash preset, looked up by its method name, on the object; false when there is none.</summary>
        private static bool Flash(GameObject on, string preset)
        {
            // The object must have a SpriteFlash component. Otherwise a warning is logged and
            // false comes back.
            var f = on.GetComponent<SpriteFlash>();
            if (f == null) { Kit.Log.LogWarning($"recipe: {on.name} has no SpriteFlash for {preset}"); return false; }
            // The preset is a public method of SpriteFlash that takes no arguments, found by name
            // and cached, null included.
            if (!flashes.TryGetValue(preset, out var m)) flashes[preset] = m = typeof(SpriteFlash).GetMethod(preset, Type.EmptyTypes);
            if (m == null) { Kit.Log.LogWarning($"recipe: no SpriteFlash preset {preset}"); return false; }
            m.Invoke(f, null);
            return true;
        }

        /// <summary>
        /// Shader property ids, looked up once and shared by every player.
        /// </summary>
        private static readonly int FlashAmount = Shader.PropertyToID("_FlashAmount");
        private static readonly int FlashColor = Shader.PropertyToID("_FlashColor");
        private static readonly Dictionary<string, System.Reflection.MethodInfo> flashes = new();

        /// <summary>One layer of a playing recipe: its spec, its clock, and what was made for it.</summary>
        private sealed class Layer
        {
            /// <summary>
            /// S is the layer's spec. T and Until are its start and end on the player's clock.
            /// </summary>
            public JObject S;
            public float T, Until;
            public GameObject Go;
            public tk2dBaseSprite Sprite;
            public SpriteRenderer Glow;
            /// <summary>
            /// The offset, velocity and scale from the spec. Scale stays 1 on both axes when not
            /// given.
            /// </summary>
            public Vector2 At, Vel, Scale = Vector2.one;
            public float Rot, Spin, Flash = 1f;
            public Color Tint = Color.white;
            public JArray Keys;
            public bool Follow, Turn, Started, Live;
            public Vector3 Fixed;
            /// <summary>
            /// The player time of the last echo, or -1 before the first one.
            /// </summary>
            public float EchoAt = -1f;
            public Mesh Mesh;
            public MeshRenderer Drawn;
            public MaterialPropertyBlock Block;
            public Spray Spray;
            public FormGlow Form;
            public LiveMesh Copier;
            public string FollowId;                          // another layer's id, whose place this one hangs off
            public Color? Whiten;
            public JObject Echo;
            public Vector3? Point;                         // set each frame by the caller instead of the anchor
            public JObject When;
            public float? For, Fallback;
            public bool Restored, Made;
            /// <summary>The shift a jitter layer has put on the anchor, so putting it back removes only that.</summary>
            public Vector3 JitterBase;
            /// <summary>The anchor sprite's colour before a tint layer, to turn back.</summary>
            public Color TintWas;
            /// <summary>
            /// int.MinValue and -1 mean "not changed", so Restore leaves them alone.
            /// </summary>
            public int DarkWas = int.MinValue;
            public float HeroLightWas = -1f;
            public JArray Timeline;
            /// <summary>
            /// The index of the next timeline step not yet run.
            /// </summary>
            public int TimelineNext;
        }

        /// <summary>
        /// One frozen copy of a layer's mesh, with its birth time, life, starting alpha and
        /// whitening colour.
        /// </summary>
        private sealed class EchoCopy
        {
            public GameObject Go;
            public Mesh Mesh;
            public Color Tint;
            public MeshRenderer Drawn;
            /// <summary>
            /// Each echo has its own property block, which AgeEchoes refills on every tick.
            /// </summary>
            public MaterialPropertyBlock Block = new();
            public float Born, Life, Alpha;
        }

        private void OnDestroy()
        {
            // The layers put back before the parts are taken back.
            if (hooked && animr != null) animr.AnimationEventTriggeredEvent -= OnAnimEvent;
            // Restore skips layers it already put back, so a Stop before destruction does not undo
            // anything twice.
            foreach (var L in layers) Restore(L);
            foreach (var L in layers) if (L.Go != null) Destroy(L.Go);
        }
    }
}
