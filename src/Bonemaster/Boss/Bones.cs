/*
 * Builds the bone-spear effects for the boss fight. The `Spear` spec drives the spears that
 * `RideBone` raises, using `PointFrom` so that a spear's point lands at a hand. `MarkDust`,
 * `Chips`, `Hers` and `HerHitbox` each build an inactive template parented under the body. `Play`,
 * `Burst`, `Cover` and `CoverShape` then instantiate copies of those templates and destroy them
 * after a set time. `Cover` and `CoverShape` hand their particle systems to the `ThrowOff`
 * coroutine through `Runner`. `Want` should run first, since the prefab lookups return null when
 * neither `Borrow` nor `Pool` yields the prefab.
 */
using System;
using System.Collections;
using BepInEx.Configuration;
using BossKit.Core;
using BossKit.Fight;
using BossKit.World;
using HarmonyLib;
using UnityEngine;

namespace Bonemaster.Boss;

/// <summary>
/// One of the bosses' tools.
/// </summary>
internal static class Bones
{
    /// <summary>Where the spear's point sits from the hand, at scale 1 and with no lean.</summary>
    private const float PointUp = 5.1f;
    /// <summary>
    /// Sideways offset of the point, mirrored by `PointFrom` when the spear faces right.
    /// </summary>
    private const float PointSide = -0.16f;

    /// <summary>Karmelita's large spikes coming up.</summary>
    public const string RiseSound = "carmelita_large_spikes_kkck_up";

    public const string MarkSound = "rock_roller_wall_disturbed";

    /// <summary>The hunter's two calls.</summary>
    public const string Call = "bone_hunter_call_04";
    public const string SickleCall = "bone_hunter_call_03";

    /// <summary>The cage breaking.</summary>
    public const string BreakSound = "hunter_cage_break";

    /// <summary>Camera-shake events on the set, stripped from each spawned one.</summary>
    private const string ShakeEvents = "CameraControlAnimationEvents";

    /// <summary>
    /// World height at which `SpearSet` spawns every set.
    /// </summary>
    public const float SetY = 18.9f;
    public const float SetReach = 18f;

    /// <summary>
    /// Multipliers applied in `MarkDust` to the dust's start size and lifetime.
    /// </summary>
    private const float DustSize = 0.4f;
    private const float DustLife = 0.5f;

    /// <summary>
    /// Side of one grid cell in world units; `Cover` places about `share` chips per cell, and
    /// `CoverShape` derives its pitch from it.
    /// </summary>
    private const float ChipSize = 0.26f;
    /// <summary>
    /// Random offset of each chip, as a fraction of a cell, in either direction.
    /// </summary>
    private const float ChipJitter = 0.3f;
    /// <summary>
    /// Seconds a chip lives after its hold ends, and the gravity factor applied in `Chips`.
    /// </summary>
    private const float ChipLife = 0.6f;
    private const float ChipFall = 0.4f;
    /// <summary>
    /// Per-system particle cap, which also sizes the buffer in `ThrowOff` so that it can read every
    /// live chip.
    /// </summary>
    private const int MaxChips = 48;
    /// <summary>
    /// Added to the body renderer's sorting order so that chips draw over the body.
    /// </summary>
    private const int ChipOrder = 3;

    // ----- the spear set: one bone -----------------------------------------

    public readonly static Prop.Spec Spear = new()
    {
        Name = "Bone",
        Prefab = "Hunter_Queen_ground_spear_set",
        Files =
        [
            "localpoolprefabs_assets_areaantareamemory",
            "animations_assets_areaantareamemory",
            "textures_assets_areaantareamemory",
            "materials_assets_areacradleareacrawlareamossshared_",
            "sfxstatic_assets_areaant_",
        ],
        Child = "Hunter_Queen_ground_spear_single",
        Clip = "Hunter_Queen_Ground_Spear_Single",
        BreakAt = 0.8333f,
        Length = 1.7333f,
        ScaleParticles = false,
        FloorDust = "Particle_rocks_bg",
        BoneChips = "Particle_rocks_break",
        Tip = 4.82f,
    };

    public readonly static string[] Drawings =
    [
        "HQ_ground_spear0003",
        "HQ_ground_spear0004",
    ];

