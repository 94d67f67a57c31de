/*
 * Lets the base response judge each hit first, and hands only the hits it accepts to the linked
 * Prop.
 */
namespace BossKit.Fight
{
    // Hands a hit on a Prop's hit taker on to the Prop, which counts it and may break.
    internal sealed class PropHit : HitResponse, IHitResponder
    {
        public Prop Prop;

        IHitResponder.HitResponse IHitResponder.Hit(HitInstance hit)
        {
            IHitResponder.HitResponse r = base.Hit(hit);
            if (r == IHitResponder.Response.None || Prop == null) return r;
            Prop.Struck(hit);
            return r;
        }
    }
}
