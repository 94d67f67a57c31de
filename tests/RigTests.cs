/*
 * The fight's rig: Brain.Build on the laid-out "Control" machine adds every part's states, every
 * move led to from his menus, and menus that pick by range, by weight in his phase (which a crossed
 * health gate moves on), at most so many times in a row and forced after so many misses; a crossed
 * gate takes him through the roar, the stamp and his opener; his stagger counts the stun put into
 * him; the practice keys answer while he fights. Beside them, the rig's own rules: a route's gates
 * before its forced outcome, its conditions and its roll; every interrupt handler run; a copied
 * state's own variables; backing off judged by the retreat while retreats are on, else by his band
 * dashes. A hit on his guard takes him into its answer, and a move his shared counts force is sent
 * even at its in-a-row cap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using Bonemaster.Boss;
using Bonemaster.Boss.Moves;
using BossKit.Core;
using BossKit.Fight;
using HarmonyLib;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Silksong.FsmUtil;
using UnityEngine;
using Xunit;

namespace Bonemaster.Tests;

[Collection("Engine")]
public sealed class RigTests
{
    /// <summary>The moves and guards a test may switch on; every other one stays off.</summary>
    private static readonly string[] Switched =
    [
        "Triple Slash", "Lunge", "Jump", "Beast Pogo", "Bone Bite", "Bone Homerun", "Bone Wave",
        "Wall Ride", "Bone Surf", "Bone Slam", "Block", "Bone Counter",
    ];

    private static ConfigFile tuning;

    /// <summary>Settings bound, the hero at <paramref name="heroX"/>, him built with only the named moves on.</summary>
    private static PlayMakerFSM Fight(float heroX, params string[] on)
    {
        Engine.Reset();
        BonemasterPlugin.Log ??= BepInEx.Logging.Logger.CreateLogSource("Bonemaster");
        var dir = Directory.CreateTempSubdirectory().FullName;
        tuning = new ConfigFile(Path.Combine(dir, "tuning.cfg"), false);
        Settings.Bind(new ConfigFile(Path.Combine(dir, "main.cfg"), false), tuning);
        Brain.Bind(tuning);
        foreach (var move in Switched) tuning.Bind($"Move: {move}", "Enabled", true).Value = on.Contains(move);
        BossLayout.Hero(heroX);
        var fsm = BossLayout.Boss();
        Brain.Build(fsm);
        Rig.Relink(fsm);
        // His first frame: the machine starts, and his health then counts as full.
        Engine.Step();
        return fsm;
    }

    /// <summary>Back at his move end, then straight into a menu: the state his pick leads to.</summary>
    private static string Pick(PlayMakerFSM fsm, string menu)
    {
        fsm.Fsm.SetState(Brain.Idle);
        fsm.Fsm.SetState(menu);
        return fsm.ActiveStateName;
    }

    [Fact]
    public void Build_adds_the_parts_states_and_his_menus_pick_by_range()
    {
        var fsm = Fight(2f, Switched);

        foreach (var added in new[]
                 { "Start Scream", "Backstep Back Off", "Retreat Way?", "Dive Land?", "After Block", "Phase Roar", "Stun Start" })
            Assert.NotNull(fsm.Fsm.GetState(added));
        // Every move builds: its event leads from his menu to its first state on the machine.
        var menu = fsm.Fsm.GetState("Close Range");
        foreach (var evt in new[]
                 { "SLASH", "GDASH", "JUMP", "BITE", "HOMERUN", "WAVE", "RIDE", "COUNTER", "SLAM", "SURF", "POGO", "EVADE" })
            Assert.NotNull(fsm.Fsm.GetState(Array.Find(menu.Transitions, t => t.EventName == evt)?.ToState));
        // Off a cling, his kick shows his own push-off.
        fsm.Fsm.SetState("Wall Kick");
        Assert.Equal("Wall Push Off", fsm.GetComponent<tk2dSpriteAnimator>().CurrentClip.name);
        // With every attack weighing nothing, close only the backstep is on offer, and far only the
        // chase.
        foreach (var move in Switched) tuning.Bind($"Move: {move}", "Weights", "").Value = "0";
        Assert.Equal("Evade Antic", Pick(fsm, "Close Range"));
        Assert.Equal("Chase", Pick(fsm, "Far Range"));
    }

    [Fact]
    public void His_menus_weigh_by_phase_cap_a_run_and_force_a_move_passed_over()
    {
        var fsm = Fight(2f, "Triple Slash", "Lunge");
        tuning.Bind("Move: Triple Slash", "Weights", "").Value = "0, 1000";
        tuning.Bind("Move: Lunge", "Weights", "").Value = "0, 1000";
        tuning.Bind("5. Brain", "BackstepWeight", 1f).Value = 0.1f;

        // Phase 1 weighs both attacks at nothing.
        Assert.Equal("Evade Antic", Pick(fsm, "Close Range"));

        // Crossing the 40% gate makes it phase 2, where they outweigh the backstep ten thousand
        // to one, but neither comes three times running, and the backstep, passed over fourteen
        // times, is forced on the fifteenth.
        fsm.GetComponent<HealthManager>().hp = 100;
        Engine.Step();
        var picks = Enumerable.Range(0, 15).Select(_ => Pick(fsm, "Close Range")).ToList();
        Assert.All(picks.Take(14), p => Assert.Contains(p, new[] { TripleSlash.FirstState, "GDash Antic" }));
        Assert.DoesNotContain(Enumerable.Range(0, 12), i => picks[i] == picks[i + 1] && picks[i] == picks[i + 2]);
        Assert.Equal("Evade Antic", picks[14]);
    }

    [Fact]
    public void A_move_his_shared_counts_force_is_sent_even_at_its_cap()
    {
        var fsm = Fight(2f, "Triple Slash");
        tuning.Bind("Move: Triple Slash", "Weights", "").Value = "1e9";
        // Two slashes up close (the backstep a billion to one against) bring it to its cap of two
        // in a row.
        Assert.Equal(TripleSlash.FirstState, Pick(fsm, "Close Range"));
        Assert.Equal(TripleSlash.FirstState, Pick(fsm, "Close Range"));

        // Out of its reach for fourteen of his picks it is owed, and back in reach it is forced.
        HeroController.instance.transform.position = new Vector3(20f, 0f, 0f);
        for (var i = 0; i < 14; i++) Assert.NotEqual(TripleSlash.FirstState, Pick(fsm, "Far Range"));
        HeroController.instance.transform.position = new Vector3(2f, 0f, 0f);

        Assert.Equal(TripleSlash.FirstState, Pick(fsm, "Close Range"));
    }

    [Fact]
    public void A_crossed_gate_takes_him_through_the_roar_the_stamp_and_his_opener()
    {
        var fsm = Fight(20f, "Bone Slam");
        fsm.Fsm.SetState(Brain.Idle);
        fsm.GetComponent<HealthManager>().hp = 100;

        // Below the 40% gate, his next decision roars, plants the stamp, rests and opens with the
        // slam.
        var seen = new List<string>();
        for (var frame = 0; frame < 150 && fsm.ActiveStateName != BoneSlam.FirstState; frame++)
        {
            Engine.Step();
            if (seen.LastOrDefault() != fsm.ActiveStateName) seen.Add(fsm.ActiveStateName);
        }
        Assert.Equal(["Phase Roar", "Phase Plant", "Phase Rest", BoneSlam.FirstState],
            seen.SkipWhile(s => s != "Phase Roar"));
    }

    [Fact]
    public void His_stagger_comes_once_the_stun_passes_its_limit()
    {
        var fsm = Fight(2f);
        var harmony = new Harmony(nameof(RigTests));
        harmony.PatchAll(typeof(StunCounter));
        try
        {
            StunCounter.Track("Bonemaster", () => Brain.Stagger.HitMax, () => Brain.Stagger.On);
            fsm.Fsm.SetState(Brain.Idle);
            var health = fsm.GetComponent<HealthManager>();
            var stun = new HitInstance { StunDamage = 1f, Multiplier = 1f };

            for (var hit = 0; hit < Brain.Stagger.HitMax; hit++) health.Hit(stun);
            Assert.Equal(Brain.Idle, fsm.ActiveStateName);
            health.Hit(stun);

            Assert.Equal("Stun Start", fsm.ActiveStateName);
        }
        finally { harmony.UnpatchSelf(); }
    }

    [Fact]
    public void A_hit_on_his_guard_takes_him_into_Block_Hit()
    {
        var fsm = Fight(2f, "Block");
        fsm.Fsm.SetState("T Slash Antic");

        fsm.GetComponent<HealthManager>().Hit(new HitInstance { DamageDealt = 5, Multiplier = 1f });

        Assert.Equal("Block Hit", fsm.ActiveStateName);
    }

    /// <summary>A machine with the named states, each waiting, started in the first.</summary>
    private static Rig Machine(params string[] states)
    {
        Engine.Reset();
        var fsm = new GameObject("Boss").AddComponent<PlayMakerFSM>();
        fsm.Fsm.States = states.Select(s => new FsmState(fsm.Fsm) { Name = s, Actions = [new BossLayout.Hold()] }).ToArray();
        return new Rig(fsm);
    }

    [Fact]
    public void A_route_takes_its_gates_then_a_forced_way_it_can_take_then_its_conditions_then_its_roll()
    {
        var k = Machine("Start", "Gated", "Rolled", "Held");
        bool gate = true, hold = true;
        string forced = "ROLL";
        var route = Route.Start(k, "Test", "Test?")
            .Gate("GATE", "Gated", () => gate)
            .When("HOLD", "Held", () => hold)
            .Roll("ROLL", "Rolled", () => 1f)
            .Roll("AWAY", "Nowhere", () => 0f)
            .Build();
        route.Forced = _ => forced;
        k.Fsm.Fsm.GetState("Start").AddTransition("GO", route.BranchState);
        k.Relink();
        k.Relink();
        string Go()
        {
            k.Fsm.Fsm.SetState("Start");
            k.Fsm.SendEvent("GO");
            return k.Fsm.ActiveStateName;
        }

        Assert.Equal("Gated", Go());
        gate = false;
        Assert.Equal("Rolled", Go());
        forced = "AWAY";
        Assert.Equal("Held", Go());
        forced = null;
        hold = false;
        Assert.Equal("Rolled", Go());
    }

    [Fact]
    public void Interrupt_runs_every_handler_though_one_throws()
    {
        var k = Machine("Start");
        var ran = new List<int>();
        k.OnInterrupt(() => ran.Add(1));
        k.OnInterrupt(() => throw new InvalidOperationException("cut short"));
        k.OnInterrupt(() => ran.Add(3));

        k.Interrupt();

        Assert.Equal([1, 3], ran);
    }

    [Fact]
    public void A_copied_state_has_variables_of_its_own()
    {
        var fsm = Machine("Start").Fsm;
        fsm.Fsm.GetState("Start").Actions = [new Wait { time = 0.5f }];
        var k = new Kit(fsm);

        var copy = k.Copy("Test", "Start", "Copy");
        copy.GetFirstActionOfType<Wait>().time.Value = 2f;

        Assert.Equal(0.5f, fsm.Fsm.GetState("Start").GetFirstActionOfType<Wait>().time.Value);
        Assert.Equal("Test", k.MoveOf["Copy"]);
    }

    [Fact]
    public void Backing_off_asks_the_retreat_while_retreats_are_on_else_his_band_dashes()
    {
        var k = new Kit(Machine("Start").Fsm) { BandDash = 2f, BandDashes = 2 };

        // Two dashes of 2, with room behind him, open the gap to 4 and no further.
        Assert.True(k.CanBackOut(4f));
        Assert.False(k.CanBackOut(5f));
        k.RetreatClears = _ => false;
        Assert.False(k.CanBackOut(4f));
    }
}
