/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.FsmTransition — an event and the
 * state it leads to, by name (ToState) and, where known, as the state itself (ToFsmState).
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker
{
    /// <summary>A way out of a state (or out of any state, as a global transition) on an event.</summary>
    public class FsmTransition
    {
        /// <summary>The event's name; null without an event.</summary>
        public string EventName => FsmEvent?.Name;
        /// <summary>The name of the state it leads to; looked up when the event comes.</summary>
        public string ToState { get; set; }
        /// <summary>The state it leads to, used when no state is named ToState.</summary>
        public FsmState ToFsmState { get; set; }
        public FsmEvent FsmEvent { get; set; }

        /// <summary>The same way for a machine copy, leading to the state of the same name there.</summary>
        internal FsmTransition Copy() => new() { FsmEvent = FsmEvent, ToState = ToState ?? ToFsmState?.Name };
    }
}