    /// <summary>Where the spear's point is from the hand, leaning by `lean` degrees.</summary>
    public static Vector2 PointFrom(float lean, bool faceRight, float scale)
    {
        // Facing right flips both the lean's sign and the side offset, so the two facings mirror
        // each other; (side, up) is then rotated by `turn`. Example at scale 1 with no lean:
        // facing left gives (-0.16, 5.1), and facing right gives (0.16, 5.1).
        var turn = (faceRight ? -lean : lean) * Mathf.Deg2Rad;
        var side = PointSide * scale * (faceRight ? -1f : 1f);
        var up = PointUp * scale;
        // Standard 2D rotation; at lean 90 facing left, (-0.16, 5.1) becomes (-5.1, -0.16).
        return new(side * Mathf.Cos(turn) - up * Mathf.Sin(turn), side * Mathf.Sin(turn) + up * Mathf.Cos(turn));
    }

    /// <summary>A bone raised under the hand, sunk into the floor by as much as it would stand above the hand.</summary>
    public static Prop RideBone(GameObject owner, Vector2 hand, bool facingRight, float floor, float scale, int damage,
        float standAt, float lead, string name, string riseBeat)
    {
        // The spear faces the opposite way to the hand's owner, so its point is measured with the
        // facing flipped.
        var point = PointFrom(0f, !facingRight, scale);
        // Example at scale 1 with the hand 3 above the floor: sunk = 5.1 - 3 = 2.1, and the base
        // at floor - 2.1 puts the point at floor + 3. If the hand is more than 5.1 up, sunk is 0
        // and the point stays below the hand.
        var sunk = Mathf.Max(0f, point.y - (hand.y - floor));
        // Shifts the base so that the point's x lands on the hand.
        var x = hand.x - point.x;
        return Prop.Raise(Spear.With(spec =>
        {
            spec.Name = name;
            spec.Scale = scale;
            spec.Damage = damage;
            spec.StandAt = standAt;
            // The spear starts rising `lead` seconds before it is meant to stand.
            spec.RiseFrom = standAt - lead;
            spec.RiseSound = RiseSound;
            spec.RiseBeat = riseBeat;
            spec.Sharp = true;
        }), x, floor - sunk, owner, !facingRight, sunk);
    }

    /// <summary>Asks for the set and its sounds ahead of the fight.</summary>
    public static void Want()
    {
        // The set itself, then each sound from its own asset bundle.
        Prop.Want(Spear);
        Borrow.Ask<AudioClip>(RiseSound, "sfxstatic_assets_areaantareamemory");
        Borrow.Ask<AudioClip>(MarkSound, "sfxstatic_assets_areabone");
        Borrow.Ask<AudioClip>(Call, "sfxstatic_assets_areaant");
        Borrow.Ask<AudioClip>(BreakSound, "sfxstatic_assets_areaantareamemory");
    }

    /// <summary>
    /// A spear set for the arena: the game's own, facing the given way and without its camera-shake events.
    /// </summary>
    public static GameObject SpearSet(float x, float scaleSign)
    {
        // Returns null when the pool hands back nothing.
        var spearSet = Pool.Spawn(Spear.Prefab, new(x, SetY, 0.002f));
        if (spearSet is null) return null;
        var s = spearSet.transform.localScale;
        // Only the sign of `scaleSign` is used, and the set's own x size is kept; `Mathf.Sign(0)`
        // is 1, so zero faces the same way as positive.
        spearSet.transform.localScale = new(Mathf.Abs(s.x) * Mathf.Sign(scaleSign), s.y, s.z);
        // Components are matched by type name, inactive children included, and destroyed
        // immediately so that none runs on the spawned set.
        foreach (var component in spearSet.GetComponentsInChildren<Component>(true))
            if (component != null && component.GetType().Name == ShakeEvents) UnityEngine.Object.DestroyImmediate(component);
        return spearSet;
    }

    /// <summary>The spear's own sorting layer and order. Null if it isn't loaded.</summary>
    public static (string layer, int order) SpearSorting()
    {
        // Tries `Borrow` first and falls back to the pool.
        var prefab = Borrow.Get<GameObject>(Spear.Prefab) ?? Pool.Find(Spear.Prefab);
        var sprite = (prefab != null ? prefab.transform.Find(Spear.Child) : null)
            ?.GetComponentInChildren<SpriteRenderer>(true);
        // Gives (null, 0) when the prefab or its renderer is absent.
        return sprite != null ? (sprite.sortingLayerName, sprite.sortingOrder) : (null, 0);
    }

    /// <summary>The spear's hit box on the prefab. Null if it isn't loaded.</summary>
    public static GameObject SpearDamager()
    {
        var prefab = Borrow.Get<GameObject>(Spear.Prefab) ?? Pool.Find(Spear.Prefab);
        // The hit box sits at `Child/spear/damager` inside the prefab.
        var damager = prefab != null ? prefab.transform.Find(Spear.Child + "/spear/damager") : null;
        return damager is null ? null : damager.gameObject;
    }

