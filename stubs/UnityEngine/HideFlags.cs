/*
 * Stand-in for the Unity engine: UnityEngine.HideFlags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum HideFlags
    {
        DontUnloadUnusedAsset,
        HideAndDontSave,
    }
}
