/*
 * Stand-in for the game's own types: ObjectPool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public static class ObjectPool
{
    public static GameObject Spawn(GameObject prefab, Vector3 position) => default;
    public static IEnumerable<KeyValuePair<GameObject, int>> EnumerateAllPooledCounts() => default;
}
