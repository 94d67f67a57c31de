/*
 * Stand-in for the game's own types: CorpseRegular — a common corpse and the effects profile it
 * runs on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>A common corpse.</summary>
public class CorpseRegular : Corpse
{
    private CorpseRegularEffectsProfile profile;
}
