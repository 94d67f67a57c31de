/*
 * Stand-in for the game's own types: BattleScene — a room's battle: its waves wait inactive until
 * the hero is locked in, then the gates close and the first wave starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
/// <summary>A room's battle: gates, waves of enemies, and the flag it sets when won.</summary>
public class BattleScene : MonoBehaviour
{
    /// <summary>The waves, in order.</summary>
    public List<BattleWave> waves;
    /// <summary>The gates: active while closed.</summary>
    public GameObject gates;
    /// <summary>The PlayerData bool set when the battle is won.</summary>
    public string setPDBoolOnEnd;

    /// <summary>Sets each wave's object inactive until its start.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        if (waves == null) return;
        foreach (var wave in waves)
            if (wave != null) wave.gameObject.SetActive(false);
    }

    /// <summary>Locks the hero in: the gates close (their object goes active) and the first wave starts.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LockInBattle()
    {
        if (gates != null) gates.SetActive(true);
        if (waves == null || waves.Count == 0 || waves[0] == null) return;
        waves[0].gameObject.SetActive(true);
        waves[0].WaveStarted();
    }

    /// <summary>The music cue the battle starts.</summary>
    public MusicCue musicCueStart;
    /// <summary>Set to skip the slow motion at the battle's end.</summary>
    public bool noEndSlomo;
    /// <summary>The audio snapshot the battle starts.</summary>
    public AudioMixerSnapshot snapshotStart;
}
