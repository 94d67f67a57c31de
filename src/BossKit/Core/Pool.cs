/*
 * Resolves a prefab name to a GameObject, first from the game's pools and then from loaded objects
 * outside any scene, and caches each hit; Spawn hands the result to the game's pool spawner.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BossKit.Core
{
    /// <summary>
    /// The game's own object pools, found by the prefab's name and spawned from. A name that is neither
    /// pooled nor loaded as a prefab is warned about once and left out.
    /// </summary>
    internal static class Pool
    {
        static readonly Dictionary<string, GameObject> found = new Dictionary<string, GameObject>();

        public static GameObject Find(string name)
        {
            // A cached prefab that has since been destroyed compares equal to null in Unity, so
            // the search runs again.
            if (found.TryGetValue(name, out var go) && go != null) return go;
            foreach (var (prefab, _) in ObjectPool.EnumerateAllPooledCounts())
                if (prefab != null && prefab.name == name)
                    return found[name] = prefab;

            // a prefab that is not pooled yet: an object of that name in memory that belongs to no scene
            // and has no parent
            foreach (var candidate in Resources.FindObjectsOfTypeAll<GameObject>())
                if (candidate != null && candidate.name == name && !candidate.scene.IsValid() && candidate.transform.parent == null)
                    return found[name] = candidate;

            // Only the first miss for a name is logged, but every later call searches again.
            if (missing.Add(name))
                Kit.Log.LogWarning("pool: no \"" + name + "\" in the room's pool or in memory; it is left out");
            return null;
        }

        static readonly HashSet<string> missing = new HashSet<string>();

        public static GameObject Spawn(string name, Vector3 at)
        {
            var prefab = Find(name);
            return prefab != null ? ObjectPool.Spawn(prefab, at) : null;
        }
    }
}
