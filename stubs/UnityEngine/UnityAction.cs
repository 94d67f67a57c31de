/*
 * Stand-in for the Unity engine: UnityEngine.Events.UnityAction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine.Events
{
    public delegate void UnityAction();
}
