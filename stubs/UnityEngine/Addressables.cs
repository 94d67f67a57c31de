/*
 * Stand-in for the Unity engine: UnityEngine.AddressableAssets.Addressables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        public static IEnumerable<IResourceLocator> ResourceLocators { get; set; }
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(IResourceLocation location) => default;
        public static ResourceManager ResourceManager { get; set; }
    }
}
