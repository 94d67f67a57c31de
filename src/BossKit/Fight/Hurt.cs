/*
 * Turns any object into a contact hazard for the hero. Make sets the layer, forces a kinematic
 * body that still reports contacts, adds a DamageHero with the given damage and clash flag, and
 * fills every event field so callers can add listeners without null checks.
 */
using UnityEngine;
using UnityEngine.Events;

namespace BossKit.Fight;

/// <summary>
///     Makes an object hurt the hero on contact: it is put on the enemy-attack layer, given a
///     kinematic body and the game's own DamageHero, with every clash and damage event present.
/// </summary>
internal static class Hurt
{
    public const int Layer = 22;

    public static DamageHero Make(GameObject go, int damage, bool clashes, out Rigidbody2D body)
    {
        go.layer = Layer;
        // An existing body is reused, and whichever body is used is handed back through body.
        body = go.GetComponent<Rigidbody2D>() ?? go.AddComponent<Rigidbody2D>();
        body.bodyType = RigidbodyType2D.Kinematic;
        body.useFullKinematicContacts = true;

        var hurt = go.AddComponent<DamageHero>();
        hurt.damageDealt = damage;
        hurt.hazardType = GlobalEnums.HazardType.NORMAL;
        hurt.canClashTink = clashes;
        hurt.noTerrainThunk = true;
        hurt.noTerrainRecoil = true;

        hurt.ClashEvents ??= new DamageHero.ClashEventsWrapper();
        hurt.ClashEvents.OnClashUp ??= new UnityEvent();
        hurt.ClashEvents.OnClashDown ??= new UnityEvent();
        hurt.ClashEvents.OnClashLeft ??= new UnityEvent();
        hurt.ClashEvents.OnClashRight ??= new UnityEvent();
        hurt.OnDamagedHero ??= new UnityEvent();
        return hurt;
    }
}
