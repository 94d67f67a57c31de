/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.Actions.SendRandomEventV3 —
 * holds the fields the plug-in reads and writes; it does nothing when its state runs and never finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker.Actions
{
    public class SendRandomEventV3 : FsmStateAction
    {
        public FsmEvent[] events;
        public FsmInt[] missedMax;
        public FsmFloat[] weights;
    }
}