    // ----- debris off the floor --------------------------------------------

    /// <summary>
    /// The body's own ambush dust and rocks as an inactive template. Null if the body has neither.
    /// </summary>
    public static GameObject MarkDust(GameObject body)
    {
        // The template stays inactive, so nothing under it runs until `Play` activates a copy.
        var template = new GameObject("Bone Mark (template)");
        template.SetActive(false);
        template.transform.SetParent(body.transform, false);
        var kept = 0;
        // Each effect is optional; a body may have either one, both or neither.
        foreach (var name in new[] { "Pt AmbushDust", "Pt AmbushRock" })
        {
            var motes = body.transform.Find(name);
            if (motes == null) continue;
            var copy = UnityEngine.Object.Instantiate(motes.gameObject, template.transform);
            copy.name = name;
            // Only components on the copy's root object are stripped, not those on its children.
            foreach (var part in copy.GetComponents<Component>())
                if (part != null && part.GetType().Name is "KeepWorldScalePositive" or "SetParticleScale")
                    UnityEngine.Object.DestroyImmediate(part);
            copy.transform.localPosition = Vector3.zero;
            // The x scale is reset to 1 so that `Play`'s signed scale alone sets the facing; the y
            // scale keeps the source's.
            copy.transform.localScale = new(1f, motes.localScale.y, 1f);
            // The dust is made smaller, shorter-lived and slower.
            if (name == "Pt AmbushDust") foreach (var smoke in copy.GetComponentsInChildren<ParticleSystem>(true))
            {
                var main = smoke.main;
                main.startSizeMultiplier *= DustSize;
                main.startLifetimeMultiplier *= DustLife;
                // The dust's start speed is halved as well.
                main.startSpeedMultiplier *= 0.5f;
            }
            kept++;
        }
        // The empty template is destroyed when neither effect was found.
        if (kept > 0) return template;
        UnityEngine.Object.Destroy(template);
        return null;
    }

    /// <summary>
    /// The spear's rock particles as an inactive template, emitted only by `Cover` and `CoverShape`.
    /// </summary>
    public static GameObject Chips(GameObject body)
    {
        var prefab = Borrow.Get<GameObject>(Spear.Prefab) ?? Pool.Find(Spear.Prefab);
        // The chips come from the `Particle_rocks_bg` object under the spear's `Child`.
        var chips = prefab != null ? prefab.transform.Find(Spear.Child + "/Particle_rocks_bg") : null;
        if (chips == null) return null;
        var template = new GameObject("Bone Chips (template)");
        template.SetActive(false);
        template.transform.SetParent(body.transform, false);
        var copy = UnityEngine.Object.Instantiate(chips.gameObject, template.transform);
        copy.name = "Particle_rocks_bg";
        // The copy is left active, so it runs as soon as an instance of the template is activated.
        copy.SetActive(true);
        copy.transform.localPosition = Vector3.zero;
        copy.transform.localRotation = Quaternion.identity;
        copy.transform.localScale = Vector3.one;
        foreach (var chip in copy.GetComponentsInChildren<ParticleSystem>(true))
        {
            chip.transform.localPosition = Vector3.zero;
            var main = chip.main;
            // Matches the buffer in `ThrowOff`, so no live chip is missed when velocities are
            // rewritten.
            main.maxParticles = MaxChips;
            main.gravityModifierMultiplier *= ChipFall;
            var emit = chip.emission; emit.enabled = false; // `Cover` emits the grid itself
            // Every module that would move a chip is turned off, so chips stay where `Cover` puts
            // them until `ThrowOff` sets their velocity.
            var chipV = chip.velocityOverLifetime; chipV.enabled = false;
            var push = chip.forceOverLifetime; push.enabled = false;
            var noise = chip.noise; noise.enabled = false;
            var carries = chip.inheritVelocity; carries.enabled = false;
            // The renderer's layer and order are taken from the body; without a body renderer the
            // chips keep the prefab's sorting.
            var host = body.GetComponent<Renderer>();
            if (host is not null)
            {
                var renderer = chip.GetComponent<ParticleSystemRenderer>();
                if (renderer is not null)
                { renderer.sortingLayerID = host.sortingLayerID; renderer.sortingOrder = host.sortingOrder + ChipOrder; }
            }
        }
        return template;
    }

