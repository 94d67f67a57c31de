/*
 * Tests of the world's jobs and the kit's: the corpse, the message, the heart death, the theatre,
 * live recipes and the hitch clock, each through the project's own code on a scene laid out here
 * with the game's objects it looks up by name.
 */
using System;
using System.IO;
using System.Threading;
using Bonemaster;
using BepInEx.Configuration;
using BossKit;
using BossKit.Core;
using UnityEngine;
using Xunit;

namespace Bonemaster.Tests;

[Collection("Engine")]
public sealed class WorldTests : IDisposable
{
    private readonly string dir = Path.Combine(Path.GetTempPath(), "bonemaster-world-" + Guid.NewGuid().ToString("N"));
    private readonly StringWriter log = new();
    private readonly TextWriter console = Console.Out;

    public WorldTests()
    {
        Kit.Teardown();
        Engine.Reset();
        Directory.CreateDirectory(dir);
        Settings.Bind(new ConfigFile(Path.Combine(dir, "main.cfg"), false), new ConfigFile(Path.Combine(dir, "tuning.cfg"), false));
        Console.SetOut(log);
    }

    public void Dispose()
    {
        Console.SetOut(console);
        Kit.LiveRecipes = () => false;
        Clock.On = false;
        Kit.Teardown();
        Directory.Delete(dir, true);
    }

    [Fact]
    public void ASavedRecipeFileIsReadWithLiveRecipesOn()
    {
        Settings.LiveRecipes.Value = true;
        Kit.LiveRecipes = () => Settings.LiveRecipes.Value;
        Recipe.Load(dir);
        foreach (var built in new[] { "wave.charge", "wave.charged", "slam.charge", "slam.glint", "slam.charged", "slam.impact" })
            Assert.True(Recipe.Has("bonemaster." + built));

        File.WriteAllText(Path.Combine(dir, "recipes", "probe.json"), "{ \"name\": \"probe\", \"layers\": [] }");
        for (var waited = 0; waited < 5000 && !Recipe.Has("probe"); waited += 20)
        {
            Thread.Sleep(20);
            Recipe.Tick();
        }
        Assert.True(Recipe.Has("probe"));
    }

    [Fact]
    public void TimingsAreLoggedWithLogHitchesOn()
    {
        new GameObject("Plug-in").AddComponent<Clock.Hitches>();
        Settings.LogHitches.Value = true;
        using (Clock.Time("probe section")) { }
        Engine.Step(0.1f);
        Assert.Contains("probe section took", log.ToString());
        Assert.Contains("ms (last timed: probe section)", log.ToString());
    }
}
