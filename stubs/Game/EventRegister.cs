/*
 * Stand-in for the game's own types: EventRegister — broadcasts a named event to the machines
 * that are live.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>The game's named events.</summary>
public static class EventRegister
{
    /// <summary>Sends the event to every active machine; those with no transition on it ignore it.</summary>
    public static void SendEvent(string eventName)
    {
        foreach (var fsm in Object.FindObjectsByType<PlayMakerFSM>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            if (fsm.enabled && fsm.gameObject.activeInHierarchy) fsm.SendEvent(eventName);
    }
}