    /// <summary>
    /// Covers a rectangle of `size` around `centre` with chips on a jittered grid, holds them still for `hold` seconds
    /// and then throws them off.
    /// </summary>
    public static void Cover(GameObject template, Vector3 centre, Vector2 size, float share, float hold, float outward, float up)
    {
        if (template == null) return;
        var cover = UnityEngine.Object.Instantiate(template);
        cover.name = "Bone Chips";
        cover.transform.position = centre;
        cover.SetActive(true);
        var chips = cover.GetComponentsInChildren<ParticleSystem>(true);
        if (chips.Length == 0) { UnityEngine.Object.Destroy(cover); return; }
        // Example: a 2 by 1 area at share 0.5 gives 0.5 × 2 / 0.0676 ≈ 14.8, so 15 chips, clamped
        // to between 1 and 48 per system.
        var budget = Mathf.Clamp(Mathf.RoundToInt(share * size.x * size.y / (ChipSize * ChipSize)), 1, MaxChips * chips.Length);
        // Columns are chosen so that the cells come out near square: sqrt(15 × 2 / 1) ≈ 5.5, so 5
        // across, and 15 / 5 gives 3 rows, making cells 0.4 by 0.33.
        var across = Mathf.Max(1, Mathf.RoundToInt(Mathf.Sqrt(budget * size.x / Mathf.Max(0.01f, size.y))));
        var rows = Mathf.CeilToInt((float)budget / across);
        var spread = size.x / across; var lift = size.y / rows;
        foreach (var chip in chips) chip.Play(); // a stopped system emits nothing on `Emit`
        for (var i = 0; i < budget; i++)
        {
            // Chips are dealt round-robin across the systems.
            var chip = chips[i % chips.Length];
            // Cell centre plus jitter, as an offset from `centre`; row i / across fills left to
            // right, then upward.
            var at = new Vector3(
                -size.x / 2f + spread * (i % across + 0.5f + UnityEngine.Random.Range(-ChipJitter, ChipJitter)),
                -size.y / 2f + lift * (i / across + 0.5f + UnityEngine.Random.Range(-ChipJitter, ChipJitter)), 0f);
            chip.Emit(new ParticleSystem.EmitParams
            {
                position = chip.main.simulationSpace == ParticleSystemSimulationSpace.World ? centre + at : at,
                applyShapeToPosition = false,
                velocity = Vector3.zero, // and rests until `ThrowOff`
                startLifetime = hold + ChipLife, rotation = UnityEngine.Random.Range(0f, 360f)
            }, 1);
        }
        Runner.Run(ThrowOff(chips, centre, hold, outward, up));
        // One second of margin past the longest chip lifetime.
        UnityEngine.Object.Destroy(cover, hold + ChipLife + 1f);
    }

    /// <summary>Like `Cover`, but over any silhouette of `body`, on a grid sized to the body's scale.</summary>
    public static void CoverShape(GameObject template, Transform body, Silhouette shape, Vector3 centre, float share, float hold, float outward, float up)
    {
        if (template == null) return;
        var cover = UnityEngine.Object.Instantiate(template);
        cover.name = "Bone Chips";
        cover.transform.position = centre;
        cover.SetActive(true);
        var chips = cover.GetComponentsInChildren<ParticleSystem>(true);
        if (chips.Length == 0) { UnityEngine.Object.Destroy(cover); return; }
        foreach (var chip in chips) chip.Play();
        // The grid step in the body's local space, so the pitch in the world is the same whatever its scale.
        var lossy = body.lossyScale;
        // Pitch = ChipSize / sqrt(share), so the density matches `Cover`; share 0.25 gives 0.52,
        // and share is floored at 0.05.
        var pitch = ChipSize / Mathf.Sqrt(Mathf.Max(0.05f, share));
        // Dividing by the world scale turns the pitch into local units; a lossy x of 2 halves the
        // step to 0.26 for a 0.52 pitch.
        var stepX = pitch / Mathf.Max(0.01f, Mathf.Abs(lossy.x));
        var stepY = pitch / Mathf.Max(0.01f, Mathf.Abs(lossy.y));
        var sent = 0;
        var cap = MaxChips * chips.Length;
        // Scans the silhouette's bounds row by row and stops once every system is at its cap.
        for (var y = shape.Min.y + stepY * 0.5f; y < shape.Max.y && sent < cap; y += stepY)
            for (var x = shape.Min.x + stepX * 0.5f; x < shape.Max.x && sent < cap; x += stepX)
            {
                var at = new Vector2(x + stepX * UnityEngine.Random.Range(-ChipJitter, ChipJitter), y + stepY * UnityEngine.Random.Range(-ChipJitter, ChipJitter));
                // Jittered points outside the silhouette emit nothing and don't count toward the
                // cap.
                if (!shape.Inside(at)) continue;
                var chip = chips[sent++ % chips.Length];
                var world = body.TransformPoint(at);
                chip.Emit(new ParticleSystem.EmitParams
                {
                    position = chip.main.simulationSpace == ParticleSystemSimulationSpace.World
                        ? new Vector3(world.x, world.y, centre.z) : new(world.x - centre.x, world.y - centre.y, 0f),
                    applyShapeToPosition = false, velocity = Vector3.zero,
                    startLifetime = hold + ChipLife, rotation = UnityEngine.Random.Range(0f, 360f)
                }, 1);
            }
        Runner.Run(ThrowOff(chips, centre, hold, outward, up));
        UnityEngine.Object.Destroy(cover, hold + ChipLife + 1f);
    }

