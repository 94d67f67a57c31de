/*
 * Stand-in for the game's own types: GlobalEnums.FreezeMomentTypes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace GlobalEnums
{
    public enum FreezeMomentTypes
    {
        HeroDash,
        Stun,
        rageCocoon,
    }
}
