/*
 * Stand-in for the game's own types: HealthManager — an enemy's health: a hit takes its damage
 * off hp and hands its stun on, and the enemy dies once hp reaches 0. It tells the object's machines
 * of each hit: "BLOCKED HIT" when it turns one away, "TOOK DAMAGE" when one lands.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
/// <summary>An enemy's health, dealt hits by Hit.</summary>
public class HealthManager : MonoBehaviour
{
    /// <summary>The health left.</summary>
    public int hp;
    /// <summary>Raised once, when a hit brings hp to 0 or below.</summary>
    [field: NonSerialized]
    public event HealthManager.DeathEvent OnDeath;
    /// <summary>While set, hits are turned away whole: no damage and no stun.</summary>
    public bool IsInvincible { get; set; }
    /// <summary>Held only; hits are not told apart by direction here.</summary>
    public int InvincibleFromDirection { get; set; }
    [NonSerialized]
    private bool isDead;

    /// <summary>
    /// Deals a hit: its stun goes to ApplyStunDamage (zero included), then DamageDealt × Multiplier
    /// (rounded) comes off hp. At 0 or below the enemy dies: OnDeath is raised, then its
    /// EnemyDeathEffects emit a corpse. A dead enemy takes nothing; an invincible one takes nothing
    /// and sends "BLOCKED HIT" to its machines; a hit that lands sends them "TOOK DAMAGE".
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hit(HitInstance hitInstance)
    {
        if (isDead) return;
        if (IsInvincible) { FSMUtility.SendEventToGameObject(gameObject, "BLOCKED HIT"); return; }
        ApplyStunDamage(hitInstance.StunDamage);
        hp -= Mathf.RoundToInt(hitInstance.DamageDealt * hitInstance.Multiplier);
        FSMUtility.SendEventToGameObject(gameObject, "TOOK DAMAGE");
        if (hp > 0) return;
        isDead = true;
        OnDeath?.Invoke();
        var effects = GetComponent<EnemyDeathEffects>();
        if (effects != null) effects.EmitCorpse();
    }

    /// <summary>Where a hit's stun is applied; the enemy's stun itself is not modelled here.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ApplyStunDamage(float stunDamage)
    {
    }

    /// <summary>The handler of OnDeath.</summary>
    public delegate void DeathEvent();
    /// <summary>The share of a hit's damage taken at each needle level (a tool's, at its own level).</summary>
    public HealthManager.DamageScalingConfig damageScaling = new HealthManager.DamageScalingConfig();
    /// <summary>One factor on the damage taken for each of the five levels.</summary>
    public class DamageScalingConfig
    {
        public float Level1Mult = 1f, Level2Mult = 1f, Level3Mult = 1f, Level4Mult = 1f, Level5Mult = 1f;
    }
}
