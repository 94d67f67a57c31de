/*
 * Stand-in for the Unity engine: UnityEngine.AddressableAssets.ResourceLocators.IResourceLocator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine.AddressableAssets.ResourceLocators
{
    /// <summary>
    /// Unlike the Addressables IResourceLocator, which also declares a LocatorId string, this stub
    /// declares only Keys and Locate.
    /// </summary>
    public interface IResourceLocator
    {
        IEnumerable<object> Keys { get; }
        bool Locate(object key, Type type, out IList<IResourceLocation> locations);
    }
}
