/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.FsmState.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker
{
    public class FsmState
    {
        public string Name { get; set; }
        public FsmStateAction[] Actions { get; set; }
        public FsmTransition[] Transitions { get; set; }
    }
}
