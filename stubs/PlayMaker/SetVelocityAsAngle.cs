/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.Actions.SetVelocityAsAngle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker.Actions
{
    public class SetVelocityAsAngle : FsmStateAction
    {
        public FsmFloat speed;
    }
}
