/*
 * Stand-in for the game's own types: HitInstance — what one hit carries: its kind, direction,
 * damage and stun.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>One hit, as HealthManager.Hit and IHitResponder.Hit take it.</summary>
public struct HitInstance
{
    /// <summary>The kind of attack.</summary>
    public AttackTypes AttackType;
    /// <summary>The direction the hit travels, in degrees (0 right, 90 up).</summary>
    public float Direction;
    /// <summary>The damage before the multiplier.</summary>
    public int DamageDealt;
    /// <summary>The factor on DamageDealt.</summary>
    public float Multiplier;
    /// <summary>The stun the hit puts in.</summary>
    public float StunDamage;
}
