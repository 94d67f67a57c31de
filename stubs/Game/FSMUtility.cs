/*
 * Stand-in for the game's own types: FSMUtility — sends an event to an object's machines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>Helpers for the state machines.</summary>
public static class FSMUtility
{
    /// <summary>Sends the event to every machine on the object, and on its children when isRecursive.</summary>
    public static void SendEventToGameObject(GameObject go, string eventName, bool isRecursive = false)
    {
        if (go == null) return;
        foreach (var fsm in isRecursive ? go.GetComponentsInChildren<PlayMakerFSM>(true) : go.GetComponents<PlayMakerFSM>())
            fsm.SendEvent(eventName);
    }
}
