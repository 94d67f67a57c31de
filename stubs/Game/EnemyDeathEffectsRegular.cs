/*
 * Stand-in for the game's own types: EnemyDeathEffectsRegular.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class EnemyDeathEffectsRegular : EnemyDeathEffects
{
    public EnemyDeathEffectsProfile Profile { get; set; }
}
