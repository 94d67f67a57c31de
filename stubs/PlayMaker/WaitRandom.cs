/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.Actions.WaitRandom — on entering,
 * draws a time between timeMin and timeMax, and finishes once that much frame time has passed,
 * then sends `finishEvent` if it has one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker.Actions
{
    /// <summary>Waits a random time within a range, then finishes.</summary>
    public class WaitRandom : FsmStateAction
    {
        public FsmFloat timeMax;
        public FsmFloat timeMin;
        public FsmEvent finishEvent;
        private float waited, until;

        public override void OnEnter()
        {
            waited = 0;
            until = Random.Range(timeMin.Value, timeMax.Value);
            if (until <= 0) Done();
        }

        public override void OnUpdate()
        {
            waited += Time.deltaTime;
            if (waited >= until) Done();
        }

        private void Done()
        {
            Finish();
            if (finishEvent != null) Fsm.Event(finishEvent);
        }
    }
}
