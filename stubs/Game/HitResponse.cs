/*
 * Stand-in for the game's own types: HitResponse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class HitResponse : MonoBehaviour, IHitResponder
{
    public IHitResponder.HitResponse Hit(HitInstance damageInstance) => default;
}
