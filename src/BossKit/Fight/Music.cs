/*
 * Replaces a fight's room music with one of the game's music cues and blends that cue's layers per
 * phase through the game's music mixer snapshots. Bind must run first. It creates the toggle, one
 * mix setting per phase and the fade time, and asks World.Borrow for the cue and the layer clip.
 * Stage then hands the cue and the phase 1 snapshot to the battle scene when the fight starts.
 * Phase later blends to a phase's snapshot, but only while that cue is the one playing.
 */
using System;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Audio;

namespace BossKit.Fight;

/// <summary>
/// The fight's music: one of the game's music cues played in place of the room's own
/// music. Its layers are mixed by the game's music mixer snapshots, one configured mix
/// per phase ("Phase{N}"): the first one from the fight's start, each later one from
/// that phase on. The cue and its layer clip are borrowed from the game's files when
/// the config is bound.
/// </summary>
internal sealed class Music(string section, string toggleKey, string cue, string layer,
    string[] cueFiles, string layerFile, string[]? mixes, string? toggleText = null)
{
    private readonly string section = section, toggleKey = toggleKey, toggleText = toggleText
        ?? $"The fight plays the game's \"{cue}\" in place of the room's own music, its layers brought in phase by phase on the beat. Off: the room's own music.";
    private readonly string cue = cue, layer = layer, layerFile = layerFile;
    /// <summary>
    /// A null or empty mixes list still yields one phase mixed as "Normal", so Bind always creates
    /// at least one Phase setting.
    /// </summary>
    private readonly string[] cueFiles = cueFiles, mixes = mixes is { Length: > 0 } ? mixes : ["Normal"];
    private ConfigEntry<bool> on = null!;
    private ConfigEntry<float> fade = null!;
    private ConfigEntry<string>[] phaseMix = [];

    public void Bind(ConfigFile config)
    {
        on = config.Bind(section, toggleKey, true, toggleText);
        phaseMix = new ConfigEntry<string>[mixes.Length];
        for (var i = 0; i < mixes.Length; i++)
            phaseMix[i] = config.Bind(section, $"Phase{i + 1}", mixes[i],
                $"The mix " + (i == 0 ? "in phase 1" : $"from the phase {i + 1} roar")
                + ". The game's mixes: Main Only (the main layer), Normal (main and percussion), Main and Action (main and the big layer: the Broodmother's), Action (all three: Groal's), Action Only, Action and Sub, Sub Area (percussion only).");
        fade = config.Bind(section, "Fade", 2f, new ConfigDescription("", new AcceptableValueRange<float>(0f, 5f)));
        World.Borrow.Ask<AudioClip>(layer, layerFile);
        // The first cue file is passed as the main source and the rest as further files; with no
        // cue files the cue is never asked for.
        if (cueFiles.Length > 0)
            World.Borrow.Ask<MusicCue>(cue, cueFiles[0],
                [.. System.Linq.Enumerable.Skip(cueFiles, 1)]);
    }

    /// <summary>
    /// False until Bind has run, because on is still null before then.
    /// </summary>
    public bool On => on != null && on.Value;

    /// <summary>The audio manager's private music mixer.</summary>
    private static readonly AccessTools.FieldRef<AudioManager, AudioMixer> MusicMixer =
        AccessTools.FieldRefAccess<AudioManager, AudioMixer>("musicMixer");

    /// <summary>
    /// Out-of-range phases clamp to the nearest setting. With three mixes, phase 0 uses Phase1 and
    /// phase 5 uses Phase3. Before Bind the array is empty, so "Normal" is used.
    /// </summary>
    private string MixFor(int phase) => phaseMix.Length == 0
        ? "Normal"
        : phaseMix[Mathf.Clamp(phase, 1, phaseMix.Length) - 1].Value;

    /// <summary>The game's music mixer's snapshot of this name ('Action and Sub', 'Normal',
    /// 'Main Only'...), or null with a warning.</summary>
    private static AudioMixerSnapshot? Snapshot(string name)
    {
        var am = GameManager.instance != null ? GameManager.instance.AudioManager : null;
        var mix = am != null ? MusicMixer(am) : null;
        // Every step is null-guarded, so a missing game manager, audio manager, mixer or snapshot
        // all end in the warning and a null result.
        var s = mix != null ? mix.FindSnapshot(name) : null;
        if (s == null) Kit.Log.LogWarning($"music: the game's music mixer has no mix called \"{name}\"");
        return s;
    }

    /// <summary>Called at the fight's start: the battle starts the cue, in the phase 1 mix.</summary>
    public void Stage(BattleScene battle)
    {
        if (battle == null || !On) return;
        var c = World.Borrow.Get<MusicCue>(cue);
        if (c == null) { Kit.Log.LogWarning($"music: {cue} was not loaded; the room keeps its own music"); return; }
        // The cue is set even when the snapshot is not found; in that case the battle keeps its
        // own start snapshot.
        battle.musicCueStart = c;
        var snap = Snapshot(MixFor(1));
        if (snap != null)
            battle.snapshotStart = snap;
    }

    /// <summary>A phase change: blends to the phase's mix over the fade time. A no-op
    /// while the fight's cue is not the one playing.</summary>
    public void Phase(int phase)
    {
        if (!On) return;
        var am = GameManager.instance != null ? GameManager.instance.AudioManager : null;
        // The check compares by cue name, so Phase does nothing before the fight's cue starts or
        // after other music has taken over.
        if (am == null || am.CurrentMusicCue == null || am.CurrentMusicCue.name != cue) return;
        var snap = Snapshot(MixFor(phase));
        if (snap != null)
            am.ApplyMusicSnapshot(snap, 0f, Mathf.Max(0f, fade.Value));
    }
}
