/*
 * Stand-in for the Unity engine: UnityEngine.ResourceManagement.ResourceManager — provides nothing: a
 * request finishes at once, failed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine.ResourceManagement
{
    /// <summary>Provides resources at locations; none can be had here.</summary>
    public class ResourceManager
    {
        /// <summary>A request that is done and failed.</summary>
        public AsyncOperationHandle<IList<TObject>> ProvideResources<TObject>(IList<IResourceLocation> locations) =>
            new AsyncOperationHandle<IList<TObject>>(null, AsyncOperationStatus.Failed);
    }
}
