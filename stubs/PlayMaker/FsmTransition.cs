/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.FsmTransition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker
{
    public class FsmTransition
    {
        public string EventName { get; set; }
        public string ToState { get; set; }
        public FsmEvent FsmEvent { get; set; }
    }
}
