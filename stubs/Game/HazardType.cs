/*
 * Stand-in for the game's own types: GlobalEnums.HazardType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace GlobalEnums
{
    public enum HazardType
    {
        NORMAL,
    }
}
