/*
 * Stand-in for the game's own types: BattleWave — one wave of a battle; started, it wakes its
 * enemies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
/// <summary>A wave of enemies: the children of its object.</summary>
public class BattleWave : MonoBehaviour
{
    /// <summary>Starts the wave: where activateEnemiesOnStart is set, each child enemy goes active.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void WaveStarted()
    {
        if (!activateEnemiesOnStart) return;
        foreach (Transform enemy in transform) enemy.gameObject.SetActive(true);
    }
    /// <summary>Whether starting the wave wakes its enemies.</summary>
    public bool activateEnemiesOnStart;
    /// <summary>How many enemies may remain for the wave to end; held only.</summary>
    public int remainingEnemyToEnd;
    /// <summary>The delay before the wave starts; held only.</summary>
    public float startDelay;
}
