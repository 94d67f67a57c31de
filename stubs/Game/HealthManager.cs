/*
 * Stand-in for the game's own types: HealthManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class HealthManager : MonoBehaviour
{
    public int hp;
    public event HealthManager.DeathEvent OnDeath;
    public bool IsInvincible { get; set; }
    public int InvincibleFromDirection { get; set; }
    public void Hit(HitInstance hitInstance) {  }
    public delegate void DeathEvent();
    public HealthManager.DamageScalingConfig damageScaling = new HealthManager.DamageScalingConfig();
    public class DamageScalingConfig
    {
        public float Level1Mult = 1f, Level2Mult = 1f, Level3Mult = 1f, Level4Mult = 1f, Level5Mult = 1f;
    }
}
