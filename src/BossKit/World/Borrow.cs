/*
 * Loads named sound and prefab assets on request and keeps them in memory so scenes they don't
 * belong to can use them. Ask records a request and hooks scene loads; at the title scene, or at
 * once if the title is already loaded, LoadAll works through unmet requests. For each one it opens
 * catalog files, searches memory and loaded files through FindLoaded, and falls back to the
 * asset's catalog address through ByAddress. Get answers from the same request list and searches
 * memory again at most once per scene. The scene counter Scenes drives both that limit and the
 * per-scene rebuild of the indexes in Fresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BossKit.Core;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using Object = UnityEngine.Object;

namespace BossKit.World;

/// <summary>
/// Lends assets from the game, without a scene trip and without a title-screen tour.
///
/// What you ask for is a name and the file that carries it.
///
/// There are two ways an asset gets into memory: by the file that holds it, found
/// in the game's catalog or already loaded, or by the address that asset
/// is listed under in the catalog.
/// </summary>
internal static class Borrow
{
    /// <summary>
    /// One request. Got holds the asset once found. Tried marks that LoadAll has attempted it, so
    /// no later run tries it again. LookedIn is the scene number of Get's last search, where -1
    /// means never.
    /// </summary>
    private sealed class Want
    {
        public string Name = "";
        public string Bundle = "";
        public string[] Also = new string[0];
        public Type Kind = typeof(Object);
        public Object Got;
        public bool Tried;
        public int LookedIn = -1;
    }

    /// <summary>
    /// Requests in the order asked. LoadAll walks a copy, since Ask can add requests while it is
    /// paused at a yield.
    /// </summary>
    private static readonly List<Want> wants = new();
    /// <summary>
    /// Files opened here through the catalog. FindLoaded and IndexFiles search them alongside what
    /// the game has loaded.
    /// </summary>
    private static readonly List<AssetBundle> opened = new();
    // The files already asked for, so each is opened once.
    private static readonly HashSet<string> openedNames = new();
    /// <summary>
    /// hooked means the scene and teardown callbacks are registered. running means LoadAll is in
    /// progress, which stops a second run from starting and keeps Settled false.
    /// </summary>
    private static bool hooked, running;
    /// <summary>
    /// Counts scene loads. Compared with LookedIn and indexedIn, it makes per-scene work happen
    /// once per scene.
    /// </summary>
    private static int Scenes;

    /// <summary>
    /// A request that names the file that carries the asset. The asset does not have
    /// to be there yet, and usually is not.
    /// </summary>
    public static void Ask<T>(string name, string bundle, params string[] alsoOpen) where T : Object
    {
        // A request already asked for gets to change nothing: the first asker's word on
        // the file it lives in is the answer.
        if (wants.Exists(w => w.Name == name && w.Kind == typeof(T))) return;
        // A null alsoOpen becomes an empty array, so LoadAll can loop over it without checking.
        wants.Add(new Want { Name = name, Bundle = bundle, Kind = typeof(T), Also = alsoOpen ?? new string[0] });

        // The callbacks are registered once. Teardown resets hooked, so the next Ask registers
        // them again.
        if (hooked) { if (Kit.AtTitle) Runner.Run(LoadAtTitle()); return; }
        hooked = true;
        // Count every scene as it loads, so what was missing in one is looked for again
        // in the next; at the title, load what is still wanted.
        Kit.OnSceneLoaded((scene, _) => {
            Scenes++;
            // Loading starts only here, only when nothing is running, the kit is enabled, and some
            // request is neither found nor tried.
            if (scene.name == "Menu_Title" && !running && Kit.Enabled())
                if (wants.Exists(w => w.Got == null && !w.Tried)) Runner.Run(LoadAll());
        });
        // Clears requests, opened files and flags, so a running LoadAll no longer blocks the next
        // one.
        Kit.OnTeardown("borrow", () => {
            wants.Clear(); opened.Clear(); openedNames.Clear();
            hooked = false; running = false;
        });
        // A mod that asks after the title has already loaded gets its turn now, because no
        // scene will arrive to ask. One that asks before the title arrives is helped
        // at the title.
        if (Kit.AtTitle) Runner.Run(LoadAtTitle());
    }

    // Kept, so what was loaded by address is never released while it is lent.
    private static readonly List<AsyncOperationHandle> held = new();

    private static IEnumerator LoadAtTitle()
    {
        // One frame, so the world behind the title has settled before something else
        // begins.
        yield return null;
        // The same checks as the scene callback, made again because things may have changed during
        // the frame.
        if (!running && Kit.Enabled()) if (wants.Exists(w => w.Got == null && !w.Tried)) yield return LoadAll();
    }

    /// <summary>True once no request is still unmet and untried. False while the loading
    /// runs, because what arrives is the reason the wait is for.</summary>
    public static bool Settled
    {
        get
        {
            if (running) return false;
            return !wants.Exists(w => w.Got == null && !w.Tried);
        }
    }

    /// <summary>
    /// The asset asked for under this name, once it has been found; while it is missing,
    /// it is looked for again at most once per scene.
    /// </summary>
    public static T Get<T>(string name) where T : Object
    {
        // Matches on name only, so the first request with that name wins whatever its type. If
        // that asset is not a T, the cast gives null. An unknown name gives null without any
        // search.
        foreach (var w in wants)
            if (w.Name == name)
            {
                // Example: a miss in scene 3 sets LookedIn to 3, and later calls in scene 3 return
                // null at once. After the next scene load, Scenes is 4 and the search runs again.
                if (w.Got == null && w.LookedIn != Scenes) // once per scene
                {
                    w.LookedIn = Scenes;
                    w.Got = FindLoaded(w);
                }
                return w.Got as T;
            }
        return default;
    }

    /// <summary>
    /// Everything of that type already in memory, under its name, in one pass per scene.
    /// </summary>
    private static readonly Dictionary<Type, Dictionary<string, Object>> loadedByKind = new();
    private static int indexedIn = -1;

    /// <summary>
    /// Builds the name map for a type once per scene, then returns the cached map.
    /// </summary>
    private static Dictionary<string, Object> Loaded(Type kind)
    {
        Fresh();
        if (loadedByKind.TryGetValue(kind, out var done)) return done;
        var map = new Dictionary<string, Object>();
        // All objects of a type in memory; the first one of each name is kept.
        using (Clock.Time("FindObjectsOfTypeAll"))
            foreach (var o in Resources.FindObjectsOfTypeAll(kind))
                if (o != null && !map.ContainsKey(o.name)) map[o.name] = o;
        loadedByKind[kind] = map;
        return map;
    }

    // A new scene makes every index stale.
    private static void Fresh()
    {
        if (indexedIn == Scenes) return;
        indexedIn = Scenes;
        loadedByKind.Clear();
        // The file index is rebuilt too, so files loaded since then are included and unloaded ones
        // are dropped.
        inFiles.Clear(); indexedFiles.Clear();
    }

    // The files loaded, each asset name (without folder or extension) with the files and
    // keys that carry it, so finding an asset is a lookup rather than a search of
    // everything loaded. Matched case-blind.
    private static readonly Dictionary<string, List<(AssetBundle Bundle, string Key)>> inFiles = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Keeps a file from being indexed twice in a scene, since opened and the game's loaded files
    /// overlap.
    /// </summary>
    private static readonly HashSet<AssetBundle> indexedFiles = new();
    /// <summary>
    /// Extensions FindLoaded accepts for each type. A type missing here accepts any extension.
    /// </summary>
    private static readonly Dictionary<Type, string[]> endings = new()
    {
        [typeof(AudioClip)] = new[] { ".wav", ".ogg", ".mp3", ".aif", ".aiff" },
        [typeof(GameObject)] = new[] { ".prefab" },
    };

    private static void IndexFiles()
    {
        Fresh();
        var every = new List<AssetBundle>(opened);
        every.AddRange(AssetBundle.GetAllLoadedAssetBundles());
        foreach (var bundle in every)
        {
            // Streamed scene files hold scenes, not assets that LoadAsset can return, so they are
            // skipped.
            if (bundle == null || bundle.isStreamedSceneAssetBundle || !indexedFiles.Add(bundle)) continue;
            // Each file is indexed once per scene, every name it ships filed under its name.
            foreach (var assetName in bundle.GetAllAssetNames())
            {
                // Example: "assets/sfx/roar.wav" gives the file "roar.wav" and the name "roar".
                var file = assetName[(assetName.LastIndexOf('/') + 1)..];
                int dot = file.LastIndexOf('.');
                // A name with no dot, or one starting with a dot, is skipped.
                if (dot <= 0) continue; // not splittable, so there is no honest name for it here
                var name = file[..dot];
                if (!inFiles.TryGetValue(name, out var shippedIn))
                    inFiles[name] = shippedIn = new List<(AssetBundle, string)>();
                shippedIn.Add((bundle, assetName));
            }
        }
    }

    private static IEnumerator LoadAll()
    {
        // The loading begins a second later, and yields a frame every fourth request.
        running = true;
        yield return new WaitForSecondsRealtime(1f);
        int done = 0;
        // Requests added during the run are left for a later run.
        foreach (var w in new List<Want>(wants))
        {
            if (w.Got != null || w.Tried) continue;
            // Only requests actually attempted are counted. Example: the 4th, 8th and 12th
            // attempted request each wait a frame first.
            if (++done % 4 == 0) yield return null;
            // Set before any yield, so a request that fails is never attempted again by LoadAll.
            // Get still searches memory for it once per scene.
            w.Tried = true;
            foreach (var extra in w.Also)
                if (openedNames.Add(extra)) yield return Open(extra);
            if (openedNames.Add(w.Bundle)) yield return Open(w.Bundle);
            using (Clock.Time("Borrow.FindLoaded")) w.Got = FindLoaded(w);
            // Not in any file opened or loaded: try the address the catalog lists it under.
            if (w.Got == null) yield return ByAddress(w);
            if (w.Got == null)
            {
                Kit.Log.LogWarning($"borrow: {w.Name} not found (file {w.Bundle}); unavailable this session");
                continue;
            }
            // Kept through the game's unloading of unused assets, because it is lent to
            // scenes it does not belong to.
            w.Got.hideFlags |= HideFlags.DontUnloadUnusedAsset;
        }
        // Reached only if the coroutine runs to the end.
        running = false;
    }

    /// <summary>
    /// The asset already in memory under its name, else the one a loaded file ships under
    /// that name with a fitting extension, else one held by a file opened here.
    /// </summary>
    private static Object FindLoaded(Want w)
    {
        // A hit in memory needs no file search at all.
        if (Loaded(w.Kind).TryGetValue(w.Name, out var hit) && hit != null) return hit;
        endings.TryGetValue(w.Kind, out var allowed);
        IndexFiles();
        if (inFiles.TryGetValue(w.Name, out var shippedIn))
            foreach (var (bundle, key) in shippedIn)
            {
                if (bundle == null) continue;
                var file = key[(key.LastIndexOf('/') + 1)..];
                int dot = file.LastIndexOf('.');
                // Example: for an AudioClip, "x/roar.ogg" is tried and "x/roar.prefab" is skipped.
                // Here dot is always above zero, because the index only holds names that split.
                if (allowed != null && Array.IndexOf(allowed, file[dot..].ToLowerInvariant()) < 0) continue;
                var asset = bundle.LoadAsset(key, w.Kind);
                if (asset != null) return asset;
                Kit.Log.LogWarning($"borrow: {bundle.name} names {key} but loading it as {w.Kind.Name} gave nothing");
            }
        foreach (var bundle in opened)
        {
            if (bundle == null || bundle.isStreamedSceneAssetBundle) continue;
            // Files opened here are also tried by the bare name, in case their asset names don't
            // index under it.
            var direct = bundle.LoadAsset(w.Name, w.Kind);
            if (direct != null) return direct;
            // Only prefabs get the full scan. It loads every GameObject in the file and compares
            // object names.
            if (w.Kind != typeof(GameObject)) continue;
            foreach (var o in bundle.LoadAllAssets(w.Kind))
                if (o != null && o.name == w.Name) return o;
        }
        return null;
    }

    // Every catalog address with an extension, under its file name without extension,
    // lower case; at most six addresses per name.
    private static Dictionary<string, List<string>> byName;

    private static IEnumerator ByAddress(Want w)
    {
        // Built once, on the first lookup by address, from every locator's string keys.
        if (byName == null)
        {
            byName = new Dictionary<string, List<string>>();
            foreach (var locator in Addressables.ResourceLocators)
                foreach (var k in locator.Keys)
                {
                    if (k is not string key || key.IndexOf('.') < 0) continue;
                    // Backslashes become slashes so the folder is stripped. Example:
                    // "Audio\\Boss\\Roar.WAV" files under "roar".
                    var stem = Path.GetFileNameWithoutExtension(key.Replace('\\', '/')).ToLowerInvariant();
                    if (stem.Length == 0) continue;
                    if (!byName.TryGetValue(stem, out var keys)) byName[stem] = keys = new List<string>();
                    // Duplicate keys are ignored, and keys beyond the sixth for a name are
                    // dropped.
                    if (keys.Count < 6 && !keys.Contains(key)) keys.Add(key);
                }
        }
        // Lower-casing both sides makes the lookup case-blind.
        if (!byName.TryGetValue(w.Name.ToLowerInvariant(), out var addresses)) yield break;
        foreach (var address in addresses)
        {
            IResourceLocation where = null;
            foreach (var locator in Addressables.ResourceLocators)
                if (locator.Locate(address, w.Kind, out var found) && found != null && found.Count > 0) { where = found[0]; break; }
            if (where == null) continue;
            var load = Addressables.LoadAssetAsync<Object>(where);
            yield return load;
            // A failed or empty load moves on to the next address. Only a success is kept and ends
            // the search.
            if (load.Status == AsyncOperationStatus.Succeeded && load.Result != null)
            {
                held.Add(load);
                w.Got = load.Result;
                break;
            }
            Addressables.Release(load);
        }
    }

    // Every string key the game's catalog lists, with the locator that lists it.
    private static List<(IResourceLocator Locator, string Key)> catalogKeys;

    /// <summary>
    /// Opens every file of the catalog whose key holds the name. A name that ends in an
    /// underscore opens only the file called exactly that name with ".bundle".
    /// </summary>
    private static IEnumerator Open(string bundle)
    {
        var found = new List<IResourceLocation>();
        if (catalogKeys == null)
        {
            catalogKeys = new List<(IResourceLocator, string)>();
            using (Clock.Time(""))
                foreach (var locator in Addressables.ResourceLocators)
                    foreach (var k in locator.Keys)
                        if (k is string key) catalogKeys.Add((locator, key));
        }
        // Example: "boss_" keeps only locations whose file is "boss.bundle". "boss" opens every
        // file location whose key contains "boss", ignoring case.
        string exact = bundle.EndsWith("_") ? bundle.TrimEnd('_') + ".bundle" : null;
        string part = exact != null ? bundle.TrimEnd('_') : bundle;
        foreach (var (locator, key) in catalogKeys)
        {
            if (key.IndexOf(part, StringComparison.OrdinalIgnoreCase) < 0) continue;
            // Resolving as IAssetBundleResource keeps only keys that lead to files, and skips keys
            // for single assets.
            if (!locator.Locate(key, typeof(IAssetBundleResource), out var locations) || locations == null) continue;
            foreach (var loc in locations)
                if (!found.Contains(loc) && (exact == null || string.Equals(Path.GetFileName(loc.InternalId.Replace('\\', '/')), exact, StringComparison.OrdinalIgnoreCase)))
                    found.Add(loc);
        }
        if (found.Count == 0)
        {
            Kit.Log.LogWarning($"borrow: the game's catalog has no file called {bundle}");
            yield break;
        }
        // All matches are provided in one operation. On failure nothing is added, and the name
        // stays in openedNames, so it is not opened again.
        var open = Addressables.ResourceManager.ProvideResources<IAssetBundleResource>(found);
        yield return open;
        if (open.Status != AsyncOperationStatus.Succeeded || open.Result == null) yield break;
        foreach (var resource in open.Result)
        {
            var file = resource?.GetAssetBundle();
            // Files joined here are searched by FindLoaded directly and indexed by IndexFiles.
            if (file != null) opened.Add(file);
        }
    }
}
