/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.FsmEvent — an event by name, one
 * shared object per name (GetFsmEvent), FINISHED among them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker
{
    /// <summary>An event that machines follow by its name.</summary>
    public class FsmEvent
    {
        private static readonly Dictionary<string, FsmEvent> known = new();

        /// <summary>The event a state sends once all its actions have finished.</summary>
        public static FsmEvent Finished => GetFsmEvent("FINISHED");
        public string Name { get; set; }
        /// <summary>The event of that name, made on first asking.</summary>
        public static FsmEvent GetFsmEvent(string eventName)
        {
            lock (known)
            {
                if (!known.TryGetValue(eventName, out FsmEvent e)) known[eventName] = e = new FsmEvent { Name = eventName };
                return e;
            }
        }
    }
}
