/*
 * Stand-in for the game's own types: CorpseRegularEffectsProfile — a common corpse's settings,
 * here how long it stays stunned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>A common corpse's settings.</summary>
public class CorpseRegularEffectsProfile : ScriptableObject
{
    private float stunTime;
}
