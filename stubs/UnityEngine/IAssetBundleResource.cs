/*
 * Stand-in for the Unity engine: UnityEngine.ResourceManagement.ResourceProviders.IAssetBundleResource.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public interface IAssetBundleResource
    {
        AssetBundle GetAssetBundle();
    }
}
