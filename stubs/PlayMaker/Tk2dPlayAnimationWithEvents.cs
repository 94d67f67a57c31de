/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.Actions.Tk2dPlayAnimationWithEvents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker.Actions
{
    public class Tk2dPlayAnimationWithEvents : FsmStateAction
    {
        public FsmString clipName;
        public FsmEvent animationCompleteEvent;
    }
}
