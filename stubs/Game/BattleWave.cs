/*
 * Stand-in for the game's own types: BattleWave.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class BattleWave : MonoBehaviour
{
    public void WaveStarted() {  }
    public bool activateEnemiesOnStart;
    public int remainingEnemyToEnd;
    public float startDelay;
}
