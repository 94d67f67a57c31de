/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.Actions.SetVelocity2d.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker.Actions
{
    public class SetVelocity2d : FsmStateAction
    {
        public FsmFloat y;
    }
}
