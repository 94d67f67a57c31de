/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.Actions.WaitRandom.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker.Actions
{
    public class WaitRandom : FsmStateAction
    {
        public FsmFloat timeMax;
        public FsmFloat timeMin;
    }
}
