/*
 * Stand-in for the game's own types: AttackTypes — the kinds of attack a hit comes from; the plain
 * kind first, so a hit made without one is not heavy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>A kind of attack.</summary>
public enum AttackTypes
{
    Nail,
    Heavy,
}
