/*
 * Stand-in for the game's own types: EventRegister.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public static class EventRegister
{
    public static void SendEvent(string eventName) {  }
}
