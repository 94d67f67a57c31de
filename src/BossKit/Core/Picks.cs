/*
 * Named sound cues. Load reads picks.json beside the plug-in: each cue's name with the clips it
 * picks from, found by name like any other clip (the kit's own pack or the game's). Play, Say and
 * Start pick one of a cue's clips at random each time; for a cue it doesn't hold, or one none of
 * whose clips is loaded, they play the fallback game clip the caller names, and nothing when none
 * is named.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace BossKit.Core;

/// <summary>
/// Sound cues by name, each a choice of clips, with a game clip to fall back on.
/// </summary>
internal static class Picks
{
    /// <summary>The cue file, beside the plug-in.</summary>
    private const string CueFile = "picks.json";

    /// <summary>Each cue's clip names, as the file lists them.</summary>
    private static readonly Dictionary<string, string[]> cues = new();

    /// <summary>Cues already reported as having no clip loaded, so each is reported once.</summary>
    private static readonly HashSet<string> silent = new();

    /// <summary>
    /// Reads the cues afresh from picks.json in dir: { "cue": ["clip", ...], ... }. A missing or
    /// unreadable file leaves no cues, so every sound is its fallback.
    /// </summary>
    public static void Load(string dir)
    {
        cues.Clear();
        var path = Path.Combine(dir, CueFile);
        if (!File.Exists(path)) { Kit.Log.LogWarning($"picks: no {CueFile} in {dir}; every cue plays the game's own sound"); return; }
        try
        {
            foreach (var cue in JObject.Parse(File.ReadAllText(path)).Properties())
            {
                // A cue that lists no clip names is left out, so Has says no and its fallback plays.
                var names = (cue.Value as JArray ?? new JArray()).Select(x => (string)x).Where(x => !string.IsNullOrEmpty(x)).ToArray();
                if (names.Length > 0) cues[cue.Name] = names!;
                else Kit.Log.LogWarning($"picks: {cue.Name} names no clips; left out");
            }
        }
        catch (Exception e) { cues.Clear(); Kit.Log.LogWarning($"picks: {CueFile} unreadable ({e.Message}); every cue plays the game's own sound"); }
    }

    /// <summary>Whether this cue is held.</summary>
    public static bool Has(string key) => cues.ContainsKey(key);

    /// <summary>A one-shot of the cue, or of the fallback, at a point.</summary>
    public static void Play(string key, Vector3 at, float volume = 1f, string? fallback = null, float pitch = 1f, GameObject? who = null)
    {
        // Debug builds say which cue sounded, and for whom.
        Kit.Info($"picks: {key}{(who != null ? " for " + who.name : "")}");
        Sound.Play(Clip(key, fallback), at, pitch, volume);
    }

    /// <summary>
    /// A line on a voice: the voice source stops what it was saying and says this instead. Without a
    /// voice the line is a one-shot at the point.
    /// </summary>
    public static void Say(string key, AudioSource? voice, Vector3 at, float volume = 1f, string? fallback = null, float pitch = 1f, GameObject? who = null)
    {
        Kit.Info($"picks: {key}{(who != null ? " for " + who.name : "")}");
        var clip = Clip(key, fallback);
        if (clip == null) return;
        if (voice == null) { Sound.Play(clip, at, pitch, volume); return; }
        voice.Stop();
        voice.clip = clip;
        voice.pitch = pitch;
        voice.volume = Mathf.Clamp01(volume);
        voice.Play();
    }

    /// <summary>A started sound the caller can stop or fade; null when there is nothing to play.</summary>
    public static Sound.Playing Start(string key, Vector3 at, float volume = 1f, string? fallback = null, float pitch = 1f, float delay = 0f)
        => Sound.Start(Clip(key, fallback), at, pitch, volume, delay);

    /// <summary>
    /// One of the cue's loaded clips at random; the fallback, found the way Sound finds any clip,
    /// when the cue is not held or none of its clips is loaded.
    /// </summary>
    private static AudioClip? Clip(string key, string? fallback)
    {
        if (cues.TryGetValue(key, out var names))
        {
            var loaded = names.Select(n => Sound.Pick(n)).Where(c => c != null).ToArray();
            if (loaded.Length > 0) return loaded[UnityEngine.Random.Range(0, loaded.Length)];
            if (silent.Add(key)) Kit.Log.LogWarning($"picks: none of {key}'s clips is loaded");
        }
        return fallback != null ? Sound.Pick(fallback, fallback) : null;
    }
}
