/*
 * Stand-in for the game's own types: SceneData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class SceneData : ScriptableObject
{
    public static SceneData instance { get; set; }
    public PersistentBoolCollection PersistentBools;
}
