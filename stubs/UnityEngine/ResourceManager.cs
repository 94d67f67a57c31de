/*
 * Stand-in for the Unity engine: UnityEngine.ResourceManagement.ResourceManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine.ResourceManagement
{
    public class ResourceManager
    {
        public AsyncOperationHandle<IList<TObject>> ProvideResources<TObject>(IList<IResourceLocation> locations) => default;
    }
}
