/*
 * Stand-in for the Unity engine: UnityEngine.AudioSourceCurveType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum AudioSourceCurveType
    {
        CustomRolloff,
        ReverbZoneMix,
        SpatialBlend,
        Spread,
    }
}
