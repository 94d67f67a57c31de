/*
 * Stand-in for the game's own types: HeroController — the hero, kept across scenes: its states,
 * whether it takes input, and a refill of the record's health.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>The hero; the live one is instance.</summary>
public class HeroController : MonoBehaviour
{
    /// <summary>The live hero, set by its Awake.</summary>
    public static HeroController instance { get; set; }
    /// <summary>The hero's state flags.</summary>
    public HeroControllerStates cState = new HeroControllerStates();
    /// <summary>Takes control from the player: input is no longer accepted.</summary>
    public void RelinquishControl()
    {
        controlReqlinquished = true;
        acceptingInput = false;
    }
    /// <summary>Set while control is taken from the player.</summary>
    public bool controlReqlinquished;
    /// <summary>Lock states are not modelled here.</summary>
    public void AddLockStates(HeroLockStates lockStates) {  }
    /// <summary>Effects are not modelled here.</summary>
    public void ClearEffects() {  }
    /// <summary>Fills the current record's health to its maximum.</summary>
    public void RefillHealthToMax()
    {
        if (PlayerData.instance != null) PlayerData.instance.health = PlayerData.instance.CurrentMaxHealth;
    }
    /// <summary>Gives control back to the player.</summary>
    public void RegainControl()
    {
        controlReqlinquished = false;
        acceptingInput = true;
    }
    /// <summary>Lock states are not modelled here.</summary>
    public void RemoveLockStates(HeroLockStates lockStates) {  }
    /// <summary>Lock states are not modelled here.</summary>
    public void RemoveUnlockRequest(HeroLockStates lockStates) {  }
    /// <summary>Animation is not modelled here.</summary>
    public void StartAnimationControl() {  }
    /// <summary>Whether the player's input moves the hero.</summary>
    public bool acceptingInput = true;

    /// <summary>Becomes instance, kept across scene loads.</summary>
    private void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }
}
