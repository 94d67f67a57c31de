/*
 * Stand-in for the Unity engine: UnityEngine.HideFlags — how an object is kept or shown (flags with the
 * engine's values; a plain value here).
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>How an object is kept or shown.</summary>
    [Flags]
    public enum HideFlags
    {
        DontUnloadUnusedAsset = 32,
        HideAndDontSave = 61,
    }
}
