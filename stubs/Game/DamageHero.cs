/*
 * Stand-in for the game's own types: DamageHero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class DamageHero : MonoBehaviour
{
    public DamageHero.ClashEventsWrapper ClashEvents;
    public int damageDealt;
    public bool canClashTink;
    public UnityEvent OnDamagedHero;
    public bool noTerrainRecoil;
    public bool noTerrainThunk;
    public HazardType hazardType;
    public class ClashEventsWrapper
    {
        public UnityEvent OnClashDown;
        public UnityEvent OnClashLeft;
        public UnityEvent OnClashRight;
        public UnityEvent OnClashUp;
        public ClashEventsWrapper() {  }
    }
}
