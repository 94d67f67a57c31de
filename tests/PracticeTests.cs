/*
 * Jobs 12 and 13: the practice tools and the tuner window, set in the tuning file of the plug-in
 * as the loader starts it, with his "Control" machine built when it starts. Practice spams a move
 * from his menus, locks the phase and either health, plays a recipe and says so on the status
 * line; the keys F7/F8/F9 cycle them. A hooked state lacking the move's way gets one to where
 * the move's event mostly leads, sends once a frame, and a forced route must be one he can take.
 * The tuner opens by TunerOpen or its key, offers a tab per tuned section and one under Other…,
 * edits entries in place and puts the cursor back when it closes.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using Bonemaster.Boss;
using BossKit.Core;
using BossKit.Fight;
using HutongGames.PlayMaker;
using Silksong.FsmUtil;
using UnityEngine;
using Xunit;

namespace Bonemaster.Tests;

[Collection("Engine")]
public sealed class PracticeTests : IDisposable
{
    private BonemasterPlugin plugin;

    public void Dispose()
    {
        if (plugin != null) UnityEngine.Object.Destroy(plugin.gameObject);
        Engine.Step();
    }

    /// <summary>The plug-in started over a tuning file holding <paramref name="tuning"/>.</summary>
    private void Load(string tuning)
    {
        Engine.Reset();
        var home = Directory.CreateTempSubdirectory().FullName;
        BepInEx.Paths.ConfigPath = Path.Combine(home, "config");
        BepInEx.Paths.PluginPath = Path.Combine(home, "plugins");
        Directory.CreateDirectory(BepInEx.Paths.ConfigPath);
        Directory.CreateDirectory(BepInEx.Paths.PluginPath);
        File.WriteAllText(Path.Combine(BepInEx.Paths.ConfigPath, BonemasterPlugin.Id + ".tuning.cfg"), tuning);
        plugin = new GameObject("BepInEx_Manager").AddComponent<BonemasterPlugin>();
    }

    /// <summary>The plug-in started over the tuning, the hero close by, him built as his machine starts.</summary>
    private PlayMakerFSM Fight(string tuning)
    {
        Load("[0. Practice]\n" + tuning);
        BossLayout.Hero(2f);
        var fsm = BossLayout.Boss();
        Engine.Step();
        return fsm;
    }

    [Fact]
    public void Practice_in_the_tuning_file_spams_his_move_from_his_menu_locks_his_phase_and_says_so()
    {
        var fsm = Fight("SpamMove = Lunge\nLockPhase = 2\n");
        var forced = Brain.Practice.Forced;

        fsm.Fsm.SetState(Brain.Idle);
        fsm.Fsm.SetState("Close Range");
        Engine.Step();

        Assert.Equal("GDash Antic", fsm.ActiveStateName);
        Assert.Equal(forced + 1, Brain.Practice.Forced);
        // Phase 2 of his 300 begins at 40%: his health is held within it.
        Assert.Equal(120, fsm.GetComponent<HealthManager>().hp);
        Assert.Contains(Engine.Labels, l => l.StartsWith($"PRACTICE: spam Lunge ({forced + 1} picks) · phase 2 locked"));
    }

    [Fact]
    public void F7_F8_and_F9_cycle_the_move_the_phase_and_both_health_locks_which_hold_his_and_refill_yours()
    {
        var fsm = Fight("LockYourHealth = true\n");
        var health = fsm.GetComponent<HealthManager>();
        PlayerData.instance = new PlayerData { CurrentMaxHealth = 5 };

        Engine.Press(KeyCode.F7);
        Engine.Press(KeyCode.F8);
        Engine.Step();
        Assert.Equal("Triple Slash", Brain.Practice.Spamming);
        Assert.Equal(1, Brain.Practice.PhaseLock);
        // Two phases: past the last the lock goes back to none.
        Engine.Press(KeyCode.F8);
        Engine.Step();
        Engine.Press(KeyCode.F8);
        Engine.Step();
        Assert.Equal(0, Brain.Practice.PhaseLock);

        // One lock on: F9 turns both on. His health is held at 100 at least, yours refilled.
        Engine.Press(KeyCode.F9);
        health.hp = 40;
        PlayerData.instance.health = 1;
        Engine.Step();
        Assert.Equal(100, health.hp);
        Assert.Equal(5, PlayerData.instance.health);

        // Both on: F9 turns both off.
        Engine.Press(KeyCode.F9);
        health.hp = 40;
        PlayerData.instance.health = 1;
        Engine.Step();
        Assert.Equal(40, health.hp);
        Assert.Equal(1, PlayerData.instance.health);
    }

    [Fact]
    public void The_recipe_plays_on_him_every_RecipeEvery_seconds_while_he_lives()
    {
        var fsm = Fight("PlayRecipe = bonemaster.slam.glint\nRecipeEvery = 0.5\n");
        int Playing() => UnityEngine.Object.FindObjectsByType<Recipe.Player>(FindObjectsInactive.Include, FindObjectsSortMode.None)
            .Count(p => p.name == "Recipe bonemaster.slam.glint");

        Engine.Steps(4, 0.25f);
        Assert.Equal(2, Playing());

        fsm.GetComponent<HealthManager>().hp = 0;
        Engine.Steps(4, 0.25f);
        Assert.Equal(2, Playing());
    }

    [Fact]
    public void A_hooked_state_gets_a_way_to_where_the_move_mostly_leads_sends_once_a_frame_and_forces_only_a_route_he_has()
    {
        Engine.Reset();
        var fsm = new GameObject("Boss").AddComponent<PlayMakerFSM>();
        fsm.Fsm.States = new[] { "Menu", "Near", "Far", "Attack", "Dodge" }
            .Select(s => new FsmState(fsm.Fsm) { Name = s, Actions = [new BossLayout.Hold()] }).ToArray();
        fsm.Fsm.StartState = "Near";
        // GO leads to Attack twice and to Dodge once; Menu has no way for it.
        fsm.Fsm.GetState("Near").AddTransition("GO", "Attack");
        fsm.Fsm.GetState("Far").AddTransition("GO", "Attack");
        fsm.Fsm.GetState("Attack").AddTransition("GO", "Dodge");
        var k = new Rig(fsm);
        var practice = new Practice("P", ("Attack", "GO"));
        var config = new ConfigFile(Path.Combine(Directory.CreateTempSubdirectory().FullName, "p.cfg"), false);
        practice.Bind(config);
        config.Bind("P", "SpamMove", Practice.Off).Value = "Attack";
        config.Bind("P", "ForceRoute", Practice.Off).Value = "Dodge";
        practice.Hook(k, "Menu");
        k.Relink();
        Engine.Step();

        fsm.Fsm.SetState("Menu");
        Assert.Equal("Attack", fsm.ActiveStateName);
        // Back in the same frame: nothing more is sent.
        fsm.Fsm.SetState("Menu");
        Assert.Equal("Menu", fsm.ActiveStateName);
        Assert.Equal(1, practice.Forced);

        Assert.Equal("Dodge", practice.RouteOutcome(["Attack", "Dodge"]));
        Assert.Null(practice.RouteOutcome(["Attack"]));
    }

    [Fact]
    public void TunerOpen_opens_it_with_a_tab_per_tuned_section_whose_entries_it_edits_and_its_key_closes_it()
    {
        Cursor.visible = false;
        Load("[0. Practice]\nSpamMove = Triple Slash\nTunerOpen = true\n");
        Engine.Step();
        Assert.True(Cursor.visible);
        Assert.Contains("Tuner (F6 closes)", Engine.Labels);

        // Triple Slash brings Wall Ride's section; its one tickbox is Enabled.
        Engine.Click("Wall Ride");
        Engine.Step();
        Engine.Click("yes");
        Engine.Step();
        Assert.False(Brain.Ride.Enabled);

        Engine.Press(KeyCode.F6);
        Engine.Step();
        Assert.False(Cursor.visible);
    }

    [Fact]
    public void With_nothing_spammed_a_section_picked_under_Other_stays_shown_and_its_reset_puts_back_the_defaults()
    {
        Load("[0. Practice]\nTunerOpen = true\n");
        Engine.Step();

        Engine.Click("Other…");
        Engine.Step();
        Engine.Click("Wall Ride");
        Engine.Step();
        Engine.Click("yes");
        Engine.Step();
        Assert.False(Brain.Ride.Enabled);

        Engine.Click("↺");
        Engine.Step();
        Assert.True(Brain.Ride.Enabled);
    }
}
