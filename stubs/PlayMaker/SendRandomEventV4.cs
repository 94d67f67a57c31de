/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.Actions.SendRandomEventV4.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker.Actions
{
    public class SendRandomEventV4 : FsmStateAction
    {
        public FsmFloat[] weights;
        public FsmInt[] missedMax;
        public FsmEvent[] events;
        public FsmInt[] eventMax;
        public SendRandomEventV4() {  }
        public FsmBool activeBool;
    }
}
