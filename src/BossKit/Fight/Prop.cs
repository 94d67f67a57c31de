/*
 * Copies a borrowed or pooled prefab into a scaled, seated piece that rises from the floor, then
 * drives it frame by frame until it breaks and is removed. Raise builds the copy under an inactive
 * holder, so nothing on it runs until Wake or the tell coroutine releases it. Blueprint keeps one
 * inactive master per prefab and child on a shelf that survives scene loads. Update moves the
 * piece through its stages by the animator's clock and by scheduled times, which are -1 when
 * unset. FixedUpdate steers any carried rider and LateUpdate applies the rumble jitter. The live
 * list, the blueprint and outline caches and the owner death hooks are shared by every piece and
 * cleared on the kit's teardown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using BossKit.Core;
using BossKit.World;

namespace BossKit.Fight;

/// <summary>
/// A thing that comes up out of the floor, asked for in its spec as a file and a prefab in it.
/// The prefab is borrowed once and kept as a blueprint. Each raise copies it, scales it, seats it
/// where a foot would sit and strips the screen shakes it should not make.
///
/// Its rise runs in an Animator and is timed by the animation's clock. It can carry a body standing
/// on it, be pushed, slid or turned, be struck and broken, and it breaks or goes when its owner dies.
/// </summary>
internal sealed class Prop : MonoBehaviour
{
    /// <summary>
    /// Settings read by Raise and by the running piece. A -1 in StandAt, BreakAt, Length, Stand or
    /// SolidFrom means unset, and a Damage of -1 keeps the prefab's own damage.
    /// </summary>
    public sealed class Spec
    {
        public string Name = "Prop";
        public string Prefab = "";
        public string[] Files = Array.Empty<string>();
        public string? Child;
        /// <summary>
        /// Child whose local height gives the seat; Seat is used only when no child of this name is
        /// found.
        /// </summary>
        public string? SeatChild = "Ground Check";
        public float Seat;
        public float Scale = 1f;
        /// <summary>
        /// Multiplies only the x scale: Width 2 with Scale 1.5 gives an x scale of 3 and a y scale
        /// of 1.5.
        /// </summary>
        public float Width = 1f;
        public float Lean;
        public float Z = 0.002f;
        /// <summary>
        /// Clock time at which the rise freezes and the piece stands; with none, the clip runs on
        /// to BreakAt.
        /// </summary>
        public float StandAt = -1f;
        public float BreakAt = -1f;
        public float Length = -1f;
        public float Stand = -1f;
        public string? Clip;
        public float ClipSpeed = 1f;
        /// <summary>
        /// Seconds from waking until Update asks it to break, counted through standing as well as
        /// rising.
        /// </summary>
        public float Life = 15f;
        public bool ScaleParticles = true;
        public float RiseFrom;
        public float FloorDustAt = 0.38f;
        public string? FloorDust;
        public string? BoneChips;
        public float ChipsFrom = 0.4f;
        public int ChipsAtMost = 20;
        public float Tip;
        public bool KeepShakes = true;
        public int Damage = -1;
        public bool HurtsStanding = true;
        public bool Sharp;
        public float Pitch;
        public string? RiseSound, RiseBeat;
        public float RiseSoundVolume = 1f;
        public bool Quiet;
        public string? HurtShape;
        public float Tell;
        public string? TellRecipe, TellSound;
        public JObject? TellData;
        public GameObject? TellCopy;
        public string? TellRumble;
        public float TellDensity = 1f;
        public bool GrowCopies;
        /// <summary>
        /// Size of a separate box collider; null adds none.
        /// </summary>
        public Vector2? Solid;
        public float SolidX;
        public float SolidFrom = -1f;
        /// <summary>
        /// Number of strikes that break it; 0 leaves it with no hit taker at all.
        /// </summary>
        public int Hits;
        public string? HitOn;
        public bool Tinks = true;
        public bool HitEffects;
        public string? HitSound;
        public float HitSoundVolume = 1f;
        public string? HitShake;
        public string? HitRecipe, HitChips;
        public int HitChipCount = 2;
        public bool HeavyBreaks = true;
        public string? BreakRecipe, BreakSound;
        public string? BreakShake;
        public string RumbleShake = "SmallRumble";
        public JObject? BreakData;
        public GameObject? BreakCopy;
        public float Rumble;
        public string? RumbleChild;
        public float RumbleRange = 0.15f;
        public string? RumbleSound;
        /// <summary>
        /// Seconds before the break at which Revealing fires; Break defers by this much when the
        /// reveal hasn't happened yet.
        /// </summary>
        public float RevealLead;
        public bool BreakOnOwnerDeath = true;

        /// <summary>This one spec, changed: a copy nothing else holds.</summary>
        public Spec With(Action<Spec> change)
        {
            // The clone is shallow, so Files, TellData, BreakData and the copy objects are still
            // shared with the original.
            Spec copy = (Spec)MemberwiseClone();
            change(copy);
            return copy;
        }
    }

    /// <summary>
    /// Set by Raise right after AddComponent, and every member reads it, so a Prop added any other
    /// way has no spec.
    /// </summary>
    public Spec S = null!;
    public GameObject? Owner;

    /// <summary>
    /// Counts every strike Struck accepts, heavy ones included.
    /// </summary>
    public int HitsTaken { get; private set; }

    /// <summary>
    /// Fires once, before the break, and only when RevealLead or an owner's death leads it there.
    /// </summary>
    public event Action<Prop>? Revealing;
    public event Action<Prop, string>? Broke;
    public event Action<Prop>? Set;

    /// <summary>Ask for it: the same spec asked for, twice or ten times, reads the file once.</summary>
    public static void Want(Spec s)
    {
        // Returns without asking when no prefab or no file is named. Otherwise the first file is
        // the main one and the rest are passed on as extras.
        if (string.IsNullOrEmpty(s.Prefab) || s.Files.Length == 0) return;
        string[] extra = new string[s.Files.Length - 1];
        Array.Copy(s.Files, 1, extra, 0, extra.Length);
        Borrow.Ask<GameObject>(s.Prefab, s.Files[0], extra);
    }

    /// <summary>The props in play.</summary>
    private static readonly List<Prop> live = new();

    /// <summary>Raise one: where its feet stand, how high, and the thing that owns it (nothing,
    /// if nothing does).</summary>
    public static Prop? Raise(Spec s, float x, float floor, GameObject? owner, bool faceRight = false, float sunk = 0f)
    {
        // A failed lookup logs where it looked, which Blueprint wrote into from, and raises
        // nothing.
        if (!Blueprint(s, out GameObject? bp, out float seat, out string from) || bp == null)
        {
            Kit.Log.LogWarning($"prop: {s.Name}: no {s.Prefab}{(s.Child != null ? "/" + s.Child : "")} ({from}); not raised");
            return null;
        }
        float scale = s.Scale;
        // The holder stays inactive, so the copy made under it runs no Awake or Update until Wake
        // unparents it.
        GameObject holder = new(s.Name + " (setting up)");
        holder.SetActive(false);
        GameObject go = UnityEngine.Object.Instantiate(bp, holder.transform);
        go.name = s.Name;
        go.SetActive(true);
        Transform t = go.transform;
        // A negative x scale mirrors the piece, and the lean is negated to match, so a mirrored
        // piece leans the other way.
        t.localScale = new Vector3(scale * s.Width * (faceRight ? -1f : 1f), scale, 1f);
        t.rotation = Quaternion.Euler(0f, 0f, faceRight ? -s.Lean : s.Lean);
        Vector3 up = t.up;
        // Lifts the piece along its own up by seat times scale. Upright, with seat 1.5 and scale
        // 2, it stands 3 above the floor; at a lean of 10 degrees the up is about (-0.17, 0.98),
        // so it moves 0.52 left and 2.95 up.
        t.position = new Vector3(x + up.x * seat * scale, floor + up.y * seat * scale, s.Z);
        if (s.ScaleParticles && !Mathf.Approximately(scale, 1f))
            Scaling.Particles(go, scale);
        // the dust and the chips it throws are told where the floor line is
        LayDustAndChips(s, t, new Vector2(x, floor), floor + sunk, scale);
        // An explicit Pitch wins; otherwise the pitch is derived from the scale, and a result of
        // about 1 leaves the sounds untouched.
        float pitch = s.Pitch > 0f ? s.Pitch : Scaling.PitchFor(scale);
        if (!Mathf.Approximately(pitch, 1f)) Scaling.Pitch(go, pitch);
        // the beat's own camera shakes are the fight's to call
        if (!s.KeepShakes)
        {
            // Components are matched by type name and removed immediately, before the copy has
            // ever been active.
            foreach (Component c in go.GetComponentsInChildren<Component>(true))
                if (c != null && c.GetType().Name == "CameraControlAnimationEvents") UnityEngine.Object.DestroyImmediate(c);
        }
        // and a quiet one plays none of its own sounds
        if (s.Quiet)
        {
            foreach (Component c in go.GetComponentsInChildren<Component>(true))
                if (c != null && c.GetType().Name == "PlayRandomAudioEvent") UnityEngine.Object.DestroyImmediate(c);
        }
        if (s.Sharp) go.AddComponent<SharpDrawing>();
        // The Prop is added only after the stripping, so its own lookups see the finished
        // hierarchy.
        Prop p = go.AddComponent<Prop>();
        p.S = s;
        p.Owner = owner;
        p.groundAt = new Vector2(x, floor);
        p.floorLine = floor + sunk;
        p.holder = holder;
        p.anim = go.GetComponent<Animator>();
        // includeInactive is needed because the copy is still inactive in the hierarchy under its
        // holder.
        p.hurt = go.GetComponentInChildren<DamageHero>(true);
        if (p.hurt != null && s.Damage >= 0) p.hurt.damageDealt = s.Damage;
        if (p.hurt != null && s.HurtShape != null) p.FitHurt(s.HurtShape);
        // The seat from the blueprint places the solid box's bottom at the feet.
        if (s.Solid != null) p.MakeSolid(s.Solid.Value, seat);
        if (s.Hits > 0) p.MakeBreakable();
        // The scene and teardown hooks are registered once for all pieces; Listen hooks each
        // owner's death only once.
        Hook();
        live.Add(p);
        Listen(owner);
        p.Note($"raised {s.Name} at x {x:0.0}, floor {floor:0.0}, seat {seat:0.00}, {(faceRight ? "mirrored" : "one way")}, leaning {s.Lean:0}{(s.Tell > 0f ? $", after its tell of {s.Tell:0.00} s" : "")}");
        // The tell runs on Runner because the prop's own object is still inactive under its holder
        // and cannot run a coroutine.
        if (s.Tell > 0f) Runner.Run(p.TellThenWake(x, floor));
        else p.Wake();
        return p;
    }

    /// <summary>The floor under a spot, from two rays either side of it: their middle where they
    /// agree, the higher where they don't; none where there's nothing under it at all.</summary>
    public static float? FloorUnder(float x, float fromY)
    {
        // Rays start 0.25 either side of x and reach 40 down, against the given layer mask.
        const float Out = 0.25f;
        RaycastHit2D left = Physics2D.Raycast(new Vector2(x - Out, fromY), Vector2.down, 40f, 256);
        RaycastHit2D right = Physics2D.Raycast(new Vector2(x + Out, fromY), Vector2.down, 40f, 256);
        if (left.collider == null && right.collider == null) return null;
        if (left.collider == null) return right.point.y;
        if (right.collider == null) return left.point.y;
        // With hits at 2.0 and 2.05 the floor is 2.025; with hits at 2.0 and 3.0 it is 3.0, the
        // higher one.
        return Mathf.Abs(left.point.y - right.point.y) <= 0.1f
            ? (left.point.y + right.point.y) / 2f
            : Mathf.Max(left.point.y, right.point.y);
    }

    /// <summary>The blueprint a raise copies, made once and kept: its child taken off on its
    /// own, and its seat measured from its seat child.</summary>
    private static readonly Dictionary<string, (GameObject go, float seat, string from)> blueprints = new();

    /// <summary>The owners whose death is already listened for.</summary>
    private static readonly HashSet<int> listening = new();

    /// <summary>
    /// An inactive object kept across scene loads, so the blueprints on it never run and never
    /// unload with a room.
    /// </summary>
    private static GameObject? shelf;

    /// <summary>
    /// Returns a cached master, or builds one from the borrowed prefab or from the room's pool. It
    /// reports in from where the prefab came from or why none was found.
    /// </summary>
    private static bool Blueprint(Spec s, out GameObject? bp, out float seat, out string from)
    {
        // With no child the key ends in a bare slash; specs with the same prefab and child share
        // one entry.
        string key = s.Prefab + "/" + s.Child;
        // A cached master destroyed since is treated as absent and rebuilt.
        if (blueprints.TryGetValue(key, out var got) && got.go != null)
        {
            bp = got.go;
            seat = got.seat;
            from = got.from;
            return true;
        }
        bp = null;
        seat = s.Seat;
        // The borrowed asset is tried first and the room's pool only when nothing was borrowed.
        GameObject? prefab = Borrow.Get<GameObject>(s.Prefab);
        from = "borrowed from its file";
        if (prefab == null)
        {
            prefab = Pool.Find(s.Prefab);
            from = "the room's pool";
        }
        if (prefab == null)
        {
            from = "neither borrowed nor in the room's pool";
            return false;
        }
        // The shelf and its teardown hook are made on the first build; teardown destroys the shelf
        // and empties the cache together.
        if (shelf == null)
        {
            shelf = new(Kit.Tag + " Props");
            shelf.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(shelf);
            Kit.OnTeardown("props", () =>
            {
                if (shelf != null) UnityEngine.Object.Destroy(shelf);
                shelf = null;
                blueprints.Clear();
            });
        }
        GameObject whole = UnityEngine.Object.Instantiate(prefab, shelf.transform);
        GameObject piece = whole;
        if (s.Child != null)
        {
            Transform? child = null;
            // Only direct children of the prefab's root are searched for the named child.
            foreach (Transform c in whole.transform)
                if (c.name == s.Child) { child = c; break; }
            if (child == null)
            {
                UnityEngine.Object.Destroy(whole);
                from = "no child " + s.Child + " in " + s.Prefab;
                return false;
            }
            child.SetParent(shelf.transform, false);
            // The rest of the prefab is destroyed at once, leaving only the child on the shelf.
            UnityEngine.Object.DestroyImmediate(whole);
            piece = child.gameObject;
        }
        piece.name = s.Name + " (blueprint)";
        // Scale is reset to one so the scale Raise sets is absolute.
        piece.transform.localScale = Vector3.one;
        // These two component types are removed from the master, so no copy carries them.
        foreach (Component c in piece.GetComponentsInChildren<Component>(true))
        {
            if (c == null) continue;
            string type = c.GetType().Name;
            if (type == "CheckOutOfBoundsX" || type == "AutoRecycleSelf")
                UnityEngine.Object.DestroyImmediate(c);
        }
        if (s.SeatChild != null)
        {
            Transform? foot = Find(piece.transform, s.SeatChild);
            // A foot at local y -1.2 gives seat 1.2, so Raise lifts the piece 1.2 times its scale
            // to put that foot on the floor.
            if (foot != null) seat = -foot.localPosition.y;
        }
        // The first spec to build a key fixes its seat and name; later specs with other Seat or
        // SeatChild values get the cached seat.
        blueprints[key] = (piece, seat, from);
        bp = piece;
        return true;
    }

    /// <summary>
    /// Registers, once per teardown cycle, the pruning of destroyed pieces on scene unload and
    /// their destruction on teardown.
    /// </summary>
    private static void Hook()
    {
        if (hooked) return;
        hooked = true;
        Kit.OnSceneUnloaded(_ => live.RemoveAll(p => p == null));
        Kit.OnTeardown("props in play", () =>
        {
            foreach (Prop p in live) if (p != null) UnityEngine.Object.Destroy(p.gameObject);
            live.Clear();
            // Resetting the flag lets the next raise register the hooks again.
            hooked = false;
        });
    }

    private static bool hooked;

    /// <summary>
    /// -1 marks each of these as not started or not scheduled; Update checks them against
    /// Time.time.
    /// </summary>
    private float risenAt = -1f, standSince = -1f;
    private float breakDue = -1f, rumbleFrom = -1f, revealDue = -1f, goneAt = -1f;
    private string breakWhy = "";

    public Prop() { }

    private Animator? anim;
    private BoxCollider2D? solid;
    private DamageHero? hurt;
    private Transform? jittered;
    private Vector3 jitterHome, jitterOffset;
    private GameObject? holder;
    /// <summary>
    /// ended is set once by Gone or OnDestroy, after which every public call and Update do nothing.
    /// </summary>
    private bool revealed, rumbling, ended;
    private float clipLength = -1f;
    private CameraShakeProfile? rumbleProfile;

    // The push: a ramp up to its peak speed, then a decay, handed to a rider in FixedUpdate.
    private float pushStart = -1f;
    private Vector3 pushFrom, pushAxis;
    /// <summary>
    /// pushSetAt is seconds after the start at which the set moment fires; pushSet marks that it
    /// has fired.
    /// </summary>
    private float pushPeak, pushRamp, pushDecay, pushSetAt;
    private bool pushSet, fling, pushStops;

    // The turn about the point its feet are on, in degrees.
    private float turnFor = -1f, turnFrom, turnBy;
    private Vector3 turnArm;
    private Func<float, float> turnEase = Ease.Linear;
    private Vector3 slideFrom, slideBy;
    private float slideFor = -1f, slideStart = -1f, slidePower = 3f;

    private Rigidbody2D? rider;
    private Vector2 riderOffset;
    /// <summary>
    /// Where its feet stand on the floor: a slide or push moves it when it ends, and a turn pivots
    /// about it.
    /// </summary>
    private Vector2 groundAt;
    /// <summary>
    /// The floor plus the sunk depth; the dust and chips are laid against this line.
    /// </summary>
    private float riderGravity, floorLine;

    /// <summary>The time into its clip, in seconds; -1 with no animator.</summary>
    public float Clock
    {
        get
        {
            if (anim == null) return -1f;
            float normalized = anim.GetCurrentAnimatorStateInfo(0).normalizedTime;
            // normalizedTime 0.5 on a 2 s clip gives 1.0 s. Spec Length overrides the length found
            // in the controller.
            float length = S.Length > 0f ? S.Length : ClipLength();
            return normalized * length;
        }
    }

    private float ClipLength()
    {
        // Caches the first clip's length, or the length of the clip named in the spec; it stays -1
        // and is searched again on each call until one is found.
        if (clipLength > 0f || anim == null || anim.runtimeAnimatorController == null) return clipLength;
        foreach (AnimationClip c in anim.runtimeAnimatorController.animationClips)
            if (c != null && (S.Clip == null || c.name == S.Clip)) { clipLength = c.length; break; }
        return clipLength;
    }

    /// <summary>
    /// Runs Tell, Rising, optional Standing, Breaking, Broken; a default-valued Now is Tell until
    /// Wake.
    /// </summary>
    public enum Stage { Tell, Rising, Standing, Breaking, Broken }
    public Stage Now { get; private set; }

    private void Update()
    {
        // A piece still in its tell is held under its holder, so nothing here applies to it.
        if (ended || Now == Stage.Tell) return;
        float t = Clock, now = Time.time;
        // While carrying, slides and pushes are sampled at the next physics step's time, the same
        // time FixedUpdate steers the rider toward, so the piece and rider stay together.
        float rideBy = rider != null ? Time.fixedTime + Time.fixedDeltaTime : now;
        if (slideStart >= 0f)
        {
            transform.position = SlidAt(rideBy);
            // At the slide's end the feet point moves by the whole slide and the dust and chips
            // are laid again for the new spot.
            if (now - slideStart >= slideFor)
            {
                slideStart = -1f;
                groundAt += (Vector2)slideBy;
                LayDustAndChips(S, transform, groundAt, floorLine, Mathf.Abs(transform.lossyScale.y));
            }
        }
        if (pushStart >= 0f)
        {
            transform.position = PushedAt(rideBy);
            // A push ends after its set moment once its speed falls under 0.05; its feet point
            // then moves by however far it went.
            if (pushSet && PushSpeed(now) < 0.05f)
            {
                Vector3 gone = transform.position - pushFrom;
                pushStart = -1f;
                groundAt += (Vector2)gone;
                LayDustAndChips(S, transform, groundAt, floorLine, Mathf.Abs(transform.lossyScale.y));
            }
        }
        if (turnStart >= 0f)
        {
            // Applied after any slide or push, so the turn's position wins for the frame. An arm
            // of (0, 3) swung 90 degrees becomes (-3, 0) from the feet point.
            float k = Mathf.Clamp01((now - turnStart) / turnFor);
            float swung = turnBy * turnEase(k);
            transform.rotation = Quaternion.Euler(0f, 0f, turnFrom + swung);
            transform.position = (Vector3)groundAt + Quaternion.Euler(0f, 0f, swung) * turnArm;
            if (k >= 1f) turnStart = -1f;
        }
        if (Now == Stage.Rising)
        {
            // The solid comes on at SolidFrom, or else at StandAt; with neither set, max(0, -1) is
            // 0, so it comes on at once.
            if (solid != null && !solid.enabled && t >= (S.SolidFrom >= 0f ? S.SolidFrom : Mathf.Max(0f, S.StandAt)))
                solid.enabled = true;
            if (S.StandAt >= 0f && anim != null && t >= S.StandAt)
            {
                // Freezing the animator at speed 0 holds the standing pose until Release or a
                // break sets the speed again.
                anim.speed = 0f;
                Now = Stage.Standing;
                standSince = now;
                if (!S.HurtsStanding && hurt != null) hurt.enabled = false;
                Note($"standing, at {t:0.00} s of its clip");
                if (S.Stand >= 0f) BreakIn(S.Stand, "its stand ended");
            }
            else if (S.BreakAt >= 0f && t >= S.BreakAt)
            {
                // With no StandAt, reaching BreakAt during the rise breaks it directly.
                Broken("released");
            }
        }
        if (breakDue >= 0f)
        {
            // Rumble and reveal are checked against their own times first, so both happen before
            // the scheduled break on the same frame.
            if (!rumbling && rumbleFrom >= 0f && now >= rumbleFrom) StartRumble();
            if (!revealed && revealDue >= 0f && now >= revealDue) Reveal();
            if (now >= breakDue)
            {
                breakDue = -1f;
                DoBreak(breakWhy);
            }
        }
        // Once DoBreak or Release has set the clip running, it counts as broken when the clock
        // passes BreakAt.
        if (Now == Stage.Breaking && S.BreakAt >= 0f && t >= S.BreakAt) Broken(breakWhy);
        // Life counts from Wake; Break may still put the break off by the reveal lead.
        if (Now != Stage.Broken && risenAt >= 0f && now - risenAt >= S.Life) Break("its life ran out");
        // goneAt is set in Broken, so only a broken piece is removed here.
        if (Now == Stage.Broken && goneAt >= 0f && now >= goneAt) Gone(null);
    }

    /// <summary>Plays the tell where it will rise, with its sound and rumble, waits out the tell's
    /// time, then lets the tell go and wakes the prop.</summary>
    private IEnumerator TellThenWake(float x, float floor)
    {
        // The tell is played at the floor point rather than at the raised piece's position.
        Vector3 at = new(x, floor, S.Z);
        GameObject? fx = PlayAt(S.TellRecipe, S.TellData, S.TellCopy, at, S.Name + " tell");
        if (fx != null && !Mathf.Approximately(S.TellDensity, 1f))
            foreach (ParticleSystem ps in fx.GetComponentsInChildren<ParticleSystem>(true))
            {
                ParticleSystem.EmissionModule em = ps.emission;
                em.rateOverTimeMultiplier *= S.TellDensity;
                // Both the rate and each burst are scaled: a burst of 10 at density 0.5 becomes 5.
                for (int i = 0; i < em.burstCount; i++)
                {
                    ParticleSystem.Burst b = em.GetBurst(i);
                    b.count = new ParticleSystem.MinMaxCurve(b.count.constant * S.TellDensity);
                    em.SetBurst(i, b);
                }
            }
        // Picks.Play gets the sound's name as its fourth argument only when Picks does not have
        // it.
        if (!string.IsNullOrEmpty(S.TellSound) && !S.Quiet)
            Picks.Play(S.TellSound!, at, 1f, Picks.Has(S.TellSound!) ? null : S.TellSound, 1f, Owner);
        CameraShakeProfile? rumble = Shake.Profile(S.TellRumble);
        if (rumble != null) Shake.Do(rumble, this);
        // The wait ends early when the piece is destroyed or ended, for example by its owner's
        // death during the tell.
        float until = Time.time + S.Tell;
        while (Time.time < until && this != null && !ended) yield return null;
        // The tell's shake and effects are always stopped, even when the piece is gone; particles
        // already out get 3 s to fade.
        if (rumble != null) Shake.Stop(rumble);
        if (fx != null)
        {
            foreach (ParticleSystem ps in fx.GetComponentsInChildren<ParticleSystem>(true))
                ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            UnityEngine.Object.Destroy(fx, 3f);
        }
        // Nothing wakes when the piece went during the tell.
        if (this == null || ended) yield break;
        Wake();
    }

    /// <summary>Release it: out of its holder, its animators reset, and told to rise.</summary>
    private void Wake()
    {
        // The Unity null check catches a piece destroyed before a scheduled wake.
        if (this == null) return;
        Now = Stage.Rising;
        // Unparenting keeps the world position, and leaving the inactive holder makes the piece
        // active for the first time.
        transform.SetParent(null, true);
        if (holder != null)
        {
            UnityEngine.Object.Destroy(holder);
            holder = null;
        }
        foreach (Animator a in GetComponentsInChildren<Animator>(true))
        {
            // Rebind and a zero-length update return every animator to its default pose before the
            // clip is chosen.
            a.Rebind();
            a.Update(0f);
        }
        if (anim != null && S.Clip != null && anim.HasState(0, Animator.StringToHash(S.Clip)))
        {
            float length = S.Length > 0f ? S.Length : ClipLength();
            // RiseFrom 0.3 on a 1.2 s clip starts the clip at normalized 0.25; when the named
            // state is missing, the controller's default plays.
            anim.Play(S.Clip, 0, S.RiseFrom > 0f && length > 0f ? Mathf.Clamp01(S.RiseFrom / length) : 0f);
        }
        if (anim != null) anim.speed = S.ClipSpeed;
        // Life and later timings count from here, not from Raise.
        risenAt = Time.time;
        Note($"risen: {S.Name}" + (anim != null ? $", clip {(anim.runtimeAnimatorController != null ? anim.runtimeAnimatorController.name : "?")}" : "") + $", at scale {transform.localScale.y:0.000}, at y {transform.position.y:0.00}, solid: {S.Solid != null} (prefab has one: {GetComponentInChildren<Collider2D>(true) != null}), breaks on hits: {S.Hits}");
        // its rise beat where one's named and there, else its rise sound
        string? upward = !string.IsNullOrEmpty(S.RiseBeat) && Picks.Has(S.RiseBeat!) ? S.RiseBeat : S.RiseSound;
        if (!string.IsNullOrEmpty(upward) && !S.Quiet)
        {
            // The pitch follows the world scale at waking, unless Pitch is set.
            float pitch = S.Pitch > 0f ? S.Pitch : Scaling.PitchFor(Mathf.Abs(transform.lossyScale.y));
            Picks.Play(upward!, transform.position, S.RiseSoundVolume, Picks.Has(upward!) ? null : upward, pitch, Owner);
        }
    }

    private void FixedUpdate()
    {
        if (rumbling)
        {
            // A new random offset each physics step, divided by the scale so the world jitter
            // stays near RumbleRange: at scale 3, 0.15 becomes 0.05 locally. The scale divisor is
            // floored at 0.05.
            jitterOffset = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), 0f)
                * (S.RumbleRange / Mathf.Max(0.05f, Mathf.Abs(transform.lossyScale.y)));
        }
        // The set moment fires once, on the first physics step at or after pushSetAt.
        if (pushStart >= 0f && !pushSet && Time.time - pushStart >= pushSetAt)
        {
            pushSet = true;
            float leaving = PushSpeed(pushStart + pushSetAt);
            if (pushStops)
            {
                // stop where the push has it at its set time, unless it is already past that
                Vector3 have = PushedAt(pushStart + pushSetAt);
                // A piece already further along the push axis than the curve's set point keeps
                // where it is rather than being pulled back.
                if (Vector3.Dot(transform.position - have, pushAxis) > 0f) have = transform.position;
                transform.position = have;
                groundAt += (Vector2)(have - pushFrom);
                pushStart = -1f;
                LayDustAndChips(S, transform, groundAt, floorLine, Mathf.Abs(transform.lossyScale.y));
            }
            if (fling && rider != null)
            {
                Rigidbody2D body = rider;
                // Drop comes first so gravity is given back and the rider block below no longer
                // overwrites the flung velocity.
                Drop();
                body.linearVelocity = pushAxis * leaving;
            }
            // A throwing Set listener is logged so the rider steering still runs.
            try { Set?.Invoke(this); }
            catch (Exception e) { Kit.Log.LogError($"prop: {S.Name}: its set threw: {e}"); }
        }
        if (rider != null)
        {
            // the rider is moved to where the prop will be after this step
            float dt = Time.fixedDeltaTime;
            // The target is where the slide or push will have the piece after this step, else
            // where it stands now.
            Vector2 at = slideStart >= 0f
                ? (Vector2)SlidAt(Time.time + dt)
                : pushStart >= 0f ? (Vector2)PushedAt(Time.time + dt) : (Vector2)transform.position;
            // A target of 6.6, with the rider at 6.5 and a step of 0.02, gives 5 u/s, landing the
            // rider there after one step.
            rider.linearVelocity = (at + riderOffset - rider.position) / dt;
        }
    }

    private void LateUpdate()
    {
        // Applied after the animators have written the frame, so the jitter sits on top of the
        // animated pose.
        if (rumbling && jittered != null) jittered.localPosition = jitterHome + jitterOffset;
    }

    /// <summary>Let its clip run on to its break.</summary>
    public void Release()
    {
        // The clip resumes and Update breaks it at BreakAt; with no BreakAt only its life or
        // another break ends it.
        if (ended || Now == Stage.Broken || Now == Stage.Breaking) return;
        breakWhy = "released";
        Now = Stage.Breaking;
        if (anim != null) anim.speed = S.ClipSpeed;
    }

    /// <summary>Break it after so many seconds, with its reveal and rumble before that.</summary>
    public void BreakIn(float seconds, string why)
    {
        // Only the first schedule counts; negative seconds break on the next frame.
        if (ended || Now == Stage.Broken || breakDue >= 0f) return;
        float now = Time.time;
        breakDue = now + Mathf.Max(0f, seconds);
        breakWhy = why;
        // With 2 s, RevealLead 0.5 and Rumble 1, the rumble starts at +1, the reveal fires at +1.5
        // and the break comes at +2.
        revealDue = S.RevealLead > 0f ? breakDue - S.RevealLead : -1f;
        rumbleFrom = S.Rumble > 0f ? breakDue - S.Rumble : -1f;
        Note($"breaking in {Mathf.Max(0f, seconds):0.00} s ({why})");
    }

    /// <summary>Break it now, or after its reveal lead where it has one not yet made.</summary>
    public void Break(string why)
    {
        if (ended || Now == Stage.Broken) return;
        // A break that would skip the reveal is put off by the lead, so listeners always get
        // Revealing first.
        if (S.RevealLead > 0f && !revealed)
        {
            BreakIn(S.RevealLead, why);
            return;
        }
        breakDue = -1f;
        DoBreak(why);
    }

    private void Reveal()
    {
        // revealed is set before the event fires, so a listener that breaks the piece doesn't
        // trigger a second reveal.
        revealed = true;
        try { Revealing?.Invoke(this); }
        catch (Exception e) { Kit.Log.LogError($"prop: {S.Name}: its reveal threw: {e}"); }
    }

    private void StartRumble()
    {
        rumbling = true;
        // The named child jitters, or else the first sprite renderer's object; its local position
        // is saved so StopRumble can put it back.
        Component? picked = S.RumbleChild != null ? Find(transform, S.RumbleChild) : GetComponentInChildren<SpriteRenderer>(true)?.transform;
        jittered = picked != null ? picked.transform : null;
        if (jittered != null) jitterHome = jittered.localPosition;
        rumbleProfile = Shake.Profile(S.RumbleShake);
        if (rumbleProfile != null) Shake.Do(rumbleProfile, this);
        if (!string.IsNullOrEmpty(S.RumbleSound) && !S.Quiet) Picks.Play(S.RumbleSound!, transform.position, 1f, Picks.Has(S.RumbleSound!) ? null : S.RumbleSound, 1f, Owner);
        Note($"rumbling from {revealDue - Time.time:0.00} s before it will break");
    }

    private void StopRumble()
    {
        // Safe to call repeatedly; the home position and shake are restored only once.
        if (!rumbling) return;
        rumbling = false;
        if (jittered != null) jittered.localPosition = jitterHome;
        if (rumbleProfile != null) Shake.Stop(rumbleProfile);
    }

    private void DoBreak(string why)
    {
        // Reveals late, stops the rumble, then plays the clip from BreakAt so Update finishes the
        // break, or breaks at once when there is no clip or no BreakAt.
        if (ended || Now == Stage.Broken) return;
        if (S.RevealLead > 0f && !revealed) Reveal();
        StopRumble();
        breakWhy = why;
        Now = Stage.Breaking;
        if (anim != null)
        {
            anim.speed = S.ClipSpeed;
            float length = S.Length > 0f ? S.Length : ClipLength();
            if (S.BreakAt >= 0f && length > 0f)
            {
                // run its own clip from the break time, else the state that's playing
                int to = S.Clip != null && anim.HasState(0, Animator.StringToHash(S.Clip))
                    ? Animator.StringToHash(S.Clip) : anim.GetCurrentAnimatorStateInfo(0).fullPathHash;
                // BreakAt 0.8 on a 1.6 s clip jumps to normalized 0.5; the clock then passes
                // BreakAt and Update calls Broken.
                anim.Play(to, 0, S.BreakAt / length);
            }
            else if (S.BreakAt >= 0f) Broken(why);
        }
        // A piece with no animator, or no break time in its clip, breaks at once.
        if (anim == null || S.BreakAt < 0f) Broken(why);
    }

    private void Broken(string why)
    {
        // Lets go of the rider and turns off the solid so nothing stands on a broken piece.
        if (Now == Stage.Broken) return;
        Now = Stage.Broken;
        StopRumble();
        Drop();
        if (solid != null) solid.enabled = false;
        Vector3 at = transform.position;
        // Steps back down the up axis by seat times scale, undoing Raise's lift to reach the feet.
        Vector3 shatter = at - transform.up * (Seat() * Mathf.Abs(transform.lossyScale.y));
        shatter.z = S.Z;
        GameObject? fx = PlayAt(S.BreakRecipe, S.BreakData, S.BreakCopy, shatter, S.Name + " break");
        if (fx != null) UnityEngine.Object.Destroy(fx, 4f);
        if (!string.IsNullOrEmpty(S.BreakSound) && !S.Quiet) Picks.Play(S.BreakSound!, at, 1f, Picks.Has(S.BreakSound!) ? null : S.BreakSound, 1f, Owner);
        Shake.Do(S.BreakShake, this);
        Note($"broke ({why}, at {Mathf.Max(0f, Clock):0.00} s of its clip)");
        // A throwing Broke listener is logged so goneAt is still set.
        try { Broke?.Invoke(this, why); }
        catch (Exception e) { Kit.Log.LogError($"prop: {S.Name}: its break threw: {e}"); }
        float length = S.Length > 0f ? S.Length : ClipLength();
        // Removal waits for the rest of the clip plus 0.5: a 1.6 s clip broken at 0.8 goes after
        // 1.3 s; with no clip it goes after 1.5 s.
        goneAt = Time.time + Mathf.Max(0.5f, (length > 0f && S.BreakAt >= 0f ? length - S.BreakAt : 1f) + 0.5f);
    }

    /// <summary>
    /// Reads the same cached seat Raise used, falling back to the spec's.
    /// </summary>
    private float Seat() => blueprints.TryGetValue(S.Prefab + "/" + S.Child, out var b) ? b.seat : S.Seat;

    /// <summary>Make it go without the normal sound and breakage.</summary>
    private void Gone(string? why)
    {
        // The holder is destroyed too, in case the piece goes while still in its tell.
        if (ended) return;
        ended = true;
        StopRumble();
        if (holder != null) UnityEngine.Object.Destroy(holder);
        UnityEngine.Object.Destroy(gameObject);
        if (why != null) Note($"gone ({why})");
    }

    private void OnDestroy()
    {
        // Runs however the piece is destroyed, so the live list, rider gravity and jitter are
        // always restored.
        live.Remove(this);
        StopRumble();
        Drop();
        ended = true;
    }

    /// <summary>
    /// Give its polygon hurt box the physics outline of the named sprite, carried from the drawn
    /// sprite's space into the hurt box's.
    /// </summary>
    private void FitHurt(string drawing)
    {
        // Outlines are cached by sprite name, including a failed search as null, so each name is
        // searched only once per teardown cycle.
        if (!outlines.TryGetValue(drawing, out Vector2[]? line))
        {
            // The teardown hook is registered whenever the cache is empty at a miss, which is the
            // first time and again after each clear.
            if (outlines.Count == 0) Kit.OnTeardown("prop outlines", () => outlines.Clear());
            line = null;
            // Searches every loaded sprite and takes physics shape 0 of the first one with the
            // name and at least one shape.
            foreach (Sprite s in Resources.FindObjectsOfTypeAll<Sprite>())
            {
                if (s == null || s.name != drawing || s.GetPhysicsShapeCount() == 0) continue;
                var points = new List<Vector2>();
                s.GetPhysicsShape(0, points);
                line = points.ToArray();
                break;
            }
            outlines[drawing] = line;
        }
        PolygonCollider2D? box = hurt != null ? hurt.GetComponent<PolygonCollider2D>() : null;
        SpriteRenderer? drawn = GetComponentInChildren<SpriteRenderer>(true);
        if (line == null || box == null || drawn == null)
        {
            Kit.Log.LogWarning($"prop: {S.Name}: no outline of {drawing}, or no polygon hurt box to give it; its own kept");
            return;
        }
        var local = new Vector2[line.Length];
        for (int i = 0; i < line.Length; i++)
        {
            Vector3 world = drawn.transform.TransformPoint(line[i]);
            // Sprite-local points go to world and then into the box's local space, less its
            // offset, since the path is stored relative to that offset.
            local[i] = (Vector2)box.transform.InverseTransformPoint(world) - box.offset;
        }
        // The fitted outline replaces every path the box had.
        box.pathCount = 1;
        box.SetPath(0, local);
        Note($"fitted to {drawing}: {line.Length} outline points");
    }

    /// <summary>
    /// A null value records a name whose sprite or shape wasn't found.
    /// </summary>
    private static readonly Dictionary<string, Vector2[]?> outlines = new();

    private void MakeSolid(Vector2 size, float seat)
    {
        // its own solid piece on its own layer, off until it has risen
        GameObject pad = new(S.Name + " Solid") { layer = 8 };
        pad.transform.SetParent(transform, false);
        solid = pad.AddComponent<BoxCollider2D>();
        solid.size = size;
        // The box's bottom sits at the feet: seat 1.2 and height 3 give a y offset of 0.3,
        // spanning -1.2 to 1.8 locally.
        solid.offset = new Vector2(S.SolidX, -seat + size.y / 2f);
        solid.isTrigger = false;
        solid.enabled = false;
    }

    /// <summary>
    /// Let the needle's hits break it: a hit taker on the named child, or on its hurt box.
    /// </summary>
    private void MakeBreakable()
    {
        // The named child is used when given, else the hurt box's object; with neither, nothing
        // can strike it.
        Transform? target = S.HitOn != null ? Find(transform, S.HitOn) : hurt != null ? hurt.transform : null;
        if (target == null)
        {
            Kit.Log.LogWarning($"prop: {S.Name}: no {S.HitOn ?? "hurt box"} to take the needle's hits; it can't be broken");
            return;
        }
        if (!S.Tinks)
        {
            foreach (TinkEffect effect in target.GetComponents<TinkEffect>()) UnityEngine.Object.DestroyImmediate(effect);
            target.gameObject.layer = 11;
        }
        // The PropHit's empty fields are filled before its Prop link is set.
        PropHit hit = target.gameObject.AddComponent<PropHit>();
        FillNulls(hit);
        hit.Prop = this;
    }

    internal void Struck(HitInstance h)
    {
        // Strikes after a break is scheduled or started are ignored and not counted.
        if (ended || Now == Stage.Broken || Now == Stage.Breaking || breakDue >= 0f) return;
        HitsTaken++;
        // A heavy hit breaks it only when HeavyBreaks is set; otherwise it counts like any other.
        bool heavy = h.AttackType == AttackTypes.Heavy && S.HeavyBreaks;
        Vector3 at = transform.position;
        if (TipOf(out Collider2D? tip))
        {
            float toward = HeroController.instance != null ? HeroController.instance.transform.position.y : at.y;
            // Effects sit at the tip's centre x, with y at the hero's height clamped into the
            // tip's bounds.
            at = new Vector3(tip!.bounds.center.x, Mathf.Clamp(toward, tip.bounds.min.y, tip.bounds.max.y), S.Z);
        }
        if (S.HitEffects)
            foreach (string pool in new[] { "Strike Nail R", "Slash Impact R" })
            {
                GameObject? fx = Pool.Spawn(pool, at);
                if (fx != null)
                {
                    // Each effect's x scale is made positive when the hero is left of the hit
                    // point, and negative otherwise.
                    bool towardHero = HeroController.instance != null && HeroController.instance.transform.position.x < at.x;
                    Vector3 s = fx.transform.localScale;
                    fx.transform.localScale = new Vector3(Mathf.Abs(s.x) * (towardHero ? 1f : -1f), s.y, s.z);
                }
            }
        if (!string.IsNullOrEmpty(S.HitSound) && !S.Quiet) Picks.Play(S.HitSound!, at, S.HitSoundVolume, Picks.Has(S.HitSound!) ? null : S.HitSound, 1f, Owner);
        Shake.Do(S.HitShake, this);
        if (S.HitRecipe != null)
        {
            GameObject? copy = PlayAt(S.HitRecipe, null, null, at, S.Name + " hit");
            if (copy != null) UnityEngine.Object.Destroy(copy, 3f);
        }
        // chips from the prop's own particle system, not a copy of it
        if (S.HitChips != null)
            (Find(transform, S.HitChips)?.GetComponent<ParticleSystem>())?.Emit(S.HitChipCount);
        Note($"struck, {HitsTaken} of {S.Hits}, heavy: {heavy}");
        // With Hits 3 the third strike breaks it; any accepted heavy strike breaks it at once.
        if (heavy) { Break("by a heavy hit"); return; }
        if (HitsTaken >= S.Hits) Break("by the needle");
    }

    /// <summary>Its tip: the collider of its first hit taker.</summary>
    private bool TipOf(out Collider2D? tip)
    {
        // Takes the first PropHit found, inactive ones included, and reports whether it has a
        // collider.
        tip = null;
        foreach (PropHit h in GetComponentsInChildren<PropHit>(true))
        {
            tip = h.GetComponent<Collider2D>();
            break;
        }
        return tip != null;
    }

    /// <summary>
    /// Turn the whole thing about the point its feet are on, by so many degrees over so many
    /// seconds; mirrored props turn the other way.
    /// </summary>
    public void Turn(float by, float seconds, Func<float, float>? ease = null)
    {
        if (ended || Now == Stage.Broken) return;
        // The start angle is read as eulerAngles, 0 to 360, and the turn adds to it.
        turnFrom = transform.eulerAngles.z;
        turnBy = transform.localScale.x < 0f ? -by : by;
        // The arm is measured from the feet point now, so a turn after a slide or push pivots
        // about its new feet.
        turnArm = transform.position - (Vector3)groundAt;
        turnFor = Mathf.Max(1e-3f, seconds);
        turnEase = ease ?? Ease.Linear;
        turnStart = Time.time;
    }

    /// <summary>Still turning.</summary>
    public bool Turning => turnStart >= 0f;

    /// <summary>Push it along the way it's pointing: up to its peak speed over the ramp, then
    /// slowing by the brake; at its set time it can fling its rider and stop.</summary>
    public void Push(float peak, float ramp, float brake, bool flingRider = true, float setAfter = -1f, bool stopAtSet = false)
    {
        if (ended || Now == Stage.Broken) return;
        slideStart = -1f;
        pushFrom = transform.position;
        // The axis is fixed at the start, so a turn during the push doesn't change its direction.
        // A push cancels any slide.
        pushAxis = transform.up;
        pushPeak = Mathf.Max(0f, peak);
        pushRamp = Mathf.Max(1e-3f, ramp);
        // the brake is the speed kept per 0.02 s
        pushDecay = -Mathf.Log(Mathf.Clamp(brake, 0.01f, 0.999f)) / 0.02f;
        // With no set time given, the set moment falls at the end of the ramp, at peak speed.
        pushSetAt = setAfter >= 0f ? setAfter : pushRamp;
        pushStart = Time.time;
        pushSet = false;
        fling = flingRider;
        pushStops = stopAtSet;
    }

    /// <summary>Still being pushed.</summary>
    public bool Pushing => pushStart >= 0f;

    private float PushSpeed(float time)
    {
        float e = time - pushStart;
        // With peak 10 and ramp 0.2 the speed is 5 at 0.1 s; at 0.3 s, with decay 5.27, it is 10
        // times e^-0.527, about 5.9.
        return e <= pushRamp ? pushPeak * e / pushRamp : pushPeak * Mathf.Exp(-pushDecay * (e - pushRamp));
    }

    /// <summary>Where its push has it at that moment.</summary>
    private Vector3 PushedAt(float time)
    {
        float e = Mathf.Max(0f, time - pushStart);
        // The distance is the integral of PushSpeed: with peak 10 and ramp 0.2 it is 1.0 at the
        // ramp's end, and with decay 5.27 it tends to 1 + 10/5.27, about 2.9.
        float rose = e <= pushRamp
            ? 0.5f * pushPeak / pushRamp * e * e
            : 0.5f * pushPeak * pushRamp + pushPeak / pushDecay * (1f - Mathf.Exp(-pushDecay * (e - pushRamp)));
        return pushFrom + pushAxis * rose;
    }

    /// <summary>
    /// -1 when not turning; set by Turn and cleared by Update when the eased fraction reaches 1.
    /// </summary>
    private float turnStart = -1f;

    public void Slide(float by, float seconds, float ease = 3f)
    {
        if (ended || Now == Stage.Broken) return;
        pushStart = -1f;
        slideFrom = transform.position;
        // Moves along the piece's up at the start, and cancels any push.
        slideBy = transform.up * by;
        slideFor = Mathf.Max(0.01f, seconds);
        slidePower = Mathf.Max(1f, ease);
        slideStart = Time.time;
    }

    public bool Sliding => slideStart >= 0f;

    private Vector3 SlidAt(float time)
    {
        float k = Mathf.Clamp01((time - slideStart) / slideFor);
        // An ease-out: sliding by 2 with power 3, halfway through gives 2 × (1 - 0.125) = 1.75.
        return slideFrom + slideBy * (1f - Mathf.Pow(1f - k, slidePower));
    }

    /// <summary>
    /// Carry a body standing on it: its gravity off and its velocity set each physics step to keep
    /// it where it stands on the prop.
    /// </summary>
    public void Carry(Rigidbody2D body)
    {
        if (ended || Now == Stage.Broken || body == null) return;
        // Any earlier rider is dropped first so its gravity is restored before a new one is taken.
        Drop();
        rider = body;
        riderGravity = body.gravityScale;
        body.gravityScale = 0f;
        riderOffset = body.position - (Vector2)transform.position;
    }

    /// <summary>Let go of what's standing on it, its gravity given back.</summary>
    public void Drop()
    {
        // The rider's own gravity scale, saved by Carry, is put back.
        if (rider != null) rider.gravityScale = riderGravity;
        rider = null;
    }

    private static void Listen(GameObject? owner)
    {
        // Each owner is hooked once by instance id; an owner without a HealthManager is still
        // marked, so it is not looked at again.
        if (owner == null || !listening.Add(owner.GetInstanceID())) return;
        HealthManager health = owner.GetComponent<HealthManager>();
        if (health == null) return;
        health.OnDeath += () => ClearAll(owner);
    }

    /// <summary>The props this owner has up and not broken.</summary>
    public static int Count(GameObject? owner) => live.FindAll(p => p != null && p.Owner == owner && !p.ended && p.Now != Stage.Broken).Count;

    /// <summary>
    /// Unlike Count, this includes broken pieces still waiting to be removed.
    /// </summary>
    public static List<Prop> Of(GameObject? owner) => live.FindAll(p => p != null && p.Owner == owner && !p.ended);

    /// <summary>Everything this owner has up, put out: broken where it's risen and breaks on its
    /// owner's death, else gone.</summary>
    public static void ClearAll(GameObject? owner)
    {
        // A null owner clears every unowned piece.
        PropRow.StopAll(owner);
        // The sweep runs on a copy because breaking can raise, end or remove pieces through
        // listeners.
        foreach (Prop p in live.ToArray())
        {
            if (p == null || p.Owner != owner || p.ended) continue;
            // Marking it revealed and clearing any scheduled break makes it break now, without
            // waiting for a reveal lead or firing Revealing. A piece still in its tell, or one
            // that doesn't break on its owner's death, simply goes.
            if (p.Now != Stage.Tell && p.S.BreakOnOwnerDeath)
            { p.revealed = true; p.breakDue = -1f; p.DoBreak("its owner died"); }
            else p.Gone("its owner died");
        }
    }

    [System.Diagnostics.Conditional("DEBUG")]
    private void Note(string text)
    {
        if (Owner == null && HadOwner) _ = this != null;
    }

    private bool HadOwner => (object?)Owner != null;

    /// <summary>
    /// Tell its floor dust where the floor line is, and lay its bone chips along the part of it
    /// that stands above the floor; says what it did.
    /// </summary>
    private static string LayDustAndChips(Spec s, Transform t, Vector2 ground, float floorLine, float scale)
    {
        // The foot is where the piece's axis crosses the floor line; rise, floored at 0.2, keeps a
        // nearly flat piece from sending it far off.
        string said = "";
        Vector2 up = t.up;
        float rise = Mathf.Max(0.2f, up.y);
        Vector2 foot = ground + up * ((floorLine - ground.y) / rise);
        if (s.FloorDust != null)
        {
            Transform? dust = Find(t, s.FloorDust);
            if (dust != null)
            {
                int n = 0;
                foreach (ParticleSystem ps in dust.GetComponentsInChildren<ParticleSystem>(true))
                {
                    Centre(ps, new Vector2(foot.x, floorLine + s.FloorDustAt));
                    n++;
                }
                said += $", its dirt at the floor line ({n})";
            }
        }
        // above is the height of the tip over the floor line: Tip 4, scale 1, upright, sunk 0.5
        // gives 3.5, and along is the same.
        float above = s.Tip * scale * up.y - (floorLine - ground.y);
        float along = above / rise;
        if (s.BoneChips != null && s.Tip > 0f && above > 0.2f)
        {
            Transform? chips = Find(t, s.BoneChips);
            if (chips != null)
            {
                float length = 0.81f * along + 0.43f;
                // For along 3.5 the length is 0.81 × 3.5 + 0.43 = 3.27 and the count is round(6.2)
                // = 6, held between 3 and ChipsAtMost.
                int most = Mathf.Clamp(Mathf.RoundToInt(1.1f * along + 2.35f), 3, s.ChipsAtMost);
                Vector2 mid = foot + up * (s.ChipsFrom / rise + length * 0.5f);
                foreach (ParticleSystem ps in chips.GetComponentsInChildren<ParticleSystem>(true))
                {
                    Lay(ps, mid, length);
                    ParticleSystem.MainModule main = ps.main;
                    main.maxParticles = most;
                }
                said += $", its chips along {length:0.0} u of its {along:0.0} ({most} a system)";
            }
        }
        return said;
    }

    private static void Centre(ParticleSystem ps, Vector2 at)
    {
        ParticleSystem.ShapeModule shape = ps.shape;
        Transform t = ps.transform;
        Vector3 now = t.TransformPoint(shape.position);
        // Only the shape's position is moved, through the inverse transform, so its rotation and
        // scale are kept and its world z is unchanged.
        shape.position += t.InverseTransformVector(new Vector3(at.x - now.x, at.y - now.y, 0f));
    }

    private static void Lay(ParticleSystem ps, Vector2 mid, float length)
    {
        ParticleSystem.ShapeModule shape = ps.shape;
        Transform t = ps.transform;
        Quaternion turn = Quaternion.Euler(shape.rotation);
        Vector3 left = t.TransformPoint(shape.position + turn * Vector3.Scale(shape.scale, new Vector3(-shape.radius, 0f, 0f)));
        Vector3 right = t.TransformPoint(shape.position + turn * Vector3.Scale(shape.scale, new Vector3(shape.radius, 0f, 0f)));
        // Measures the shape's world width along its own x and scales the radius to match: a width
        // of 2 laid along 3 gets 1.5 times the radius.
        float across = Vector2.Distance(left, right);
        if (across > 0.0001f) shape.radius *= length / across;
        Centre(ps, mid);
    }

    private static Transform? Find(Transform root, string path)
    {
        // A direct path such as a/b is tried first, then the first descendant with that name,
        // inactive ones and the root itself included.
        Transform found = root.Find(path);
        if (found != null) return found;
        foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
            if (t.name == path) return t;
        return null;
    }

    private GameObject? PlayAt(string? recipe, JObject? data, GameObject? copy, Vector3 at, string what)
    {
        GameObject? made = null;
        // A given copy is instantiated, scaled with the piece when both GrowCopies and
        // ScaleParticles are set, activated and played.
        if (copy != null)
        {
            made = UnityEngine.Object.Instantiate(copy);
            made.transform.position = at;
            float scale = Mathf.Abs(transform.lossyScale.y);
            if (S.GrowCopies && S.ScaleParticles && !Mathf.Approximately(scale, 1f))
                Scaling.Particles(made, scale);
            made.SetActive(true);
            foreach (ParticleSystem ps in made.GetComponentsInChildren<ParticleSystem>(true))
                ps.Play();
        }
        if (recipe != null || data != null)
        {
            // A recipe or its data plays on the copy when there is one, else on a new object; a
            // recipe wins over data, and both are mirrored with the piece.
            GameObject host = made ?? new GameObject(what);
            host.transform.position = at;
            if (recipe != null) Recipe.Play(recipe, host.transform, transform.lossyScale.x < 0f);
            else Recipe.PlayData(data!, host.transform, transform.lossyScale.x < 0f, what);
            made = host;
        }
        return made;
    }

    /// <summary>
    /// Forwards to Added.FillNulls and returns its result.
    /// </summary>
    internal static int FillNulls(Component c) => Added.FillNulls(c);
}
