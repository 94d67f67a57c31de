/*
 * Stand-in for the game's own types: HeroController.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class HeroController : MonoBehaviour
{
    public static HeroController instance { get; set; }
    public HeroControllerStates cState;
    public void RelinquishControl() {  }
    public bool controlReqlinquished;
    public void AddLockStates(HeroLockStates lockStates) {  }
    public void ClearEffects() {  }
    public void RefillHealthToMax() {  }
    public void RegainControl() {  }
    public void RemoveLockStates(HeroLockStates lockStates) {  }
    public void RemoveUnlockRequest(HeroLockStates lockStates) {  }
    public void StartAnimationControl() {  }
    public bool acceptingInput;
}
