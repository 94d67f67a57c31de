/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.Actions.SetVelocityByScale.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker.Actions
{
    public class SetVelocityByScale : FsmStateAction
    {
        public FsmFloat speed;
    }
}
