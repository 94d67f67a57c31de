/*
 * Stand-in for the game's own types: PersistentBoolCollection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class PersistentBoolCollection
{
    public bool GetValueOrDefault(string sceneName, string id) => default;
}
