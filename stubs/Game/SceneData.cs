/*
 * Stand-in for the game's own types: SceneData — the saved state of the game's scenes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>The scenes' saved state; the current one is instance, set by the host.</summary>
public class SceneData : ScriptableObject
{
    /// <summary>The current scene data.</summary>
    public static SceneData instance { get; set; }
    /// <summary>The saved bools of scene objects.</summary>
    public PersistentBoolCollection PersistentBools = new PersistentBoolCollection();
}
