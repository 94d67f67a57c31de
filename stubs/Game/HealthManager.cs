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
}
