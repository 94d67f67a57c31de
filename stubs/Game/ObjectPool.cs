/*
 * Stand-in for the game's own types: ObjectPool — spawns copies of prefabs, keeping a pool for
 * each prefab spawned and its count of copies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>The game's object pools.</summary>
public static class ObjectPool
{
    private static readonly Dictionary<GameObject, int> pools = new();

    /// <summary>An active copy of the prefab at the position, counted in the prefab's pool.</summary>
    public static GameObject Spawn(GameObject prefab, Vector3 position)
    {
        var copy = Object.Instantiate(prefab, position, Quaternion.identity);
        copy.SetActive(true);
        pools[prefab] = pools.TryGetValue(prefab, out var count) ? count + 1 : 1;
        return copy;
    }

    /// <summary>Each pooled prefab still alive, with its count of copies.</summary>
    public static IEnumerable<KeyValuePair<GameObject, int>> EnumerateAllPooledCounts()
    {
        foreach (var pool in new List<KeyValuePair<GameObject, int>>(pools))
            if (pool.Key != null) yield return pool;
    }
}
