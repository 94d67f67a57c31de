/*
 * Jobs 1 and 2: the plug-in started as the loader starts it. Awake binds the player's settings
 * file and the tuning file, patches the game and registers the builder of his machine; the player's file is
 * written and read back within its ranges and lists; OnDestroy takes the patches back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Bonemaster;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace Bonemaster.Tests;

[Collection("Engine")]
public class PluginTests : IDisposable
{
    private readonly string config;
    private BonemasterPlugin plugin;

    public PluginTests()
    {
        Engine.Reset();
        string home = Path.Combine(Path.GetTempPath(), "bonemaster-tests-" + Guid.NewGuid().ToString("N"));
        config = Path.Combine(home, "config");
        BepInEx.Paths.ConfigPath = config;
        BepInEx.Paths.PluginPath = Path.Combine(home, "plugins");
        Directory.CreateDirectory(config);
        Directory.CreateDirectory(BepInEx.Paths.PluginPath);
    }

    public void Dispose()
    {
        if (plugin != null) UnityEngine.Object.Destroy(plugin.gameObject);
        Engine.Step();
    }

    private string PlayerFile => Path.Combine(config, BonemasterPlugin.Id + ".cfg");
    private string TuningFile => Path.Combine(config, BonemasterPlugin.Id + ".tuning.cfg");

    private void Load() => plugin = new GameObject("BepInEx_Manager").AddComponent<BonemasterPlugin>();

    [Fact]
    public void Awake_writes_the_players_file_reads_the_tuning_file_and_OnDestroy_takes_the_patches_back()
    {
        const string tuning = "[9. Development]\nLiveRecipes = true\n";
        File.WriteAllText(TuningFile, tuning);
        Load();

        string written = File.ReadAllText(PlayerFile);
        foreach (string section in new[] { "[1. General]", "[2. Arena]", "[3. Boss]" })
            Assert.Contains(section, written);
        Assert.Contains("Health = 1800", written);
        Assert.DoesNotContain("[9. Development]", written);
        Assert.True(BossKit.Kit.LiveRecipes());
        Assert.Equal(tuning, File.ReadAllText(TuningFile));
        // His "Control" machine is built by the registered builder when it starts.
        var boss = BossLayout.Boss();
        Engine.Step();
        Assert.NotNull(boss.Fsm.GetState("Phase Roar"));

        var start = AccessTools.Method(typeof(PlayMakerFSM), nameof(PlayMakerFSM.Start));
        Assert.Contains(BonemasterPlugin.Id, Harmony.GetPatchInfo(start).Owners);
        UnityEngine.Object.Destroy(plugin.gameObject);
        plugin = null;
        Engine.Step();
        Assert.DoesNotContain(BonemasterPlugin.Id, (IEnumerable<string>)Harmony.GetPatchInfo(start)?.Owners ?? new string[0]);
    }

    [Fact]
    public void Values_out_of_range_or_off_the_list_are_read_back_within_them()
    {
        File.WriteAllText(PlayerFile, "[2. Arena]\nPlaceAt = 1.2\n\n[3. Boss]\nShade = Purple\n");
        Load();

        Assert.Equal(0.9f, Settings.PlaceAt.Value);
        Assert.Equal("Stock", Settings.Shade.Value);
    }
}
