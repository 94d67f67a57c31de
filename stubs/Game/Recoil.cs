/*
 * Stand-in for the game's own types: Recoil — how far a hit knocks an enemy back. Its stock speed
 * lies in a private field, which SetRecoilSpeed overwrites.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class Recoil : MonoBehaviour
{
    private float recoilSpeedBase = 15f;
    public void SetRecoilSpeed(float newSpeed) { recoilSpeedBase = newSpeed; }
}
