/*
 * Builds and drives one particle emitter on a game object from a JSON spec. Make finds a material,
 * sets up a child ParticleSystem with its own emission turned off, and attaches this component, so
 * every particle is placed by hand through Emit. Each LateUpdate does one-time setup on the first
 * frame (gather knots and an opening burst), then advances a private age clock, reshapes live
 * particles through Pull and Swelling, and emits by time rate and by distance moved. Start points
 * come from simple shapes, a Bézier route, or pixels sampled from the followed tk2d sprite, cached
 * per sprite definition. Outside callers steer the effect with Gather, Swell, Pop, StreamFrom,
 * Face and SetPoints, and all but the last two also stop emission.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace BossKit.Core
{
    /// <summary>
    /// The public actions share the scratch buffer held and the age clock. Age only advances inside
    /// LateUpdate, so a timing started by Gather or Swell is measured in frame time summed from the
    /// call onward, and nothing moves while the component is disabled.
    /// </summary>
    internal sealed class Spray : MonoBehaviour
    {
        /// <summary>
        /// Defaults to doing nothing; callers assign a sink to see messages about missing materials
        /// and unreadable drawings.
        /// </summary>
        public static Action<string> Log = _ => { };

        /// <summary>
        /// Starts empty, so any key read before Make assigns a spec comes back null and takes its
        /// default.
        /// </summary>
        private JObject spec = new JObject();
        private ParticleSystem system;
        /// <summary>
        /// Replaced by a seeded generator when the spec has an integer "seed". It drives every
        /// random start point, spread and sprite sample, so for a given seed and call order the
        /// picks repeat.
        /// </summary>
        private System.Random rng = new System.Random();
        /// <summary>
        /// Multiplied into every authored x offset and cosine, so -1 mirrors angles, knots, drift,
        /// shapes and routes across the vertical axis.
        /// </summary>
        private float forward = 1f;
        /// <summary>
        /// Sampled start points per sprite definition, filled on first use and never cleared, so
        /// each frame of an animated sprite is read only once.
        /// </summary>
        private readonly Dictionary<tk2dSpriteDefinition, Vector3[]> solid = new();
        private bool emitting = true;
        /// <summary>
        /// When set, the next emitting frame moves last to the current position, so distance
        /// travelled while emission was off does not count toward perUnit.
        /// </summary>
        private bool fresh = true;
        /// <summary>
        /// Fractional particles carried between frames. For example, a rate of 30 at 60 frames a
        /// second adds 0.5 a frame, so one particle goes out every second frame.
        /// </summary>
        private float owed;
        /// <summary>
        /// Position on the previous frame. It gives the distance for perUnit and the start of the
        /// path that a frame's particles are spread along.
        /// </summary>
        private Vector3 last;
        private bool begun;
        /// <summary>
        /// True when particles simulate in the child's local space. World positions and velocities
        /// are then converted before every Emit, and converted back when particles are read.
        /// </summary>
        private bool local;

        public Color Colour = Color.white;
        /// <summary>
        /// Scales only rate and perUnit emission. The opening burst and explicit Emit counts ignore
        /// it.
        /// </summary>
        public float Strength = 1f;

        /// <summary>
        /// The renderer whose sprite supplies body points and whose transform carries mesh
        /// positions into world space.
        /// </summary>
        private Renderer body;
        private tk2dBaseSprite bodySprite;

        /// <summary>
        /// Age at which pulling toward knots begins. A negative value means no gather is set.
        /// </summary>
        private float gatherAt = -1f;
        private float gatherFor = 0.4f;
        private float gatherHold = 0.5f;
        private float knotRadius = 0.35f;
        /// <summary>
        /// Age at which swelling began, or negative when not swelling. Pop resets it.
        /// </summary>
        private float swellAt = -1f;
        private float swellGrow = 1f;
        /// <summary>
        /// Scratch particle buffer shared by Pop, Centre, Swelling and Pull. It is grown to at
        /// least 256 entries and never shrunk.
        /// </summary>
        private ParticleSystem.Particle[] held;
        /// <summary>
        /// The progress t reached on the previous swelling frame. Sizes are scaled by the ratio
        /// between this frame's and that frame's growth.
        /// </summary>
        private float swellFor, swellDone;
        /// <summary>
        /// Middle of the tight cluster at the last Emit. A move-spread emit sweeps from here, and
        /// OnEnable clears it so a re-enabled spray starts without a sweep.
        /// </summary>
        private Vector3? lastTight;
        /// <summary>
        /// Side, in pixels, of the square readback used when the sprite sheet cannot be read
        /// directly.
        /// </summary>
        private const int Look = 128;
        /// <summary>
        /// Outward velocity for the particle being built. It is reset per particle and set only on
        /// the edge-normal body path.
        /// </summary>
        private Vector3 edgePush;
        /// <summary>
        /// Position on the first LateUpdate. Knots from the spec are offsets from it.
        /// </summary>
        private Vector3 home;
        private float age;
        /// <summary>
        /// Time.time of the first Grown call, or negative before it.
        /// </summary>
        private float born = -1f;
        /// <summary>
        /// Cached, already mirrored control points of the curve. Null means the next Route call
        /// rebuilds them from the spec.
        /// </summary>
        private Vector3[] route;
        /// <summary>
        /// Gather targets in world space.
        /// </summary>
        private Vector3[] knots;
        /// <summary>
        /// Hold seconds per knot, index-aligned with knots. Null means every knot uses gatherHold.
        /// </summary>
        private float[] release;
        /// <summary>
        /// Outward directions per sprite definition, index-aligned with that definition's entry in
        /// solid. They are stored only when the spec sets "edge" above zero.
        /// </summary>
        private readonly Dictionary<tk2dSpriteDefinition, Vector3[]> normals = new();
        /// <summary>
        /// Normals for the point array BodyPoints last returned. Emit uses them only when the two
        /// lengths match.
        /// </summary>
        private Vector3[] lastNormals = Array.Empty<Vector3>();

        /// <summary>
        /// Final count of body points when banded, and the sample target when "evenly" is off.
        /// </summary>
        private const int PointsPerDrawing = 96;
        /// <summary>
        /// Candidate samples collected before Even thins them down to bands.
        /// </summary>
        private const int PoolSize = 900;
        private const int Bands = 12;

        /// <summary>
        /// Uniform value in [0, 1) from this spray's generator.
        /// </summary>
        private float V() => (float) rng.NextDouble();
        /// <summary>
        /// Maps V linearly onto a to b; for example R(2, 5) with V of 0.5 gives 3.5.
        /// </summary>
        private float R(float a, float b) => a + (b - a) * V();

        /// <summary>
        /// Turning emission on from off marks fresh, so the first emitting frame does not emit
        /// along the path moved while off.
        /// </summary>
        public bool Emitting
        {
            get => emitting;
            set
            {
                if (value && !emitting) fresh = true;
                emitting = value;
            }
        }

        /// <summary>
        /// Re-enabling restarts distance counting from here and forgets the previous tight middle.
        /// </summary>
        private void OnEnable()
        {
            fresh = true;
            lastTight = null;
        }

        /// <summary>
        /// Shared by every spray and keyed by name. A cached null is not returned, so a missing
        /// name is searched again on each call.
        /// </summary>
        private static readonly Dictionary<string, Material> materials = new();

        /// <summary>
        /// Scans all loaded materials. The first one with the exact name is kept, but one whose
        /// shader name contains "Additive" replaces it and ends the search.
        /// </summary>
        public static Material FindMaterial(string name)
        {
            if (materials.TryGetValue(name, out var cached) && cached != null) return cached;
            Material exact = null;
            foreach (var found in Resources.FindObjectsOfTypeAll<Material>())
            {
                if (found == null || found.name != name) continue;
                exact ??= found;
                if (found.shader != null && found.shader.name.IndexOf("Additive", StringComparison.OrdinalIgnoreCase) >= 0)
                { exact = found; break; }
            }

            // When nothing matches, logs up to 30 distinct loaded names starting with "Particle"
            // so the spec can be pointed at one that exists.
            if (exact == null)
            {
                var seen = new List<string>();
                foreach (var found in Resources.FindObjectsOfTypeAll<Material>())
                    if (found != null && found.name.StartsWith("Particle") && !seen.Contains(found.name) && seen.Count < 30) seen.Add(found.name);
                Log("spray: no loaded material " + name + "; loaded particle materials: " + string.Join(", ", seen));
            }
            materials[name] = exact;
            return exact;
        }

        /// <summary>
        /// Returns null without adding any component when the material is not loaded. The system is
        /// stopped and cleared first, configured, and only played at the end.
        /// </summary>
        public static Spray Make(GameObject go, JObject s, float forwardSign, int layer, int order, Renderer drawing)
        {
            var material = FindMaterial((string) s["material"] ?? "Particle_WhiteOrb");
            if (material == null) return null;
            var spray = go.AddComponent<Spray>();
            spray.spec = s;
            spray.forward = forwardSign;
            spray.body = drawing;
            spray.bodySprite = drawing != null ? drawing.GetComponent<tk2dBaseSprite>() : null;

            // Particles live on a child object, so in local mode they move with the parent's
            // transform.
            var child = new GameObject(go.name + " particles");
            child.transform.SetParent(go.transform, false);
            var particles = child.AddComponent<ParticleSystem>();
            particles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            // Only an integer seed is used. It seeds both this spray's generator and Unity's
            // particle randomness.
            if (s["seed"] != null && s["seed"].Type == JTokenType.Integer)
            {
                var seed = (int) s["seed"];
                spray.rng = new System.Random(seed);
                particles.useAutoRandomSeed = false;
                // unchecked lets a negative seed wrap to a large unsigned value instead of failing
                // in a checked context.
                particles.randomSeed = unchecked((uint) seed);
            }

            var main = particles.main;
            main.playOnAwake = false;
            main.loop = true;
            spray.local = ((bool?) s["local"]) ?? false;
            main.simulationSpace = spray.local ? ParticleSystemSimulationSpace.Local : ParticleSystemSimulationSpace.World;
            main.scalingMode = ParticleSystemScalingMode.Shape;
            main.maxParticles = 2000;
            main.gravityModifier = (float?) s["gravity"] ?? 0f;

            var emission = particles.emission;
            // Built-in emission and shape stay off; every particle comes from Emit or StreamFrom
            // with an explicit position and velocity.
            emission.enabled = false;
            var shape = particles.shape;
            shape.enabled = false;

            // On by default. Alpha rises from 0 to full over the first tenth of life, falls to 0.7
            // by 60%, and reaches 0 at death, while the colour stays white so each particle's
            // start colour shows through.
            if (((bool?) s["fade"]) ?? true)
            {
                var fade = particles.colorOverLifetime;
                fade.enabled = true;
                var gradient = new Gradient();
                gradient.SetKeys(
                    new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                    new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.1f), new GradientAlphaKey(0.7f, 0.6f), new GradientAlphaKey(0f, 1f) }
                );
                fade.color = gradient;
            }

            // A "grow" value starts particles at that fraction of their size, clamped to 0..1, and
            // reaches full size a third of the way through life. It takes precedence over shrink.
            // Grown reads the same key as seconds for curve growth.
            if (((float?) s["grow"]) is float grow)
            {
                var sizeOverLife = particles.sizeOverLifetime;
                sizeOverLife.enabled = true;
                sizeOverLife.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                    new Keyframe(0f, Mathf.Clamp01(grow)), new Keyframe(0.33f, 1f), new Keyframe(1f, 1f)));
            }
            else if (((bool?) s["shrink"]) ?? true)
            {
                var shrink = particles.sizeOverLifetime;
                shrink.enabled = true;
                shrink.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.EaseInOut(0f, 1f, 1f, 0f));
            }

            // A positive brake clamps speed toward 0.3 with the dampen clamped to 0..1. Drag is
            // read only when brake is absent or not positive.
            float brake = (float?) s["brake"] ?? 0f;
            if (brake > 0f)
            {
                var slow = particles.limitVelocityOverLifetime;
                slow.enabled = true;
                slow.dampen = Mathf.Clamp01(brake);
                slow.limit = 0.3f;
            }
            else if (((float?) s["drag"]) is float drag)
            {
                if (drag > 0f)
                {
                    var slow = particles.limitVelocityOverLifetime;
                    slow.enabled = true;
                    slow.limit = 10000f; // never the one that stops it
                    slow.dampen = 0f;
                    slow.drag = drag;
                    slow.multiplyDragByParticleSize = false;
                    slow.multiplyDragByParticleVelocity = false;
                }
            }

            // A texture much taller than wide is read as a vertical strip of frames.
            var texture = material.mainTexture;
            // Explicit "tiles" gives columns and rows. Otherwise a texture at least 3.5 times
            // taller than wide is split into rows by the rounded ratio: 32×256 gives 1×8 frames,
            // while 32×96 (ratio 3) stays a single frame.
            var tiles = s["tiles"] as JArray;
            var tile = tiles != null && tiles.Count >= 2
                ? new[] { (int) tiles[0], (int) tiles[1] }
                : texture != null && texture.height >= texture.width * 3.5f
                    ? new[] { 1, Mathf.RoundToInt((float) texture.height / texture.width) }
                    : new[] { 1, 1 };
            if (tile[0] * tile[1] > 1)
            {
                var sheet = particles.textureSheetAnimation;
                sheet.enabled = true;
                sheet.mode = ParticleSystemAnimationMode.Grid;
                sheet.numTilesX = tile[0];
                sheet.numTilesY = tile[1];
                sheet.animation = ParticleSystemAnimationType.WholeSheet;
                // Runs once through the whole sheet over each particle's life.
                sheet.frameOverTime = new ParticleSystem.MinMaxCurve(0f, 0.999f);
                sheet.cycleCount = 1;
            }

            // Random start rotation defaults to on exactly when the texture is animated, and
            // "turn" overrides that either way.
            if ((bool?) s["turn"] ?? tile[0] * tile[1] > 1) main.startRotation = new ParticleSystem.MinMaxCurve(0f, 6.28318548f);

            var renderer = child.GetComponent<ParticleSystemRenderer>();
            // Stretched particles lengthen with speed by the given factor. Any value of zero or
            // less keeps billboards.
            if (((float?) s["stretch"]) is float stretch && stretch > 0f)
            {
                renderer.renderMode = ParticleSystemRenderMode.Stretch;
                renderer.velocityScale = stretch;
                renderer.lengthScale = 1f;
            }
            renderer.sharedMaterial = material;
            renderer.sortingLayerID = layer;
            renderer.sortingOrder = order;

            // Playing with emission off only starts the simulation; nothing appears until Emit is
            // called.
            particles.Play();
            spray.system = particles;
            return spray;
        }

        /// <summary>
        /// A two-element array gives (min, max), a single number n gives (n, n), and anything else
        /// returns the fallback. For example, "speed": 3 yields (3, 3).
        /// </summary>
        private static Vector2 Range(JToken t, Vector2 fallback)
        {
            if (t is JArray arr && arr.Count >= 2) return new Vector2((float) arr[0], (float) arr[1]);
            if (t != null && t.Type is JTokenType.Float or JTokenType.Integer) return Vector2.one * (float) t;
            return fallback;
        }

        /// <summary>
        /// Runs after movement, so position is where the followed object ended up this frame.
        /// </summary>
        private void LateUpdate()
        {
            if (system == null) return;
            var position = transform.position;
            if (!begun)
            {
                begun = true;
                last = position;
                home = position;
                // gather: "knots" are offsets from the start position, mirrored by facing; "t", "seconds" and "hold" set when the pull begins, how long it takes and how long the beads stay; "release" gives each knot its own hold.
                if (spec["gather"] is JObject gather)
                {
                    // Knots are set only when the array is present. Entries with fewer than two
                    // numbers are skipped, and "t" defaults to one second of age.
                    if (gather["knots"] is JArray karr)
                    {
                        var list = new List<Vector3>();
                        foreach (var k in karr)
                            if (k is JArray ka && ka.Count >= 2) list.Add(home + new Vector3((float) ka[0] * forward, (float) ka[1], 0f));
                        knots = list.ToArray();
                        gatherAt = ((float?) gather["t"]) ?? 1f;
                        gatherFor = ((float?) gather["seconds"]) ?? 0.4f;
                        gatherHold = ((float?) gather["hold"]) ?? 0.5f;
                        knotRadius = ((float?) gather["radius"]) ?? 0.35f;
                        if (gather["release"] is JArray rels)
                        {
                            release = new float[knots.Length];
                            // Knots beyond the end of the "release" array fall back to the shared
                            // hold.
                            for (int i = 0; i < release.Length; i++) release[i] = i < rels.Count ? (float) rels[i] : gatherHold;
                        }
                    }
                }
                // The opening burst is emitted once, at the current position, before any rate
                // emission.
                Emit((int?) spec["burst"] ?? 0);
            }

            age += Time.deltaTime;
            // Pull and Swelling run every frame, including frames when emission is off, so held
            // particles keep being reshaped.
            Pull();
            Swelling();
            // Once the gather time is reached, emission stops for good. The field is set directly,
            // bypassing the property, so fresh is not raised.
            if (knots != null && gatherAt >= 0f && age >= gatherAt) emitting = false;

            if (!emitting)
            {
                // Keeping last current while off means a later restart does not see a jump.
                last = position;
                return;
            }

            if (fresh) { last = position; fresh = false; }
            // Example: rate 20, Strength 1 and a frame time of 0.05 add 1; perUnit 4 over a 0.5
            // move adds 2; owed becomes 3 and three particles go out.
            owed += ((float?) spec["rate"] ?? 0f) * Strength * Time.deltaTime
                + ((float?) spec["perUnit"] ?? 0f) * Strength * Vector3.Distance(position, last);
            // At most 200 a frame, with the rest carried. For example, owed 350 emits 200 now and
            // keeps 150 for later frames.
            int count = Mathf.Min(200, (int) owed);
            owed -= count;
            // Passing last spreads this frame's particles along the segment from last to the
            // current position, so a fast move leaves an unbroken trail.
            if (count > 0) Emit(count, last);
            last = position;
        }

        /// <summary>
        /// Points are taken as world positions, unmirrored and not offset by home, and the pull
        /// starts at the current age. The duration is at least 0.05 seconds and holds are at least
        /// zero.
        /// </summary>
        public void Gather(IList<Vector3> points, float seconds, float hold, IList<float> each = null, float radius = 0.35f)
        {
            knotRadius = Mathf.Max(0f, radius);
            knots = new Vector3[points.Count];
            points.CopyTo(knots, 0);
            release = null;
            if (each != null)
            {
                release = new float[knots.Length];
                for (int i = 0; i < release.Length; i++) release[i] = i < each.Count ? each[i] : hold;
            }
            gatherAt = age;
            gatherFor = Mathf.Max(0.05f, seconds);
            gatherHold = Mathf.Max(0f, hold);
            emitting = false;
        }

        // Particles that start where other sprays' particles are and fly to a point, arriving as they die.
        public void StreamFrom(IList<Spray> from, Vector3 target, int count, Vector2 arrive)
        {
            if (system == null || count <= 0) return;
            var all = new List<Vector3>();
            foreach (var one in from)
            {
                if (one == null || one.system == null) continue;
                int n = one.system.particleCount;
                if (n == 0) continue;
                // Each source's particles are read into their own buffer sized to its current
                // count.
                var held = new ParticleSystem.Particle[n];
                n = one.system.GetParticles(held, n);
                bool localSpace = one.local;
                for (int i = 0; i < n; i++)
                    all.Add(localSpace ? one.system.transform.TransformPoint(held[i].position) : held[i].position);
            }
            if (all.Count == 0) return;

            var grain = Range(spec["grain"], new Vector2(0.15f, 0.35f));
            var emit = new ParticleSystem.EmitParams();
            for (int i = 0; i < count; i++)
            {
                var start = all[rng.Next(0, all.Count)];
                float life = Mathf.Max(0.05f, R(arrive.x, arrive.y));
                var aim = new Vector3(target.x - start.x, target.y - start.y, 0f);
                // Keeps this spray's z so the streamed particles sort with its own particles.
                emit.position = new Vector3(start.x, start.y, transform.position.z);
                emit.velocity = aim / life; // arrives when the lifetime ends
                if (local)
                {
                    var space = system.transform;
                    emit.position = space.InverseTransformPoint(emit.position);
                    emit.velocity = space.InverseTransformDirection(emit.velocity);
                }
                emit.startSize = R(grain.x, grain.y);
                emit.startLifetime = life;
                emit.startColor = Colour;
                system.Emit(emit, 1);
            }
            emitting = false;
        }

        /// <summary>
        /// Growth factor from the spec's "swell" key, 1.5 when absent. Callers can pass it to
        /// Swell.
        /// </summary>
        public float Grow => (float?) spec["swell"] ?? 1.5f;

        // The beads swell and brighten over the given seconds.
        public void Swell(float seconds, float grow)
        {
            swellAt = age;
            swellFor = Mathf.Max(0.05f, seconds);
            swellGrow = Mathf.Max(0.1f, grow);
            swellDone = 0f;
            emitting = false;
        }

        // The beads burst and are gone.
        public void Pop()
        {
            swellAt = -1f;
            gatherAt = -1f;
            if (system == null) return;
            int n = system.particleCount;
            if (n == 0) return;
            if (held == null || held.Length < n) held = new ParticleSystem.Particle[Mathf.Max(n, 256)];
            n = system.GetParticles(held, n);
            for (int i = 0; i < n; i++) held[i].remainingLifetime = Mathf.Min(held[i].remainingLifetime, 0.02f);
            system.SetParticles(held, n);
            emitting = false;
        }

        // Where the particles are now, in world space, and how many there are.
        public Vector3? Centre(out int count)
        {
            count = 0;
            if (system == null) return null;
            int n = system.particleCount;
            if (n == 0) return null;
            if (held == null || held.Length < n) held = new ParticleSystem.Particle[Mathf.Max(n, 256)];
            n = system.GetParticles(held, n);
            var sum = Vector3.zero;
            for (int i = 0; i < n; i++) sum += local ? system.transform.TransformPoint(held[i].position) : held[i].position;
            count = n;
            return n > 0 ? sum / n : (Vector3?) null;
        }

        /// <summary>
        /// The size ratio makes the total growth follow 1 + (g−1)t². With g = 2, going from t =
        /// 0.25 to 0.5 multiplies sizes by 1.25 / 1.0625 ≈ 1.18. At t = 1 the ratio stays 1.
        /// </summary>
        private void Swelling()
        {
            if (system == null || swellAt < 0f) return;
            float a = age - swellAt;
            float t = Mathf.Clamp01(a / swellFor);
            float grown = (1f + (swellGrow - 1f) * t * t) / (1f + (swellGrow - 1f) * swellDone * swellDone);
            swellDone = t;

            int n = system.particleCount;
            if (n == 0) return;
            if (held == null || held.Length < n) held = new ParticleSystem.Particle[Mathf.Max(n, 256)];
            n = system.GetParticles(held, n);
            // Frame-rate independent damping. At 1/60 of a second it keeps about 79% of velocity
            // each frame.
            float settle = Mathf.Exp(-Time.deltaTime * 14f);
            // Remaining life counts down toward 0.1 seconds past the end of the swell, and never
            // below 0.05.
            float spent = Mathf.Max(0.05f, swellFor - a + 0.1f);
            for (int i = 0; i < n; i++)
            {
                held[i].velocity *= settle;
                held[i].startSize *= grown;
                var c = held[i].startColor;
                // Alpha is pushed toward full opacity as t rises and is never lowered.
                held[i].startColor = new Color32(c.r, c.g, c.b, (byte) Mathf.Max(c.a, Mathf.RoundToInt(Mathf.Lerp(c.a, 255f, t))));
                // Start life is remaining life divided by 0.85, which holds each particle at 15%
                // of its normalized age, inside the bright part of the fade gradient.
                held[i].startLifetime = spent / 0.85f;
                held[i].remainingLifetime = spent;
            }
            system.SetParticles(held, n);
        }

        // Each held bead is drawn to the nearest knot, its remaining life set to the time still to run, so nothing lingers after the picture is done.
        private void Pull()
        {
            // Does nothing until age reaches gatherAt.
            if (system == null || knots == null || knots.Length == 0 || gatherAt < 0f || age < gatherAt) return;
            float t = Mathf.Clamp01((age - gatherAt) / gatherFor);
            int n = system.particleCount;
            if (n == 0) return;
            if (held == null || held.Length < n) held = new ParticleSystem.Particle[Mathf.Max(n, 256)];
            n = system.GetParticles(held, n);
            // Blend toward the target per frame, with a rate that ramps from 1.5 to 18 per second
            // as t² rises. At 1/60 of a second that is about 0.025 at the start and about 0.26 at
            // full pull.
            float gain = 1f - Mathf.Exp(-Time.deltaTime * Mathf.Lerp(1.5f, 18f, t * t));
            float since = age - gatherAt;
            for (int i = 0; i < n; i++)
            {
                var pos = held[i].position;
                int nearest = 0;
                float best = float.MaxValue;
                for (int k = 0; k < knots.Length; k++)
                {
                    var aim = knots[k];
                    // Squared distance in x and y only; depth is ignored when choosing a knot.
                    float d = (aim.x - pos.x) * (aim.x - pos.x) + (aim.y - pos.y) * (aim.y - pos.y);
                    if (d < best) { best = d; nearest = k; }
                }
                // Pulled only to the edge of the knot's radius; inside it a bead keeps its place.
                var offset = new Vector2(pos.x - knots[nearest].x, pos.y - knots[nearest].y);
                float dist = offset.magnitude;
                if (dist > knotRadius)
                {
                    var aim = (Vector2) knots[nearest] + (offset / dist) * knotRadius;
                    held[i].position = Vector3.Lerp(pos, new Vector3(aim.x, aim.y, pos.z), gain);
                }
                held[i].velocity *= 0.85f;
                // Seconds this bead still has before its knot lets go. For example, gatherFor 0.4,
                // hold 0.5 and 0.3 seconds elapsed leave 0.6.
                float stay = gatherFor + (release != null ? release[nearest] : gatherHold) - since;
                // Past its knot's hold, a bead is cut to 0.02 seconds of life.
                if (stay <= 0f) held[i].remainingLifetime = Mathf.Min(held[i].remainingLifetime, 0.02f);
                else if (held[i].remainingLifetime < stay || held[i].remainingLifetime < held[i].startLifetime * 0.8f)
                { held[i].startLifetime = stay / 0.85f; held[i].remainingLifetime = stay; }
            }
            system.SetParticles(held, n);
        }

        /// <summary>
        /// With from given, the count is spread along the path from that point to the current
        /// position; otherwise every particle starts at the current position before its shape
        /// offset.
        /// </summary>
        public void Emit(int count, Vector3? from = null)
        {
            if (system == null || count <= 0) return;
            // Spec ranges are reread on every call, so edits to the spec take effect on the next
            // emit.
            var speed = Range(spec["speed"], new Vector2(2f, 5f));
            var life = Range(spec["life"], new Vector2(0.4f, 0.8f));
            var grain = Range(spec["grain"], new Vector2(0.15f, 0.35f));
            // Authored facing right; mirrored by the facing sign.
            float angle = (float?) spec["angle"] ?? 90f;
            float spread = (float?) spec["spread"] ?? 20f;
            var drift = spec["drift"] is JArray d && d.Count >= 2 ? new Vector2((float) d[0] * forward, (float) d[1]) : Vector2.zero;
            string shape = (string) spec["shape"] ?? "point";
            // The sprite is sampled only for the body shape. Other shapes get an empty outline.
            var outline = shape == "body" ? BodyPoints() : Array.Empty<Vector3>();
            // inherit: particles start moving at this fraction of the body's own velocity.
            float inherit = (float?) spec["inherit"] ?? 0f;
            var velocity = Vector3.zero;
            if (inherit != 0f && body != null)
            {
                var rb = body.GetComponentInParent<Rigidbody2D>();
                // The inherited velocity comes from the nearest Rigidbody2D at or above the body
                // and is shared by every particle in this call.
                if (rb != null) velocity = (Vector3) (rb.linearVelocity * inherit);
            }
            // side: "front" keeps the start points on the half of the drawing it is facing.
            bool front = (string) spec["side"] == "front";
            // A negative value, the default, turns the tight cluster off.
            float tight = (float?) spec["tight"] ?? -1f;
            Vector3? middle = shape == "body" && tight >= 0f ? BodyMiddle(outline, front) : null;
            // "nudge" shifts the cluster centre, with x mirrored by facing.
            if (middle != null && spec["nudge"] is JArray nudge && nudge.Count >= 2) middle += new Vector3((float) nudge[0] * forward, (float) nudge[1], 0f);
            // Emitting along a move spreads the tight cluster from the last middle to this one.
            var sweep = middle != null && from != null && lastTight != null ? lastTight : middle;
            lastTight = middle;
            var emit = new ParticleSystem.EmitParams();
            var origin = transform.position;
            for (int i = 0; i < count; i++)
            {
                // Each particle takes a jittered slot along the path. With a count of 4, particle
                // 0 lands somewhere in the first quarter.
                var pos = from != null ? Vector3.Lerp(from.Value, origin, (i + V()) / count) : origin;
                Vector3? face = null;
                edgePush = Vector3.zero;
                switch (shape)
                {
                    case "line":
                    {
                        float length = (float?) spec["length"] ?? 4f;
                        // The line lies perpendicular to the emission angle, centred on the start
                        // point.
                        float fa = (angle + 90f) * Mathf.Deg2Rad;
                        pos += new Vector3(Mathf.Cos(fa) * forward, Mathf.Sin(fa), 0f) * R(-length / 2f, length / 2f);
                        break;
                    }
                    case "box":
                    {
                        var s = Range(spec["size"], new Vector2(2f, 2f));
                        pos += new Vector3(R(-s.x / 2f, s.x / 2f), R(-s.y / 2f, s.y / 2f), 0f);
                        break;
                    }
                    case "circle":
                    {
                        float angleInCircle = V() * Mathf.PI * 2f;
                        // "arc" limits the angle to a range given in degrees. Without "fill",
                        // points sit on the ring; the square root makes filled discs uniform by
                        // area.
                        if (spec["arc"] is JArray arc && arc.Count >= 2) angleInCircle = Mathf.Lerp((float) arc[0], (float) arc[1], V()) * Mathf.Deg2Rad;
                        float ring = (float?) spec["radius"] ?? 1f;
                        float depth = ((bool?) spec["fill"]) ?? false ? Mathf.Sqrt(V()) : 1f;
                        pos += new Vector3(Mathf.Cos(angleInCircle) * forward, Mathf.Sin(angleInCircle), 0f) * (ring * depth);
                        break;
                    }
                    case "curve":
                    {
                        // Positions are limited to the part of the curve grown so far, and they
                        // replace any path interpolation from the move.
                        float location = V() * Grown();
                        pos = transform.position + Curve(location);
                        if (((bool?) spec["flow"]) ?? true) face = CurveTangent(location);
                        break;
                    }
                    case "body":
                        // tight: a disc of that radius around the body's middle.
                        if (middle != null)
                        {
                            // The square root spreads points evenly over the disc area instead of
                            // crowding the centre.
                            float angleInSpan = V() * Mathf.PI * 2f;
                            float radius = Mathf.Sqrt(V()) * tight;
                            pos = Vector3.Lerp(sweep.Value, middle.Value, (i + V()) / count) + new Vector3(Mathf.Cos(angleInSpan), Mathf.Sin(angleInSpan), 0f) * radius;
                            break;
                        }
                        // When the outline is empty or there is no body, the position stays at the
                        // path point.
                        if (outline.Length != 0 && body != null)
                        {
                            int index = rng.Next(0, outline.Length);
                            Vector3 sample = outline[index];
                            // Normals are used only when they belong to this exact outline, which
                            // the matching length indicates.
                            if (lastNormals.Length == outline.Length)
                            {
                                // With edge normals: set in along the normal, and pushed out along it.
                                var scale = bodySprite != null ? bodySprite.scale : Vector3.one;
                                var normal = body.transform.TransformDirection(Vector3.Scale(lastNormals[index], scale));
                                normal.z = 0f;
                                // A direction that collapses to nothing after flattening falls
                                // back to straight up.
                                normal = normal.sqrMagnitude > 1e-9f ? normal.normalized : Vector3.up;
                                float inset = ((float?) spec["inset"]) ?? 0f;
                                // A positive "inset" moves the start point inward, against the
                                // normal.
                                pos = body.transform.TransformPoint(Vector3.Scale(sample, scale)) - normal * inset;
                                var outward = Range(spec["outward"], Vector2.zero);
                                // Each particle gets its own outward push, drawn from the
                                // "outward" range, which defaults to none.
                                edgePush = normal * R(outward.x, outward.y);
                                break;
                            }
                            var ls = bodySprite != null ? bodySprite.scale : Vector3.one;
                            // outer: skip points nearer the middle than that fraction of the half-width.
                            // front: skip points behind the middle.
                            if (spec["outer"] != null || front)
                            {
                                float lo = float.MaxValue, hi = float.MinValue;
                                foreach (var q in outline) { if (q.x < lo) lo = q.x; if (q.x > hi) hi = q.x; }
                                float mid = (lo + hi) * 0.5f;
                                float half = (hi - lo) * 0.5f;
                                float edge = half * ((float?) spec["outer"] ?? 0f);
                                float hereX = body.transform.TransformPoint(Vector3.Scale(new Vector3(mid, 0f, 0f), ls)).x;
                                float there = body.transform.TransformPoint(Vector3.Scale(new Vector3(mid + 1f, 0f, 0f), ls)).x;
                                // Finds whether mesh +x points the way the spray faces in world
                                // space, so "front" works on flipped or rotated sprites.
                                float fwd = (there - hereX) * forward >= 0f ? 1f : -1f;
                                bool Wrong(Vector3 q)
                                    => Mathf.Abs(q.x - mid) < edge
                                    || (front && (q.x - mid) * fwd < 0f);
                                // Up to 16 redraws. If every draw fails the filters, the last one
                                // is used anyway.
                                for (int r = 0; r < 16 && Wrong(sample); r++) sample = outline[rng.Next(0, outline.Length)];
                            }
                            pos = body.transform.TransformPoint(Vector3.Scale(sample, ls));
                        }
                        break;
                }
                var scatter = spec["scatter"] as JArray;
                // "scatter" jitters the start by up to the given x and y amounts either way.
                if (scatter != null && scatter.Count >= 2) pos += new Vector3(R(-1f, 1f) * (float) scatter[0], R(-1f, 1f) * (float) scatter[1], 0f);
                float a = (angle + R(-spread, spread)) * Mathf.Deg2Rad;
                // Depth always comes from the spray's transform, flattening mesh and path z.
                emit.position = new Vector3(pos.x, pos.y, transform.position.z);
                var heading = new Vector3(Mathf.Cos(a) * forward, Mathf.Sin(a), 0f);
                if (face != null)
                {
                    // flow: aimed along the curve rather than at the fixed angle.
                    float along = Mathf.Atan2(face.Value.y, face.Value.x) + R(-spread, spread) * Mathf.Deg2Rad;
                    heading = new Vector3(Mathf.Cos(along), Mathf.Sin(along), 0f);
                }
                // "radial" replaces the direction with the line from the spray's centre through
                // the start point, reversed for "in". "swirl" then rotates it by that many
                // degrees, mirrored by facing.
                var radial = (string) spec["radial"] ?? ""; if (radial.Length > 0)
                {
                    var outward = pos - transform.position;
                    outward.z = 0f;
                    // A start point almost at the centre keeps the direction chosen before.
                    if (outward.sqrMagnitude > 1e-4f)
                    {
                        var toward = radial == "in" ? -outward : outward;
                        heading = toward.normalized;
                    }
                    float swirl = (float?) spec["swirl"] ?? 0f;
                    if (swirl != 0f) heading = Quaternion.Euler(0f, 0f, swirl * forward) * heading;
                }
                // The final velocity is the aimed speed plus the mirrored drift, the inherited
                // body velocity and any edge push.
                emit.velocity = heading * R(speed.x, speed.y) + (Vector3) drift + velocity + edgePush;
                if (local)
                {
                    var space = system.transform;
                    emit.position = space.InverseTransformPoint(emit.position);
                    emit.velocity = space.InverseTransformDirection(emit.velocity);
                }
                emit.startSize = R(grain.x, grain.y);
                emit.startLifetime = R(life.x, life.y);
                emit.startColor = Colour;
                system.Emit(emit, 1);
            }
        }

        // The average of the body points that pass the outer and front filters, in world space.
        private Vector3? BodyMiddle(Vector3[] points, bool front)
        {
            if (points.Length == 0 || body == null) return null;
            var ls = bodySprite != null ? bodySprite.scale : Vector3.one;
            float lo = float.MaxValue, hi = float.MinValue;
            foreach (var q in points) { if (q.x < lo) lo = q.x; if (q.x > hi) hi = q.x; }
            float mid = (lo + hi) * 0.5f;
            float edge = (hi - lo) * 0.5f * (((float?) spec["outer"]) ?? 0f);
            float hereX = body.transform.TransformPoint(Vector3.Scale(new Vector3(mid, 0f, 0f), ls)).x;
            float there = body.transform.TransformPoint(Vector3.Scale(new Vector3(mid + 1f, 0f, 0f), ls)).x;
            float fwd = (there - hereX) * forward >= 0f ? 1f : -1f;
            Vector3 sum = Vector3.zero;
            int n = 0;
            foreach (var q in points)
            {
                if (Mathf.Abs(q.x - mid) < edge) continue;
                if (front && (q.x - mid) * fwd < 0f) continue;
                sum += q;
                n++;
            }
            // The average is taken in mesh space and then carried through sprite scale and the
            // body transform.
            return n > 0 ? body.transform.TransformPoint(Vector3.Scale(sum / n, ls)) : (Vector3?) null;
        }

        // A change of facing rebuilds the mirrored route.
        public void Face(float sign)
        {
            if (Mathf.Approximately(sign, forward)) return;
            forward = sign;
            route = null;
        }
        /// <summary>
        /// Points are mirrored by the facing at the time of the call.
        /// </summary>
        public void SetPoints(IList<Vector2> points)
        {
            route = new Vector3[points.Count];
            for (int i = 0; i < points.Count; i++) route[i] = new Vector3(points[i].x * forward, points[i].y, 0f);
        }

        // A simple motion follows its run of points, mirrored to which way this rig faces.
        private Vector3[] Route()
        {
            if (route != null) return route;
            var list = new List<Vector3>();
            if (spec["points"] is JArray points)
                foreach (var p in points)
                    if (p is JArray v && v.Count >= 2) list.Add(new Vector3((float) v[0] * forward, (float) v[1], 0f));
            // With fewer than two usable points, the route becomes a one-unit straight segment
            // upward from the spray.
            if (list.Count < 2) { list.Clear(); list.Add(Vector3.zero); list.Add(Vector3.up); }
            return route = list.ToArray();
        }

        // How far the drawing has run out: zero as the pattern begins, full once it has gathered.
        private float Grown()
        {
            if (born < 0f) born = Time.time;
            float s = ((float?) spec["grow"]) ?? 0f;
            return s <= 0f ? 1f : Mathf.Clamp01((Time.time - born) / s);
        }

        // De Casteljau: the point at s on the Bézier curve with the route as control points.
        private Vector3 Curve(float s)
        {
            var pts = (Vector3[]) Route().Clone();
            for (int level = pts.Length - 1; level > 0; level--)
                for (int j = 0; j < level; j++) pts[j] = Vector3.Lerp(pts[j], pts[j + 1], s);
            return pts[0];
        }

        /// <summary>
        /// A central difference with a step of 0.01, clamped at the ends. A degenerate result falls
        /// back to straight up.
        /// </summary>
        private Vector3 CurveTangent(float s)
        {
            var a = Curve(Mathf.Min(1f, s + 0.01f)) - Curve(Mathf.Max(0f, s - 0.01f));
            return a.sqrMagnitude > 1e-6f ? a.normalized : Vector3.up;
        }

        /// <summary>
        /// Results are cached per sprite definition, and lastNormals is set to match whichever
        /// array is returned, cached or fresh.
        /// </summary>
        private Vector3[] BodyPoints()
        {
            var def = bodySprite != null ? bodySprite.CurrentSprite : null;
            if (def == null) return Array.Empty<Vector3>();
            if (solid.TryGetValue(def, out var ready))
            {
                lastNormals = normals.TryGetValue(def, out var readyNormals) ? readyNormals : Array.Empty<Vector3>();
                return ready;
            }
            using var clock = Clock.Time("");
            // Alpha a pixel must reach to count as painted. "edge" is a neighbourhood radius in
            // readback pixels.
            float alpha = ((float?) spec["bodyAlpha"]) ?? 0.3f;
            bool even = ((bool?) spec["evenly"]) ?? true;
            int edge = ((int?) spec["edge"]) ?? 0;
            var found = new List<Vector3>();
            var outward = new List<Vector3>();
            try
            {
                // Prefers the definition's own material texture, then the renderer's shared
                // material.
                var material = def.materialInst != null ? def.materialInst : def.material;
                var texture = material != null ? material.mainTexture : null;
                if (texture == null && body != null && body.sharedMaterial != null) texture = body.sharedMaterial.mainTexture;
                var positions = def.positions;
                var uvs = def.uvs;
                var indices = def.indices;
                if (texture != null && positions != null && uvs != null && indices != null
                    && indices.Length >= 3 && uvs.Length == positions.Length)
                {
                    // Bounds of this sprite's region on the sheet. Both spans must be positive for
                    // either sampling path to run.
                    Vector2 low = uvs[0], high = uvs[0];
                    foreach (var u in uvs) { low = Vector2.Min(low, u); high = Vector2.Max(high, u); }
                    var span = high - low;
                    // The direct read is used only without edge normals. SheetAlpha supplies a
                    // grid of byte alphas, cw by ch, read by row.
                    if (edge == 0 && span.x > 0f && span.y > 0f
                        && SheetAlpha.TryGet(texture, out var cells, out int cw, out int ch))
                    {
                        // The sheet's alpha read directly, nearest pixel.
                        // Triangles picked by area, so the samples spread evenly over the mesh.
                        int tcount = indices.Length / 3;
                        // Cumulative areas allow a pick weighted by area. With areas 1 and 3 the
                        // totals are 1 and 4, so a draw of 2.5 selects the second triangle.
                        var areas = new float[tcount];
                        float total = 0f;
                        for (int t = 0; t < tcount; t++)
                        {
                            var a = positions[indices[t * 3]];
                            var b = positions[indices[t * 3 + 1]];
                            var c = positions[indices[t * 3 + 2]];
                            total += Mathf.Abs(Vector3.Cross(b - a, c - a).z) * 0.5f;
                            areas[t] = total;
                        }
                        int want = even ? PoolSize : PointsPerDrawing;
                        // The alpha threshold expressed in the byte scale of the grid.
                        byte cut = (byte) Mathf.Clamp(Mathf.RoundToInt(alpha * 255f), 0, 255);
                        // Gives up after twenty attempts per wanted point, so a mostly transparent
                        // sprite returns fewer points.
                        for (int tries = 0; tries < want * 20 && found.Count < want && total > 0f; tries++)
                        {
                            float rr = V() * total;
                            int pick = 0;
                            while (pick < tcount - 1 && areas[pick] < rr) pick++;
                            float ru = V();
                            float rv = V();
                            // Folding the pair back keeps barycentric samples inside the triangle
                            // rather than the parallelogram.
                            if (ru + rv > 1f) { ru = 1f - ru; rv = 1f - rv; }
                            int a = indices[pick * 3], b = indices[pick * 3 + 1], c = indices[pick * 3 + 2];
                            var uv = uvs[a] + (uvs[b] - uvs[a]) * ru + (uvs[c] - uvs[a]) * rv;
                            // Here uv maps to the whole sheet grid.
                            int x = Mathf.Clamp((int) (uv.x * cw), 0, cw - 1);
                            int y = Mathf.Clamp((int) (uv.y * ch), 0, ch - 1);
                            if (cells[y * cw + x] >= cut)
                                found.Add(positions[a] + (positions[b] - positions[a]) * ru + (positions[c] - positions[a]) * rv);
                        }
                    }
                    else if (span.x > 0f && span.y > 0f)
                    {
                        // A texture that can't be read directly: the sprite's region blitted and read back at Look size.
                        var look = Look;
                        // The sprite's region is copied into a temporary render target, read back
                        // into a texture, and the previously active target is restored.
                        var tmp = RenderTexture.GetTemporary(look, look, 0, RenderTextureFormat.ARGB32);
                        var prev = RenderTexture.active;
                        // The scale and offset map the sprite's uv region onto the whole target.
                        Graphics.Blit(texture, tmp, span, low);
                        RenderTexture.active = tmp;
                        var sheet = new Texture2D(look, look, TextureFormat.RGBA32, false);
                        sheet.ReadPixels(new Rect(0, 0, look, look), 0, 0);
                        sheet.Apply(false);
                        RenderTexture.active = prev;
                        RenderTexture.ReleaseTemporary(tmp);
                        var pixels = sheet.GetPixels();
                        Destroy(sheet);
                        // Up to the cap, triangles picked by area.
                        int triangles = indices.Length / 3;
                        var weights = new float[triangles];
                        float total = 0f;
                        for (int t = 0; t < triangles; t++)
                        {
                            var a = positions[indices[t * 3]];
                            var b = positions[indices[t * 3 + 1]];
                            var c = positions[indices[t * 3 + 2]];
                            total += Mathf.Abs(Vector3.Cross(b - a, c - a).z) * 0.5f;
                            weights[t] = total;
                        }
                        int want = even ? PoolSize : PointsPerDrawing;
                        for (int tries = 0; tries < want * 20 && found.Count < want && total > 0f; tries++)
                        {
                            float r = V() * total;
                            int pick = 0;
                            while (pick < triangles - 1 && weights[pick] < r) pick++;
                            float ru = V();
                            float rv = V();
                            if (ru + rv > 1f) { ru = 1f - ru; rv = 1f - rv; }
                            int a = indices[pick * 3], b = indices[pick * 3 + 1], c = indices[pick * 3 + 2];
                            var uv = uvs[a] + (uvs[b] - uvs[a]) * ru + (uvs[c] - uvs[a]) * rv;
                            // Here uv is measured relative to the region, because the readback
                            // holds only that region.
                            int x = Mathf.Clamp((int) ((uv.x - low.x) / span.x * look), 0, look - 1);
                            int y = Mathf.Clamp((int) ((uv.y - low.y) / span.y * look), 0, look - 1);
                            if (pixels[y * look + x].a < alpha) continue;
                            var point = positions[a] + (positions[b] - positions[a]) * ru + (positions[c] - positions[a]) * rv;
                            if (edge > 0)
                            {
                                // edge: the outward direction is where the transparent neighbours lie, carried from uv back to mesh space.
                                float sx = 0f, sy = 0f;
                                // Sums the offsets of neighbours that are transparent or off the
                                // image, which points toward the nearest open space.
                                for (int dy = -edge; dy <= edge; dy++)
                                for (int dx = -edge; dx <= edge; dx++)
                                {
                                    int qx = x + dx, qy = y + dy;
                                    if (qx < 0 || qy < 0 || qx >= look || qy >= look || pixels[qy * look + qx].a < alpha) { sx += dx; sy += dy; }
                                }
                                if (sx == 0f && sy == 0f) continue; // paint all around: interior
                                // Scales the pixel direction back into sheet uv units.
                                var g = new Vector2(sx * span.x, sy * span.y);
                                var du = uvs[b] - uvs[a];
                                var dv = uvs[c] - uvs[a];
                                // Cramer's rule writes the uv direction as cv times du plus cu
                                // times dv, and the same weights applied to the triangle's mesh
                                // edges give the outward direction in mesh space.
                                var det = du.x * dv.y - du.y * dv.x;
                                if (Mathf.Abs(det) < 1e-9f) continue;
                                float cv = (g.x * dv.y - g.y * dv.x) / det;
                                float cu = (du.x * g.y - du.y * g.x) / det;
                                var outvec = (positions[b] - positions[a]) * cv + (positions[c] - positions[a]) * cu;
                                outvec.z = 0f;
                                if (outvec.sqrMagnitude < 1e-12f) continue;
                                outward.Add(outvec.normalized);
                            }
                            found.Add(point);
                        }
                    }
                }
            }
            catch (Exception error) { Log("spray: could not read the drawing " + def.name + ": " + error.Message); }
            // Edge results skip banding, so each point stays index-aligned with its normal.
            if (edge > 0)
            {
                solid[def] = found.ToArray();
                lastNormals = normals[def] = outward.ToArray();
                return solid[def];
            }
            var result = even ? Even(found) : found.ToArray();
            solid[def] = result;
            lastNormals = Array.Empty<Vector3>();
            return result;
        }

        // Spread evenly over the drawing's height in bands.
        private Vector3[] Even(List<Vector3> pool)
        {
            if (pool.Count == 0) return Array.Empty<Vector3>();
            float low = float.MaxValue, high = float.MinValue;
            foreach (var p in pool) { low = Mathf.Min(low, p.y); high = Mathf.Max(high, p.y); }
            var bands = new List<Vector3>[Bands];
            for (int i = 0; i < Bands; i++) bands[i] = new List<Vector3>();
            float span = Mathf.Max(1e-4f, high - low);
            foreach (var p in pool) bands[Mathf.Clamp((int) ((p.y - low) / span * Bands), 0, Bands - 1)].Add(p);
            int used = 0;
            foreach (var b in bands) if (b.Count > 0) used++;
            int perBand = Mathf.Max(1, PointsPerDrawing / Mathf.Max(1, used));
            var result = new List<Vector3>(PointsPerDrawing);
            foreach (var b in bands)
                for (int i = 0; i < perBand && b.Count > 0; i++)
                    result.Add(b[rng.Next(0, b.Count)]);
            return result.ToArray();
        }
    }
}
