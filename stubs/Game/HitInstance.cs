/*
 * Stand-in for the game's own types: HitInstance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public struct HitInstance
{
    public AttackTypes AttackType;
    public float Direction;
}
