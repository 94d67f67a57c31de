/*
 * Reads the embedded JSON manifest once and maps a library name to its bundle names. Ask passes
 * those bundles to World.Borrow. Get reads the animation from the borrowed prefab, or falls back
 * to any loaded animation with that name.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace BossKit.Core;

// Animation libraries and the bundles they come from, listed in the embedded
// libraries.json manifest.
static class Library
{
    static JObject manifest;

    static JObject Manifest()
    {
        if (manifest != null) return manifest;
        try
        {
            // A missing resource or bad JSON leaves an empty manifest, cached like a real one, so
            // the warning appears only once.
            using var s = typeof(Library).Assembly.GetManifestResourceStream("BossKit.libraries.json");
            using var r = new StreamReader(s);
            manifest = JObject.Parse(r.ReadToEnd());
        }
        catch (Exception e)
        {
            Kit.Log.LogWarning($"library: no manifest ({e.Message})");
            manifest = new JObject();
        }
        return manifest;
    }

    /// <summary>
    /// Expects each name to map to an object with a bundles array; "a.bundle" becomes "a", and null
    /// or empty entries are dropped.
    /// </summary>
    public static string[] Bundles(string name) =>
        (Manifest()[name] as JObject)?["bundles"] is JArray a
            ? a.Select(x => ((string)x ?? "").Replace(".bundle", "")).Where(x => x.Length > 0).ToArray()
            : Array.Empty<string>();

    /// <summary>
    /// Asks for the library's prefab from its first bundle, with the other bundles it
    /// needs listed alongside.
    /// </summary>
    public static void Ask(string name)
    {
        var bundles = Bundles(name);
        if (bundles.Length == 0) { Kit.Log.LogWarning($"library: {name} is not in the manifest"); return; }
        // The first bundle is passed as the one holding the prefab, and the rest after it.
        World.Borrow.Ask<GameObject>(name, bundles[0], bundles.Skip(1).ToArray());
    }

    public static tk2dSpriteAnimation Get(string name)
    {
        // Without a borrowed prefab, any loaded library of that name will do.
        var prefab = World.Borrow.Get<GameObject>(name);
        var anim = prefab != null ? prefab.GetComponent<tk2dSpriteAnimation>() : null;
        if (anim != null) return anim;
        // The first loaded animation with exactly this name wins.
        foreach (var a in Resources.FindObjectsOfTypeAll<tk2dSpriteAnimation>())
            if (a != null && a.name == name) return a;
        return null;
    }
}
