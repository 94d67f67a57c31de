/*
 * Stand-in for the Unity engine: UnityEngine.AudioRolloffMode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum AudioRolloffMode
    {
    }
}
