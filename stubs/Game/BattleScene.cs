/*
 * Stand-in for the game's own types: BattleScene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class BattleScene : MonoBehaviour
{
    public List<BattleWave> waves;
    public GameObject gates;
    public string setPDBoolOnEnd;
    public void Awake() {  }
    public void LockInBattle() {  }
    public MusicCue musicCueStart;
    public bool noEndSlomo;
    public AudioMixerSnapshot snapshotStart;
}
