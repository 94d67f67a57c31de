/*
 * Stand-in for the game's own types: IHitResponder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public interface IHitResponder
{
    IHitResponder.HitResponse Hit(HitInstance damageInstance);
    public struct HitResponse
    {
        public static implicit operator IHitResponder.HitResponse(IHitResponder.Response r) => default;
        public static bool operator ==(IHitResponder.HitResponse a, IHitResponder.HitResponse b) => default;
        public static bool operator !=(IHitResponder.HitResponse a, IHitResponder.HitResponse b) => default;
    }
    public enum Response
    {
        None,
    }
}
