/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.Actions.RayCast2dV2 —
 * holds the fields the plug-in reads and writes; it does nothing when its state runs and never finishes.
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
