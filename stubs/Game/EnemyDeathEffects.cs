/*
 * Stand-in for the game's own types: EnemyDeathEffects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class EnemyDeathEffects : MonoBehaviour
{
    public event Action<GameObject> CorpseEmitted;
}
