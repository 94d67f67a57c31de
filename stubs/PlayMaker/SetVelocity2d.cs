/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.Actions.SetVelocity2d — on
 * entering, sets the vertical velocity of its object's Rigidbody2D to y (when y is given), then
 * finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker.Actions
{
    /// <summary>Sets the object's body's vertical velocity once.</summary>
    public class SetVelocity2d : FsmStateAction
    {
        public FsmFloat y;

        public override void OnEnter()
        {
            Rigidbody2D body = Owner == null ? null : Owner.GetComponent<Rigidbody2D>();
            if (body != null && y != null)
                body.linearVelocity = new Vector2(body.linearVelocity.x, y.Value);
            Finish();
        }
    }
}
