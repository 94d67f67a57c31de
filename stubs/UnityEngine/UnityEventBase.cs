/*
 * Stand-in for the Unity engine: UnityEngine.Events.UnityEventBase — the base of the events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine.Events
{
    /// <summary>The base of the events.</summary>
    [Serializable]
    public class UnityEventBase
    {
    }
}
