/*
 * Stand-in for the game's own types: AttackTypes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public enum AttackTypes
{
    Heavy,
}
