/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.Actions.Wait — finishes once
 * `time` seconds of frame time have passed since its state was entered (at once for none), then
 * sends `finishEvent` if it has one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker.Actions
{
    /// <summary>Waits a number of seconds, then finishes and sends its event.</summary>
    public class Wait : FsmStateAction
    {
        public FsmFloat time;
        private float waited;
        public Wait() {  }
        public FsmEvent finishEvent;

        /// <summary>One second, no event.</summary>
        public override void Reset() { time = 1f; finishEvent = null; }

        public override void OnEnter()
        {
            waited = 0;
            if (time.Value <= 0) Done();
        }

        public override void OnUpdate()
        {
            waited += Time.deltaTime;
            if (waited >= time.Value) Done();
        }

        private void Done()
        {
            Finish();
            if (finishEvent != null) Fsm.Event(finishEvent);
        }
    }
}
