/*
 * Stand-in for the game's own types: FSMUtility.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public static class FSMUtility
{
    public static void SendEventToGameObject(GameObject go, string eventName, bool isRecursive = false) {  }
}
