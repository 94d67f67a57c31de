/*
 * Stand-in for the game's own types: IHitResponder — a thing that answers a hit, and the answer it
 * gives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>Something that can be hit and says whether it took the hit.</summary>
public interface IHitResponder
{
    /// <summary>Answers a hit.</summary>
    IHitResponder.HitResponse Hit(HitInstance damageInstance);
    /// <summary>The answer to a hit, made from a Response.</summary>
    public struct HitResponse
    {
        private Response response;
        /// <summary>The answer that is this response.</summary>
        public static implicit operator IHitResponder.HitResponse(IHitResponder.Response r) => new HitResponse { response = r };
        /// <summary>Equal when both carry the same response.</summary>
        public static bool operator ==(IHitResponder.HitResponse a, IHitResponder.HitResponse b) => a.response == b.response;
        /// <summary>Unequal when they carry different responses.</summary>
        public static bool operator !=(IHitResponder.HitResponse a, IHitResponder.HitResponse b) => a.response != b.response;
    }
    /// <summary>How a hit was taken: None when it was not.</summary>
    public enum Response
    {
        None,
        GenericHit,
    }
}
