/*
 * Stand-in for the game's own types: ManagerSingleton — a manager of which one lives at a time,
 * reachable through Instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>A manager whose live object is Instance.</summary>
public class ManagerSingleton<T> : MonoBehaviour where T : ManagerSingleton<T>
{
    /// <summary>The live manager, set by its Awake.</summary>
    public static T Instance { get; set; }

    /// <summary>Becomes Instance.</summary>
    protected void Awake() => Instance = (T)this;
}
