/*
 * Stand-in for the BepInEx loader: BepInEx.Configuration.AcceptableValueBase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
    }
}
