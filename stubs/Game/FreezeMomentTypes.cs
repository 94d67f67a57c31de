/*
 * Stand-in for the game's own types: GlobalEnums.FreezeMomentTypes — the kinds of freeze, by the
 * names the plug-in and its recipes use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace GlobalEnums
{
    /// <summary>A kind of freeze moment.</summary>
    public enum FreezeMomentTypes
    {
        HeroDash,
        Stun,
        rageCocoon,
        QuickFreeze,
    }
}
