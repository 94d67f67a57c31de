/*
 * Stand-in for the game's own types: SpriteFlash.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class SpriteFlash : MonoBehaviour
{
    public float ExtraMixAmount { get; set; }
    public Color ExtraMixColor { get; set; }
    public void FlashBossFinalHit() {  }
    public void CancelRepeatingFlash() {  }
    public void flashFocusHeal() {  }
}
