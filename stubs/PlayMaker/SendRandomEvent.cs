/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.Actions.SendRandomEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker.Actions
{
    public class SendRandomEvent : FsmStateAction
    {
        public FsmEvent[] events;
        public FsmFloat[] weights;
    }
}
