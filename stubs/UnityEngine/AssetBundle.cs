/*
 * Stand-in for the Unity engine: UnityEngine.AssetBundle — no bundles are loaded; one made by a host
 * holds no assets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>An asset bundle; empty here.</summary>
    public class AssetBundle : Object
    {
        /// <summary>The loaded bundles: none.</summary>
        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => new AssetBundle[0];

        /// <summary>Whether it holds scenes.</summary>
        public bool isStreamedSceneAssetBundle => false;

        /// <summary>The names of its assets: none.</summary>
        public string[] GetAllAssetNames() => new string[0];

        /// <summary>No asset of that name: null.</summary>
        public Object LoadAsset(string name, Type type) => null;

        /// <summary>Its assets of the type: none.</summary>
        public Object[] LoadAllAssets(Type type) => new Object[0];
    }
}
