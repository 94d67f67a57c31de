/*
 * Stand-in for the game's own types: HitResponse — a plain responder that takes every hit while
 * it is enabled and its object is active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>A component that takes hits.</summary>
public class HitResponse : MonoBehaviour, IHitResponder
{
    /// <summary>GenericHit while enabled and active in the hierarchy, else None.</summary>
    public IHitResponder.HitResponse Hit(HitInstance damageInstance)
        => enabled && gameObject.activeInHierarchy ? IHitResponder.Response.GenericHit : IHitResponder.Response.None;
}
