/*
 * Stand-in for the game's own types: GlobalEnums.HeroLockStates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace GlobalEnums
{
    public enum HeroLockStates
    {
        GravityLocked,
    }
}