    /// <summary>
    /// Holds every chip still for `hold` seconds, then throws each away from `centre` with a little randomness and a lift
    /// upward.
    /// </summary>
    private static IEnumerator ThrowOff(ParticleSystem[] systems, Vector3 centre, float hold, float outward, float up)
    {
        // Sized to the per-system cap that `Chips` sets.
        var chips = new ParticleSystem.Particle[MaxChips];
        // Gravity still acts during the hold, so velocities are zeroed every frame to keep the
        // chips near rest.
        for (var t = 0f; t < hold; t += Time.deltaTime)
        {
            foreach (var p in systems)
            {
                // A system may already be destroyed along with its cover.
                if (p == null) continue;
                var held = p.GetParticles(chips);
                for (var i = 0; i < held; i++) chips[i].velocity = Vector3.zero;
                p.SetParticles(chips, held);
            }
            yield return null;
        }
        foreach (var p in systems)
        {
            if (p == null) continue;
            var world = p.main.simulationSpace == ParticleSystemSimulationSpace.World;
            var live = p.GetParticles(chips);
            for (var i = 0; i < live; i++)
            {
                // Offset from `centre` in world space, flattened onto the plane.
                var at = (world ? chips[i].position : p.transform.TransformPoint(chips[i].position)) - centre;
                at.z = 0f;
                // A chip exactly at `centre` is sent straight up. Example: a chip 1 right with
                // outward 4 and up 2 gets about (2.8 to 5.2, 1.6 to 2.4).
                var away = (at.sqrMagnitude > 0.0001f ? at.normalized : Vector3.up) * outward * UnityEngine.Random.Range(0.7f, 1.3f)
                    + Vector3.up * up * UnityEngine.Random.Range(0.8f, 1.2f);
                // Local-space systems need the velocity turned back into their own space.
                chips[i].velocity = world ? away : p.transform.InverseTransformVector(away);
            }
            p.SetParticles(chips, live);
        }
    }

    // ----- pieces of Karmelita's own ---------------------------------------

    /// <summary>A copy of one of Karmelita's own emitters, ready to be let off at a bone.</summary>
    public static GameObject Hers(GameObject body, string path)
    {
        var her = World.Room.Her();
        var source = her != null ? her.transform.Find(path) : null;
        // Logs a warning and returns null if she or the path is missing.
        if (her == null || source == null)
        { BonemasterPlugin.Log.LogWarning($"bones: Karmelita's {path} is not in the room; that effect is off"); return null; }
        var template = new GameObject(source.name + " (template)");
        template.SetActive(false);
        template.transform.SetParent(body.transform, false);
        var copy = UnityEngine.Object.Instantiate(source.gameObject, template.transform);
        copy.name = source.name;
        copy.SetActive(true);
        var scale = her.transform.lossyScale;
        copy.transform.localPosition = Vector3.zero;
        copy.transform.localRotation = source.localRotation;
        // Multiplies by her absolute world scale, so the copy matches her size while `Play`
        // decides the facing.
        copy.transform.localScale = Vector3.Scale(source.localScale, new(Mathf.Abs(scale.x), Mathf.Abs(scale.y), 1f));
        return template;
    }

