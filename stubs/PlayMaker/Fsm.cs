/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.Fsm.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker
{
    public class Fsm
    {
        public FsmState GetState(string stateName) => default;
        public FsmState[] States { get; set; }
        public FsmTransition[] GlobalTransitions { get; set; }
        public void Event(FsmEvent fsmEvent) {  }
        public bool HandleFixedUpdate { get; set; }
        public string StartState { get; set; }
    }
}
