/*
 * Stand-in for the game's own types: EnemyDeathEffectsProfile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class EnemyDeathEffectsProfile : ScriptableObject
{
}