    /// <summary>A copy of one of her hit boxes, without its colliders and children, dealing no damage of its own.</summary>
    public static GameObject HerHitbox(GameObject body, string path, string name)
    {
        var her = World.Room.Her();
        var source = her != null ? her.transform.Find(path) : null;
        if (her == null || source == null) return null;
        // An inactive holder keeps the copy from waking while it is altered.
        var holder = new GameObject(name + " (holder)");
        holder.SetActive(false);
        holder.transform.SetParent(body.transform, false);
        var copy = UnityEngine.Object.Instantiate(source.gameObject, holder.transform);
        copy.name = name;
        // Colliders go immediately; children are destroyed at the end of the frame.
        foreach (var area in copy.GetComponents<Collider2D>())
            UnityEngine.Object.DestroyImmediate(area);
        foreach (Transform child in copy.transform) UnityEngine.Object.Destroy(child.gameObject);
        var dealt = copy.GetComponent<DamageHero>();
        // It deals no damage but can still clash.
        if (dealt is not null) { dealt.damageDealt = 0; dealt.canClashTink = true; }
        // Switched off before it moves out from the inactive holder, so it stays off under the
        // body.
        copy.SetActive(false);
        copy.transform.SetParent(body.transform, false);
        // The holder is empty by now and no longer needed.
        UnityEngine.Object.Destroy(holder);
        return copy;
    }

    // ----- one burst of it -------------------------------------------------

    /// <summary>One copy of a template at a place, turn, scale and facing, destroyed after `life` seconds.</summary>
    public static GameObject Play(GameObject template, Vector3 at, bool faceRight, float scale,
        float life, int emit = 0, float density = 1f, float turn = 0f, float lead = 0f)
    {
        if (template == null) return null;
        var copy = UnityEngine.Object.Instantiate(template);
        copy.name = template.name.Replace(" (template)", "");
        copy.transform.position = at;
        copy.transform.rotation = Quaternion.Euler(0, 0, turn);
        // Facing right mirrors the copy through a negative x scale.
        copy.transform.localScale = new(faceRight ? -scale : scale, scale, 1);
        copy.SetActive(true);
        foreach (var animator in copy.GetComponentsInChildren<Animator>(true))
        {
            // Resets each animator before any seek.
            animator.Rebind();
            // Starts the animation `lead` seconds in.
            if (lead > 0f)
            {
                var state = animator.GetCurrentAnimatorStateInfo(0);
                // Normalized time is `lead` / length; a lead of 0.2 on a 0.8-second state starts
                // it at 0.25.
                animator.Play(state.fullPathHash, 0, Mathf.Clamp01(lead / Mathf.Max(0.01f, state.length)));
            }
            // Applies the pose in this frame rather than the next.
            animator.Update(0f);
        }
        foreach (var spray in copy.GetComponentsInChildren<ParticleSystem>(true))
            if (emit > 0) { spray.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear); spray.Emit(emit); }
            else
            {
                if (density != 1f)
                {
                    var emission = spray.emission; emission.rateOverTimeMultiplier *= density;
                    var main = spray.main; main.maxParticles = Mathf.CeilToInt(main.maxParticles * density);
                }
                spray.Play();
            }
        UnityEngine.Object.Destroy(copy, life);
        return copy;
    }

    /// <summary>A burst of a template's particles at a place, its rate and burst counts scaled by `density`.</summary>
    public static void Burst(GameObject template, Vector3 at, float seconds, float density, float lead = 0f)
    {
        if (template == null) return;
        var copy = UnityEngine.Object.Instantiate(template);
        copy.name = "Bone Burst";
        copy.transform.position = at;
        copy.SetActive(true);
        var all = copy.GetComponentsInChildren<ParticleSystem>(true);
        foreach (var spray in all)
        {
            var emission = spray.emission;
            emission.rateOverTimeMultiplier *= density;
            for (var i = 0; i < emission.burstCount; i++)
            {
                var burst = emission.GetBurst(i);
                // Each burst's count becomes its constant times `density`, so 10 at 0.5 gives 5.
                burst.count = new(burst.count.constant * density);
                emission.SetBurst(i, burst);
            }
            // Starts the systems `lead` seconds in.
            if (lead > 0f) spray.Simulate(lead, false, true);
            spray.Play();
        }
        // Emission stops after `seconds`; the copy is destroyed 3 seconds later.
        Runner.Run(StopAfter(all, seconds));
        UnityEngine.Object.Destroy(copy, seconds + 3f);
    }

    /// <summary>Waits the given seconds, then stops the systems and clears their particles.</summary>
    private static IEnumerator StopAfter(ParticleSystem[] systems, float seconds)
    {
        yield return new WaitForSeconds(seconds);
        foreach (var system in systems)
            if (system != null) system.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
    }
}
