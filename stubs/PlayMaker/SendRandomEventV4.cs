/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.Actions.SendRandomEventV4 — on
 * entering, sends one of its events and finishes. An event missed as many times in a row as its
 * missedMax is sent for sure; otherwise one is drawn by weight among those with weight above zero,
 * leaving out the last one sent once it has come eventMax times in a row, unless nothing else has
 * weight then. A set activeBool that reads false sends nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker.Actions
{
    /// <summary>A weighted random pick of an event, with a cap on repeats and a forced pick after
    /// too many misses.</summary>
    public class SendRandomEventV4 : FsmStateAction
    {
        public FsmFloat[] weights;
        public FsmInt[] missedMax;
        public FsmEvent[] events;
        public FsmInt[] eventMax;
        /// <summary>Times each event has not been sent since it last was.</summary>
        private int[] missed = [];
        private int last = -1, inARow;
        public SendRandomEventV4() {  }
        public FsmBool activeBool;

        public override void OnEnter()
        {
            Finish();
            // A bool that names no variable is left out.
            if (activeBool != null && !(activeBool.UseVariable && string.IsNullOrEmpty(activeBool.Name)) && !activeBool.Value) return;
            int n = events?.Length ?? 0;
            if (missed.Length != n) missed = new int[n];
            int pick = -1;
            for (int i = 0; i < n && pick < 0; i++)
                if (missed[i] >= Cap(missedMax, i)) pick = i;
            if (pick < 0)
            {
                bool cap = Total(n, true) > 0;
                float total = Total(n, cap);
                if (total <= 0) return;
                float r = Random.Range(0f, total);
                for (int i = 0; i < n; i++)
                {
                    if (!Open(i, cap)) continue;
                    pick = i;
                    if ((r -= weights[i].Value) < 0) break;
                }
            }
            inARow = pick == last ? inARow + 1 : 1;
            last = pick;
            for (int i = 0; i < n; i++) missed[i] = i == pick ? 0 : missed[i] + 1;
            Fsm.Event(events[pick]);
        }

        /// <summary>The weight of the events open to the draw, with or without the in-a-row cap.</summary>
        private float Total(int n, bool cap)
        {
            float total = 0;
            for (int i = 0; i < n; i++) if (Open(i, cap)) total += weights[i].Value;
            return total;
        }

        private bool Open(int i, bool cap) => weights != null && i < weights.Length && weights[i] != null && weights[i].Value > 0 && !(cap && i == last && inARow >= Cap(eventMax, i));

        /// <summary>The limit at that index; none when it is missing.</summary>
        private static int Cap(FsmInt[] limits, int i) => limits != null && i < limits.Length && limits[i] != null ? limits[i].Value : int.MaxValue;
    }
}
