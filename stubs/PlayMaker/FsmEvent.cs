/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.FsmEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker
{
    public class FsmEvent
    {
        public static FsmEvent Finished { get; set; }
        public string Name { get; set; }
        public static FsmEvent GetFsmEvent(string eventName) => default;
    }
}
