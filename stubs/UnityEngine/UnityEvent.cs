/*
 * Stand-in for the Unity engine: UnityEngine.Events.UnityEvent — an event holding listeners added at run
 * time; Invoke calls them in order. A copied object gets a new event without them, as in the engine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine.Events
{
    /// <summary>An event without arguments.</summary>
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] private List<UnityAction> listeners = new List<UnityAction>();

        /// <summary>An event with no listeners.</summary>
        public UnityEvent() {  }

        /// <summary>Adds a listener.</summary>
        public void AddListener(UnityAction a) => listeners.Add(a);

        /// <summary>Calls every listener, in the order added.</summary>
        public void Invoke()
        {
            foreach (var a in listeners.ToArray()) a();
        }
    }
}
