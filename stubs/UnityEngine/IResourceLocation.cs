/*
 * Stand-in for the Unity engine: UnityEngine.ResourceManagement.ResourceLocations.IResourceLocation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string InternalId { get; }
    }
}
