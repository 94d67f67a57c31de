/*
 * Stand-in for the Unity engine: UnityEngine.AddressableAssets.Addressables — no catalog: there are no
 * locators, a load finishes at once, failed, and letting it go frees nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine.AddressableAssets
{
    /// <summary>The addressable asset system, with an empty catalog.</summary>
    public static class Addressables
    {
        /// <summary>The catalog's locators: none.</summary>
        public static IEnumerable<IResourceLocator> ResourceLocators => new IResourceLocator[0];

        /// <summary>A load that is done and failed: nothing can be loaded.</summary>
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(IResourceLocation location) =>
            new AsyncOperationHandle<TObject>(default, AsyncOperationStatus.Failed);

        /// <summary>Lets a load go: here none holds anything.</summary>
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) { }

        /// <summary>The resource manager.</summary>
        public static ResourceManager ResourceManager { get; } = new ResourceManager();
    }
}
