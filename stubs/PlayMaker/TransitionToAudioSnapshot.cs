/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.Actions.TransitionToAudioSnapshot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker.Actions
{
    public class TransitionToAudioSnapshot : FsmStateAction
    {
        public FsmObject snapshot;
        public FsmFloat transitionTime;
    }
}
