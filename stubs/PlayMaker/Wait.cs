/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.Actions.Wait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker.Actions
{
    public class Wait : FsmStateAction
    {
        public FsmFloat time;
        public Wait() {  }
        public FsmEvent finishEvent;
    }
}
