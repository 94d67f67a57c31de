/*
 * Stand-in for the game's own types: EnemyDeathEffectsProfile — what a death spawns: effects,
 * sounds, blood and flung pieces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>A death's effects.</summary>
public class EnemyDeathEffectsProfile : ScriptableObject
{
    private GameObject[] spawnEffectPrefabs;
    private AudioEvent[] deathSounds;
    private GameObject[] blood;
    private GameObject[] spawnFlings;
}
