/*
 * Stand-in for the Unity engine: UnityEngine.Events.UnityEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine.Events
{
    public class UnityEvent : UnityEventBase
    {
        public UnityEvent() {  }
        public void AddListener(UnityAction a) {  }
    }
}
