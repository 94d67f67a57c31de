/*
 * Stand-in for the game's own types: CorpseRegularEffectsProfile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class CorpseRegularEffectsProfile : ScriptableObject
{
}
