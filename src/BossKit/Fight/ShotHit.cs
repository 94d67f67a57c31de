/*
 * Lets the base response judge each hit first, and forwards only the hits it accepts to the linked
 * Shot, with the direction snapped.
 */
using UnityEngine;

namespace BossKit.Fight
{
    // Hands a hit on a thrown Shot's target on to the Shot. The hit's direction is snapped to one of four sides.
    internal sealed class ShotHit : HitResponse, IHitResponder
    {
        public Shot Shot;

        IHitResponder.HitResponse IHitResponder.Hit(HitInstance hit)
        {
            IHitResponder.HitResponse r = base.Hit(hit);
            if (r == IHitResponder.Response.None || Shot == null) return r;
            float direction = Mathf.Repeat(hit.Direction, 360f);
            // Directions wrap into 0 to 360 first, so -30 becomes 330 and counts as right, and 100
            // counts as up.
            Shot.NeedleHit(direction < 45f || direction >= 315f ? Vector2.right : direction < 135f ? Vector2.up : direction < 225f ? Vector2.left : Vector2.down);
            return r;
        }
    }
}
