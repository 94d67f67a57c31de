/*
 * Stages his body in the arena. Spawn copies the shelved hunter under an inactive holder, names
 * the copy "Bonemaster" (the name his machine's builder and the stun count answer to), puts
 * it straight under the arena's wave and stands it on the floor at the arena's place for him. The
 * copy carries the hunter's HealthManager, "Control" machine and death effects. Before it wakes,
 * the player's settings are put on it: his health, his blade's damage, the needle's damage by
 * level, his shade and his sharp drawings. This is the only place those settings are read.
 */
using System;
using System.Globalization;
using BossKit.Fight;
using BossKit.World;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Bonemaster.Boss;

/// <summary>His body, made from the hunter's.</summary>
internal static class Body
{
    /// <summary>The name he goes by in the scene.</summary>
    private const string Name = "Bonemaster";

    /// <summary>The shelf's key for the hunter he is made from.</summary>
    private const string Source = "Bone Hunter";

    /// <summary>The hunter's rooms: the shelf takes him from the first of these it finds him in.</summary>
    public static readonly string[] SourceRooms = ["Ant_04", "Ant_05b", "Ant_09"];

    /// <summary>
    /// Puts him in the arena, ready to fight, with the player's settings. Throws when the shelf has
    /// no hunter or the hunter lacks his health or his machine, so the room keeps its resident.
    /// </summary>
    public static void Spawn(Arena a)
    {
        var source = Shelf.Get(Source) ?? throw new InvalidOperationException($"no {Source} on the shelf");
        // Made under an inactive holder, so nothing on the copy wakes before it is set up.
        var holder = new GameObject(Name + " (setting up)");
        holder.SetActive(false);
        var him = Object.Instantiate(source, holder.transform);
        him.name = Name;
        var health = him.GetComponent<HealthManager>();
        if (health == null || PlayMakerFSM.FindFsmOnGameObject(him, "Control") == null)
        {
            Object.Destroy(holder);
            throw new InvalidOperationException($"the {Source} has no HealthManager or no Control machine");
        }

        // His feet, the bottom of his box, on the floor: a box 4.4 high centred on his pivot
        // stands him 2.2 above it.
        var box = him.GetComponent<BoxCollider2D>();
        var below = box != null ? (box.size.y / 2f - box.offset.y) * Mathf.Abs(him.transform.localScale.y) : 0f;
        him.transform.position = new Vector3(a.PlaceX, a.PlaceFloor + below, him.transform.position.z);

        health.hp = Settings.Health.Value;
        Needle(health);
        // His blade is every hurting part of him below his body; touching his body takes one mask.
        foreach (var hurt in him.GetComponentsInChildren<DamageHero>(true))
            hurt.damageDealt = hurt.gameObject == him ? 1 : Settings.BladeDamage.Value;

        Shade.Apply(him, Settings.Shade.Value, Settings.Sharp.Value);
        if (Settings.Sharp.Value) him.AddComponent<SharpDrawing>();
        // Out of the holder and awake, where the room looks for him.
        him.transform.SetParent(a.Wave, true);
        Object.Destroy(holder);
        him.SetActive(true);
    }

    /// <summary>
    /// The needle's damage to him by needle level, from the five factors of NeedleDamageByLevel;
    /// a factor that is missing or not a number leaves the game's own for that level.
    /// </summary>
    private static void Needle(HealthManager health)
    {
        var factors = (Settings.NeedleScale.Value ?? "").Split(',');
        var scaling = health.damageScaling;
        scaling.Level1Mult = Factor(0, scaling.Level1Mult);
        scaling.Level2Mult = Factor(1, scaling.Level2Mult);
        scaling.Level3Mult = Factor(2, scaling.Level3Mult);
        scaling.Level4Mult = Factor(3, scaling.Level4Mult);
        scaling.Level5Mult = Factor(4, scaling.Level5Mult);

        float Factor(int level, float stock) =>
            level < factors.Length && float.TryParse(factors[level].Trim(), NumberStyles.Float,
                CultureInfo.InvariantCulture, out var f) ? f : stock;
    }
}
