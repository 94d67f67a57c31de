/*
 * Stand-in for the game's own types: SpriteFlash — a sprite's flashes and its extra colour mix.
 * Nothing is drawn here, so the flashes change nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>A sprite's flashes, called by preset name.</summary>
public class SpriteFlash : MonoBehaviour
{
    /// <summary>How much of ExtraMixColor is mixed in.</summary>
    public float ExtraMixAmount { get; set; }
    /// <summary>The colour mixed in.</summary>
    public Color ExtraMixColor { get; set; }
    /// <summary>The boss's final-hit flash; nothing is drawn here.</summary>
    public void FlashBossFinalHit() {  }
    /// <summary>Stops a repeating flash; nothing is drawn here.</summary>
    public void CancelRepeatingFlash() {  }
    /// <summary>The focus-heal flash; nothing is drawn here.</summary>
    public void flashFocusHeal() {  }
    /// <summary>A quick white flash; nothing is drawn here.</summary>
    public void flashWhiteQuick() {  }
}
