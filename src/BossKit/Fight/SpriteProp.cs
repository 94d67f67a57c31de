/*
 * Draws boss-fight props from sprite frames and drives each one through a small state machine:
 * hidden, telling, growing, standing, then sinking. Make resolves the frames through a per-atlas
 * name cache and builds a root at the foot, with a child that carries the renderer, a trigger
 * outline, the hurt part and an optional tink copy. Make also registers the prop in a static live
 * list, hooks the owner's death once, and hooks scene unload and teardown once. Each Update
 * advances the frame from the state's clock, switches harm on or off against HurtsFrom, runs
 * queued turns, re-places the body and ends the prop when its Life runs out. Static state covers
 * the live list, the sprite cache, the shared material and the set of hooked owners.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using BossKit.Core;
using BossKit.World;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.SceneManagement;

namespace BossKit.Fight
{
    // A prop shown in the fight as a sprite rather than as a GameObject. It is a set of frames that appears at a foot point
    // and can play a tell. It grows frame by frame and starts to hurt the hero once the growth reaches HurtsFrom. Later it
    // sinks back through the same frames, or it goes when its life runs out.
    //
    // The hurt collider follows the frame. It is the convex hull of the frame's sprite vertices, drawn in toward its middle
    // by HurtInset, and it is re-fit each time a new frame is shown.
    //
    // A donor that has a TinkEffect can lend a stripped copy of itself. The copy carries the same outline, so the needle
    // clinks off the prop.
    internal sealed class SpriteProp : MonoBehaviour
    {
        /// <summary>
        /// With copies a spec shallowly, so arrays such as Grow and Tell stay shared with the spec
        /// it came from.
        /// </summary>
        public sealed class Spec
        {
            public string Name = "Sprite Prop";
            // The drawings are looked up by name. The SpriteAtlas borrowed as Atlas (from AtlasFile) is tried first, and
            // Pictures.Find is used after that.
            public string Atlas;
            /// <summary>
            /// Want asks for the atlas only when both Atlas and AtlasFile are set.
            /// </summary>
            public string AtlasFile;
            /// <summary>
            /// May be empty, and then ShowTell does nothing and the prop stays hidden until Grow.
            /// </summary>
            public string[] Tell = Array.Empty<string>();
            /// <summary>
            /// Needs at least one frame, and every name must resolve, or Make returns null.
            /// </summary>
            public string[] Grow = Array.Empty<string>();
            /// <summary>
            /// The growth frame is clock times Fps, capped at the last frame, so at 18 fps frame 4
            /// shows from about 0.22 s.
            /// </summary>
            public float Fps = 18f;
            public float TellFps = 12f;
            /// <summary>
            /// Sinking steps back one frame every 1/SinkFps seconds, starting from the frame shown
            /// when Sink was called.
            /// </summary>
            public float SinkFps = 32f;
            /// <summary>
            /// Scales the art and the FootBelow offset alike.
            /// </summary>
            public float Scale = 1f;
            // The drawing's offset from the foot, on the art's own scale.
            public float FootBelow;
            // The lean in degrees, mirrored by facing. The lean given to Make overrides it.
            public float Lean;
            // Handed to Hurt.Make.
            public bool Clashes;
            // A donor with a TinkEffect. A copy of it lets the needle clink off the prop.
            public GameObject TinkFrom;
            // The sorting layer and order. Without a layer, the drawing sorts one below the owner's renderer.
            public string SortingLayer;
            /// <summary>
            /// Used only together with SortingLayer.
            /// </summary>
            public int SortingOrder;
            // The growth frame from which the prop hurts (-1: never).
            public int HurtsFrom = 1;
            // The damage the hurt part deals.
            public int Damage = 1;
            /// <summary>
            /// The fraction each hull point moves toward the hull's centre, clamped to 0..1.
            /// </summary>
            public float HurtInset = 0.15f;
            public Color Tint = Color.white;
            public float Z = 0.002f;
            /// <summary>
            /// Seconds from Make after which the prop goes, whatever state it is in.
            /// </summary>
            public float Life = 10f;
            public Spec With(Action<Spec> change)
            {
                Spec s = (Spec)MemberwiseClone();
                change(s);
                return s;
            }
        }

        public Spec S;
        // The prop goes when its owner dies (see Listen).
        public GameObject Owner;
        Sprite[] tell = Array.Empty<Sprite>();
        Sprite[] grow = Array.Empty<Sprite>();

        enum Doing { Hidden, Telling, Growing, Standing, Sinking }
        Doing now = Doing.Hidden;
        // The growth frame the prop is showing (-1 before the growth), so entering a frame happens once.
        int shown = -1;
        /// <summary>
        /// Seconds since the current state began; ShowTell, Grow and Sink reset it to zero.
        /// </summary>
        float clock;
        SpriteRenderer drawing;
        /// <summary>
        /// The trigger outline on the drawing. It is enabled only while the prop hurts.
        /// </summary>
        PolygonCollider2D box;
        // The same shape on the tink copy of a donor (null when there is no donor). It is kept in step with the art in Show.
        PolygonCollider2D tinkBox;
        DamageHero hurt;
        /// <summary>
        /// Comes from Hurt.Make, and Place moves it onto the drawing every frame.
        /// </summary>
        Rigidbody2D body;
        /// <summary>
        /// Pending turns as target angle, seconds and ease.
        /// </summary>
        readonly Queue<(float to, float seconds, Func<float, float>)> turns = new Queue<(float, float, Func<float, float>)>();
        (float from, float to, float seconds, Func<float, float> ease, float began)? turning;
        /// <summary>
        /// Hulls are cached per prop because the inset comes from this prop's spec.
        /// </summary>
        readonly Dictionary<Sprite, Vector2[]> outlines = new Dictionary<Sprite, Vector2[]>();
        // Raised once the growth reaches its last frame.
        public event Action<SpriteProp> Grown;
        /// <summary>
        /// The Time.time of Make, from which Life is measured.
        /// </summary>
        float made;
        // The lean, and the facing: -1 when facing right, 1 when facing left.
        float lean;
        float side;
        /// <summary>
        /// Set by Gone or OnDestroy; after that every action and Update does nothing.
        /// </summary>
        bool ended;

        /// <summary>
        /// Every prop made and not yet destroyed; destroyed entries are pruned on scene unload.
        /// </summary>
        static readonly List<SpriteProp> live = new List<SpriteProp>();
        /// <summary>
        /// Keyed by atlas and name; a failed lookup is stored as null and tried again on the next
        /// request.
        /// </summary>
        static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
        // The one material all the drawings share.
        static Material plain;
        int sinkFrom;
        /// <summary>
        /// Instance IDs of owners whose death is already hooked.
        /// </summary>
        static readonly HashSet<int> listening = new HashSet<int>();

        // Frame names: the stem followed by a four-digit number, counting up from 'from'.
        public static string[] Names(string stem, int count, int from = 0)
        {
            string[] names = new string[count];
            // For example, Names("spike", 3, 5) gives spike0005, spike0006 and spike0007.
            for (int i = 0; i < count; i++) names[i] = stem + (from + i).ToString("0000");
            return names;
        }

        // Ease curves for Turn.
        public static float EaseOutSine(float u) => Ease.OutSine(u);
        public static float EaseInOutSine(float u) => Ease.InOutSine(u);

        // Asks for the atlas that a spec's drawings come from, so that it is loaded by the time the prop is made.
        public static void Want(Spec s)
        {
            if (s.Atlas != null && s.AtlasFile != null) Borrow.Ask<SpriteAtlas>(s.Atlas, s.AtlasFile);
        }

        static Sprite Drawing(Spec s, string name)
        {
            // Without an atlas, the key is just "/" followed by the name.
            string key = s.Atlas + "/" + name;
            if (sprites.TryGetValue(key, out Sprite cached) && cached != null) return cached;
            Sprite sp = null;
            if (s.Atlas != null)
            {
                SpriteAtlas a = Borrow.Get<SpriteAtlas>(s.Atlas);
                if (a != null) sp = a.GetSprite(name);
            }
            // Falls back to Pictures.Find when there is no atlas, the atlas is not loaded, or it
            // lacks the name.
            if (sp == null) sp = Pictures.Find(name, out _);
            // The sprite is renamed to the name asked for.
            if (sp != null) sp.name = name;
            return sprites[key] = sp;
        }

        public static SpriteProp Make(Spec s, Vector2 foot, bool faceRight, GameObject owner, float? lean = null)
        {
            Sprite[] g = Array.ConvertAll(s.Grow, n => Drawing(s, n));
            Sprite[] t = Array.ConvertAll(s.Tell, n => Drawing(s, n));
            // A single unresolved frame in either list stops the prop from being made.
            if (g.Length == 0 || Array.Exists(g, x => x == null) || Array.Exists(t, x => x == null))
            {
                Kit.Log.LogWarning("sprite prop: " + s.Name + ": drawings missing (" + string.Join(", ", Array.FindAll(s.Grow, n => Drawing(s, n) == null)) + string.Join(", ", Array.FindAll(s.Tell, n => Drawing(s, n) == null)) + "); not made");
                return null;
            }
            // The root sits at the foot, so rotating it pivots the art about the foot.
            GameObject go = new(s.Name);
            go.transform.position = new Vector3(foot.x, foot.y, s.Z);
            SpriteProp p = go.AddComponent<SpriteProp>();
            p.S = s;
            p.Owner = owner;
            p.grow = g;
            p.tell = t;
            // Place multiplies the angle by this, so a right-facing prop leans the other way.
            p.side = faceRight ? -1f : 1f;
            p.lean = lean ?? s.Lean;
            p.made = Time.time;

            // The art, its collider and its hurt part sit on a child. The child is placed FootBelow from the foot and is
            // mirrored in x when the prop faces right.
            GameObject dr = new(s.Name + " Drawing");
            dr.transform.SetParent(go.transform, false);
            dr.transform.localPosition = new Vector3(0f, s.FootBelow * s.Scale, 0f);
            dr.transform.localScale = new Vector3(s.Scale * (faceRight ? -1f : 1f), s.Scale, 1f);
            p.drawing = dr.AddComponent<SpriteRenderer>();
            // If the shader is not found, the renderer keeps its default material.
            Shader shader = Shader.Find("Sprites/Default");
            if (shader != null) p.drawing.sharedMaterial = Plain(shader);
            p.drawing.color = s.Tint;
            Renderer host = owner != null ? owner.GetComponent<Renderer>() : null;
            if (s.SortingLayer != null)
            {
                p.drawing.sortingLayerName = s.SortingLayer;
                p.drawing.sortingOrder = s.SortingOrder;
            }
            else if (host != null)
            {
                p.drawing.sortingLayerID = host.sortingLayerID;
                // Sorts one below the owner so the prop draws behind it.
                p.drawing.sortingOrder = host.sortingOrder - 1;
            }
            // Hidden until ShowTell or Grow.
            p.drawing.enabled = false;

            p.box = dr.AddComponent<PolygonCollider2D>();
            p.box.isTrigger = true;
            p.box.enabled = false;

            // The hurt part is built on the drawing child, so it rotates and mirrors with the art.
            p.hurt = Hurt.Make(dr, s.Damage, s.Clashes, out p.body);
            p.hurt.enabled = false;

            // The needle clinks off a copy of the donor, which takes its outline from the art.
            if (s.TinkFrom != null) p.tinkBox = Tink(s.TinkFrom, dr.transform, s.Name);

            // Placed once now, so the body starts on the drawing before the first Update.
            p.Place();
            live.Add(p);
            Listen(owner);
            // Only the first Make hooks scene unload and teardown.
            Hook();
            return p;
        }

        // One material for all props, made on first use.
        private static Material Plain(Shader sh) => plain != null ? plain : plain = new(sh) { name = "Sprite Prop Plain" };

        // A stripped copy of a donor that has a TinkEffect, placed under the art. It keeps a single polygon collider that
        // follows the frame.
        static PolygonCollider2D Tink(GameObject donor, Transform art, string name)
        {
            // Without a TinkEffect there is no copy, and Harm and Show skip the tink outline.
            if (donor.GetComponent<TinkEffect>() == null)
            {
                Kit.Log.LogWarning("sprite prop: " + name + ": its tink donor " + donor.name + " has no TinkEffect; the needle passes through it");
                return null;
            }
            // The donor is copied while it is inactive, so the copy wakes only once it has been stripped and placed.
            bool was = donor.activeSelf;
            donor.SetActive(false);
            GameObject clone = Instantiate(donor);
            // The donor gets back its own active state.
            donor.SetActive(was);
            clone.name = name + " Tink";
            // The new collider is added first so that the loop below can keep it and remove every
            // other collider.
            PolygonCollider2D c = clone.AddComponent<PolygonCollider2D>();
            c.isTrigger = true;
            c.enabled = false;
            foreach (Collider2D o in clone.GetComponents<Collider2D>())
                if (o != c) DestroyImmediate(o);
            // Its DamageHero parts are removed so the copy never hurts.
            foreach (DamageHero each in clone.GetComponents<DamageHero>()) DestroyImmediate(each);
            // Children go from last to first so that each index stays valid as they are removed.
            for (int i = clone.transform.childCount - 1; i >= 0; i--) DestroyImmediate(clone.transform.GetChild(i).gameObject);
            // Under the art it takes on the mirror, scale, lean and turn.
            clone.transform.SetParent(art, false);
            clone.transform.localPosition = Vector3.zero;
            clone.transform.localRotation = Quaternion.identity;
            clone.transform.localScale = Vector3.one;
            clone.SetActive(true);
            return c;
        }

        // The tell: showing, not hurting.
        public void ShowTell()
        {
            if (ended || tell.Length == 0) return;
            now = Doing.Telling;
            clock = 0f;
            drawing.enabled = true;
            Note("telling " + S.Name);
            // The first tell frame shows at once, and Update then cycles the rest.
            Show(tell[0]);
        }

        // Starts the growth from its first frame.
        public void Grow()
        {
            // It works from any state, even Standing or Sinking, and restarts at frame 0, which
            // shows on the next Update.
            if (ended) return;
            now = Doing.Growing;
            clock = 0f;
            // Set to -1 so that frame 0 counts as a new frame and is shown.
            shown = -1;
            if (hurt.enabled) Harm(false);
            drawing.enabled = true;
            Note("growing " + S.Name + "  from " + made);
        }

        // Sinks back through the growth frames, starting at the one shown now. A prop that has not grown yet goes at once.
        // When harmless is set, the hurt part is switched off first.
        public void Sink(bool harmless = false)
        {
            if (ended || now == Doing.Sinking) return;
            // A prop still hidden or telling has no growth frame to sink through, so it ends at
            // once.
            if (now == Doing.Hidden || now == Doing.Telling || shown < 0) { Gone("sunk before it grew"); return; }
            // Without harmless, Update turns the hurt off once the frame drops below HurtsFrom.
            if (harmless && hurt.enabled) Harm(false);
            sinkFrom = shown;
            now = Doing.Sinking;
            clock = 0f;
            Note("sinking " + S.Name + "  from #" + sinkFrom);
        }

        // Queues an eased turn to the angle 'to' over 'seconds'. Turns run one after another.
        public void Turn(float to, float seconds, Func<float, float> ease) => turns.Enqueue((to, Mathf.Max(0.001f, seconds), ease));

        // The angle the turns have reached. It is added to the lean.
        public float Turned { get; private set; }

        void Update()
        {
            if (ended) return;
            float dt = Time.deltaTime;
            clock += dt;
            switch (now)
            {
                case Doing.Telling:
                    // The tell loops; at 12 fps with 3 frames, 0.3 s gives index 3, which wraps to
                    // frame 0.
                    Show(tell[(int)(clock * S.TellFps) % tell.Length]);
                    break;
                case Doing.Growing:
                {
                    // With 18 fps and 5 frames, clock 0.2 gives frame 3, and 0.25 gives 4, which
                    // is the cap.
                    int i = Mathf.Min(grow.Length - 1, (int)(clock * S.Fps));
                    // Frames, hull fitting and harm run only when the frame changes.
                    if (i != shown)
                    {
                        shown = i;
                        Show(grow[i]);
                        // Harm is switched on once; hurt.enabled stops it from being lit again.
                        if (S.HurtsFrom >= 0 && i >= S.HurtsFrom && !hurt.enabled) Harm(true);
                    }
                    // Grown fires once, because the state leaves Growing. A handler that throws is
                    // logged, and the prop goes on.
                    if (i == grow.Length - 1)
                    {
                        now = Doing.Standing;
                        try { Grown?.Invoke(this); }
                        catch (Exception e) { Kit.Log.LogError(string.Format("sprite prop: {0}: its growth's end threw: {1}", S.Name, e)); }
                    }
                    break;
                }
                case Doing.Sinking:
                {
                    int i = (int)(clock * S.SinkFps);
                    int from = sinkFrom - i;
                    // With sinkFrom 4 at 32 fps, clock 0.16 gives i 5 and from -1, so the prop
                    // goes.
                    if (from < 0) { Gone("it sank"); return; }
                    if (from != shown)
                    {
                        shown = from;
                        Show(grow[from]);
                    }
                    // Hurt stops as soon as the sinking frame falls below HurtsFrom.
                    if (hurt.enabled && (S.HurtsFrom < 0 || from < S.HurtsFrom)) Harm(false);
                    break;
                }
            }
            // A new turn starts only after the last one has ended, from the angle reached and the
            // current time.
            if (turning == null && turns.Count > 0) { var (to, sec, e) = turns.Dequeue(); turning = (Turned, to, sec, e, Time.time); }
            // LerpUnclamped lets an ease overshoot the target; clearing the turn at u of 1 lets
            // the next one start on the following frame.
            if (turning.HasValue) { var (start, end, span, ease, began) = turning.Value; float u = Mathf.Clamp01((Time.time - began) / span); Turned = Mathf.LerpUnclamped(start, end, ease(u)); if (u >= 1f) turning = null; }
            // Runs in every state, so turns keep moving while the prop is hidden or standing.
            Place();
            // The life check comes last, and Gone switches harm off at once.
            if (Time.time - made >= S.Life) Gone("its life ran out");
        }

        // The prop's own pivot sits at the foot, so the lean and the turns are a rotation of it. The body follows the drawing.
        void Place()
        {
            // A lean of 10 plus a turn of 5 on a right-facing prop gives -15 degrees.
            float angle = (lean + Turned) * side;
            transform.rotation = Quaternion.Euler(0f, 0f, angle);
            body.position = drawing.transform.position;
            body.rotation = drawing.transform.eulerAngles.z;
        }

        void Show(Sprite frame)
        {
            if (frame == null) return;
            drawing.sprite = frame;
            // The hull is computed once per sprite and reused.
            if (!outlines.TryGetValue(frame, out Vector2[] hull)) outlines[frame] = hull = Outline(frame, S.HurtInset);
            // Both outlines take exactly one path, the current frame's hull.
            box.pathCount = 1;
            box.SetPath(0, hull);
            // The tink copy takes the same outline.
            if (tinkBox != null)
            {
                tinkBox.pathCount = 1;
                tinkBox.SetPath(0, hull);
            }
        }

        /// <summary>
        /// The outline, the hurt part and the tink copy always switch together.
        /// </summary>
        void Harm(bool on)
        {
            box.enabled = on;
            hurt.enabled = on;
            if (tinkBox != null) tinkBox.enabled = on;
            Note((on ? "its hurt part lit: " : "its hurt part let go: ") + S.Name);
        }

        // A frame's picture as a collider: the convex hull of its vertices, drawn in toward its own middle.
        static Vector2[] Outline(Sprite s, float inset)
        {
            List<Vector2> pts = new(s.vertices);
            // Monotone chain.
            pts.Sort((a, b) => a.x != b.x ? a.x.CompareTo(b.x) : a.y.CompareTo(b.y));
            // Positive for a counter-clockwise turn; points at zero or below are popped, so
            // collinear points drop out.
            float Cross(Vector2 o, Vector2 a, Vector2 b) => (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);
            List<Vector2> hull = new();
            // The forward pass builds the lower hull, and the backward pass builds the upper hull.
            foreach (int dir in new[] { 0, 1 })
            {
                // Each pass pops only the points it added itself.
                int start = hull.Count;
                for (int i = 0; i < pts.Count; i++)
                {
                    Vector2 p = pts[dir == 0 ? i : pts.Count - 1 - i];
                    while (hull.Count >= start + 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 0f) hull.RemoveAt(hull.Count - 1);
                    hull.Add(p);
                }
                // Each pass's last point is the next pass's first, so it is dropped to avoid a
                // duplicate.
                hull.RemoveAt(hull.Count - 1);
            }
            // The centre is the mean of the hull points, not the area centroid.
            Vector2 centre = Vector2.zero;
            foreach (Vector2 p in hull) centre += p;
            // Max avoids dividing by zero when the hull is empty.
            centre /= Mathf.Max(1, hull.Count);
            for (int i = 0; i < hull.Count; i++)
                hull[i] = Vector2.Lerp(hull[i], centre, Mathf.Clamp01(inset));
            return hull.ToArray();
        }

        public void Gone(string why)
        {
            if (ended) return;
            ended = true;
            // Harm goes off now, since the object is destroyed only at the end of the frame.
            Harm(false);
            Note("gone: " + S.Name + "  (" + why + ")");
            Destroy(gameObject);
        }

        /// <summary>
        /// Removes the prop from live even when it is destroyed outside Gone, for example at
        /// teardown.
        /// </summary>
        void OnDestroy()
        {
            live.Remove(this);
            ended = true;
        }

        /// <summary>
        /// Calls, and the building of their text arguments, are kept only in builds that define
        /// DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        void Note(string text) { _ = Owner != null; }

        // When the owner dies, its props go with it. This is hooked once per owner, however many props it has.
        static void Listen(GameObject owner)
        {
            // A second prop for the same owner adds nothing, so ClearAll runs once per death.
            if (owner == null || !listening.Add(owner.GetInstanceID())) return;
            HealthManager h = owner.GetComponent<HealthManager>();
            if (h != null) h.OnDeath += () => ClearAll(owner);
        }

        public static void ClearAll(GameObject owner)
        {
            // A copy is iterated, so the live list may change during the loop.
            foreach (SpriteProp p in live.ToArray())
                if (p != null && p.Owner == owner && !p.ended)
                {
                    // Harm goes off first, since Sink alone keeps it on while the frame is at or
                    // above HurtsFrom.
                    p.Harm(false);
                    p.Sink();
                }
        }

        /// <summary>
        /// Returns a new list of the owner's props that have not ended.
        /// </summary>
        public static List<SpriteProp> Of(GameObject owner) => live.FindAll(p => p != null && p.Owner == owner && !p.ended);

        static void Hook()
        {
            if (hooked) return;
            hooked = true;
            // Entries of props destroyed with the scene are dropped.
            Kit.OnSceneUnloaded(_ => live.RemoveAll(p => p == null));
            Kit.OnTeardown("sprite props", () =>
            {
                foreach (SpriteProp p in live)
                    if (p != null) Destroy(p.gameObject);
                live.Clear();
                Kit.DestroyMade(plain);
                plain = null;
                // Reset, so the next Make hooks again after teardown.
                hooked = false;
            });
        }
        static bool hooked;
    }
}
