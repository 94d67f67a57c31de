/*
 * Stand-in for the Unity engine: UnityEngine.Events.UnityEventBase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine.Events
{
    public class UnityEventBase
    {
    }
}
