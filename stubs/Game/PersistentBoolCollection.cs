/*
 * Stand-in for the game's own types: PersistentBoolCollection — the saved bools of objects in
 * scenes; no scene records are saved here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>Saved bools by scene and id.</summary>
public class PersistentBoolCollection
{
    /// <summary>The bool saved for the id in the scene: none are saved here, so false.</summary>
    public bool GetValueOrDefault(string sceneName, string id) => false;
}
