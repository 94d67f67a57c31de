/*
 * Keeps inactive master copies of objects that live in other scenes. Want and WantObject only
 * note what is wanted and where; the first time one of those scenes loads, the object is found in
 * it and copied under one hidden holder that survives scene loads, and that copy is kept for the
 * rest of the session. Ready tells whether a copy is held, and Get hands it out for callers to
 * copy in their turn. Teardown destroys the holder and forgets every request.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BossKit.World;

/// <summary>
/// Master copies of objects from other scenes, taken when their scene loads and kept across
/// scene loads. The copies sit under an inactive holder, so nothing on them wakes or runs.
/// </summary>
internal static class Shelf
{
    /// <summary>
    /// One request: the key it is asked for under, the scenes that hold it, and how it is found
    /// there (by object name anywhere in the scene, or by a root-then-child path).
    /// </summary>
    private sealed class Wanted
    {
        public string Key = "";
        public string[] Rooms = Array.Empty<string>();
        public bool ByPath;
        public GameObject? Copy;
    }

    private static readonly List<Wanted> wants = new();
    private static GameObject? holder;
    private static bool hooked;

    /// <summary>
    /// Want an object by its name, found anywhere in the first of these scenes to load, inactive
    /// objects included.
    /// </summary>
    public static void Want(string name, params string[] rooms) => Add(name, rooms, false);

    /// <summary>
    /// Want an object by its path in one scene: the first segment names a root, the rest a child
    /// under it, as in "Boss Control/Boss Title".
    /// </summary>
    public static void WantObject(string path, string room) => Add(path, new[] { room }, true);

    /// <summary>Whether the copy asked for under this key is held.</summary>
    public static bool Ready(string key) => Get(key) != null;

    /// <summary>The held copy, inactive under the shelf's holder; null until its scene has loaded.</summary>
    public static GameObject? Get(string key)
    {
        // A copy destroyed with the holder reads as null here, not as a dead object.
        foreach (var w in wants)
            if (w.Key == key) return w.Copy != null ? w.Copy : null;
        return null;
    }

    private static void Add(string key, string[] rooms, bool byPath)
    {
        wants.Add(new Wanted { Key = key, Rooms = rooms, ByPath = byPath });
        if (hooked) return;
        hooked = true;
        Kit.OnSceneLoaded(Loaded);
        Kit.OnTeardown("shelf", () =>
        {
            if (holder != null) UnityEngine.Object.Destroy(holder);
            holder = null;
            wants.Clear();
            hooked = false;
        });
    }

    /// <summary>
    /// Takes every still missing request whose scene this is. One request's failure is logged and
    /// the others are still taken.
    /// </summary>
    private static void Loaded(Scene scene, LoadSceneMode mode)
    {
        foreach (var w in wants)
        {
            if (w.Copy != null || Array.IndexOf(w.Rooms, scene.name) < 0) continue;
            try
            {
                var found = w.ByPath ? AtPath(scene, w.Key) : Named(scene, w.Key);
                if (found == null) { Kit.Log.LogWarning($"shelf: no {w.Key} in {scene.name}"); continue; }
                w.Copy = Keep(found);
            }
            catch (Exception e) { Kit.Log.LogError($"shelf: taking {w.Key} from {scene.name}: {e.Message}"); }
        }
    }

    /// <summary>
    /// Copied under the inactive holder, so the copy wakes neither now nor after the load; its own
    /// active flag is kept, so a copy made from it is as the scene had it.
    /// </summary>
    private static GameObject Keep(GameObject found)
    {
        if (holder == null)
        {
            holder = new GameObject(Kit.Tag + " Shelf");
            holder.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(holder);
        }
        var copy = UnityEngine.Object.Instantiate(found, holder.transform);
        copy.name = found.name;
        return copy;
    }

    /// <summary>The first object of that name in the scene, roots and their children, inactive included.</summary>
    private static GameObject? Named(Scene scene, string name)
    {
        foreach (var root in scene.GetRootGameObjects())
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
                if (t.name == name) return t.gameObject;
        return null;
    }

    /// <summary>
    /// Each root named by the first segment is tried until one has the rest under it; a path with
    /// no slash is the root itself.
    /// </summary>
    private static GameObject? AtPath(Scene scene, string path)
    {
        var slash = path.IndexOf('/');
        var first = slash < 0 ? path : path.Substring(0, slash);
        foreach (var root in scene.GetRootGameObjects())
        {
            if (root.name != first) continue;
            if (slash < 0) return root;
            var child = root.transform.Find(path.Substring(slash + 1));
            if (child != null) return child.gameObject;
        }
        return null;
    }
}
