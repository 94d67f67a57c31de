/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.Actions.RayCast2dV2.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker.Actions
{
    public class RayCast2dV2 : FsmStateAction
    {
        public FsmFloat distance;
    }
}
