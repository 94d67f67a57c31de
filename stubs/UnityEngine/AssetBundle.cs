/*
 * Stand-in for the Unity engine: UnityEngine.AssetBundle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class AssetBundle : Object
    {
        public Object LoadAsset(string name, Type type) => default;
        public bool isStreamedSceneAssetBundle { get; set; }
        public string[] GetAllAssetNames() => default;
        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => default;
        public Object[] LoadAllAssets(Type type) => default;
    }
}
