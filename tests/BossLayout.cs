/*
 * Lays out what the fight is built on and the project does not hold: the game's boss, as an object
 * named "Bonemaster" with his health, his sheet of drawings, his stock clips and his "Control"
 * machine of stock states, and a hero to fight him, with her crest's clips loaded. Each stock state waits until it is sent on; the few whose stock actions
 * the parts read or rewrite carry those actions. His range check sends him to "Close Range" with
 * the hero within CloseWithin, else to "Far Range", as his stock check does.
 */
using System;
using System.Linq;
using BossKit.Core;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Silksong.FsmUtil;
using UnityEngine;

namespace Bonemaster.Tests;

/// <summary>The game's boss and a hero, laid out for the fight to be built on.</summary>
internal static class BossLayout
{
    public const float CloseWithin = 5f;

    /// <summary>A stock action that never finishes: its state waits there.</summary>
    internal sealed class Hold : FsmStateAction
    {
    }

    /// <summary>His stock states that the parts adopt, copy or lead into.</summary>
    private static readonly string[] Stock =
    [
        "Init", "Startle", "Idle", "Check Range", "Close Range", "Far Range", "Above Range", "Recover",
        "Sing", "Sing End", "Evade Antic", "Evade", "Evade Skid", "Evade End", "Evade Edge", "Chase",
        "Block", "Block Hit", "Block End", "T Slash Antic", "Triple Slash 1", "Triple Slash 2",
        "Triple Slash 3", "Triple Slash 4", "Triple Slash 5", "Triple Slash Recover", "End Slash?",
        "GDash Antic", "GDash", "GDash Away", "DashSlash Antic", "GDash Slash", "Dash Slash",
        "Dash Slash Recover", "Long Slash Recover?", "Skid", "Dive Antic", "Air Dive", "Dive Slash 1",
        "Dive Slash 2", "Dive Slash Recover", "Land", "Jump Antic", "Jump Launch", "Jump Rise",
        "Jump Fall", "Jump Dir", "Wall L", "Wall R", "ADash?",
    ];

    /// <summary>His sheet: each drawing's name, numbered from 0 to the last given.</summary>
    private static readonly (string Name, int Last, int Digits)[] Sheet =
    [
        ("BH_BG_crowd", 3, 4), ("BH_air_antic", 3, 4), ("BH_antic", 2, 4), ("BH_attack_ground", 6, 4),
        ("BH_block_deflect", 3, 4), ("BH_dig_appear", 6, 4), ("BH_dig_away", 8, 4), ("BH_evade", 1, 4),
        ("BH_jump", 7, 4), ("BH_rest_front", 0, 3), ("BH_rest_sentry", 0, 4), ("BH_rest_side", 3, 3),
        ("BH_run", 1, 4), ("BH_skid_to_idle", 3, 4), ("BH_triple_slash", 12, 4), ("BH_turn", 0, 4),
        ("BH_up_slash", 0, 4), ("BH_up_slash_antic", 3, 4), ("BH_wall_grab", 1, 4), ("air_attack", 3, 4),
    ];

    /// <summary>His stock clips that the parts splice from or play, each over drawings of one name.</summary>
    private static readonly (string Clip, string Drawings)[] Clips =
    [
        ("Idle", "BH_rest_side"), ("Camp Idle Side", "BH_rest_side"), ("Antic", "BH_antic"),
        ("Startle Sign", "BH_antic"), ("Evade", "BH_evade"), ("Skid", "BH_skid_to_idle"),
        ("Recover", "BH_skid_to_idle"), ("Camp Startle", "BH_skid_to_idle"), ("Jump Up", "BH_jump"),
        ("Triple Slash", "BH_triple_slash"), ("Crowd Stamp", "BH_BG_crowd"), ("Guard", "BH_block_deflect"),
        ("Dig Out", "BH_dig_appear"),
    ];

    /// <summary>Him, at x 0 on the floor, with his machine not yet started.</summary>
    public static PlayMakerFSM Boss(int hp = 300)
    {
        var boss = new GameObject("Bonemaster");
        boss.AddComponent<HealthManager>().hp = hp;
        var sheet = new GameObject("Sheet").AddComponent<tk2dSpriteCollectionData>();
        sheet.spriteDefinitions = Sheet.SelectMany(d => Enumerable.Range(0, d.Last + 1)
            .Select(i => new tk2dSpriteDefinition { name = d.Name + i.ToString().PadLeft(d.Digits, '0') })).ToArray();
        var library = new GameObject("Library").AddComponent<tk2dSpriteAnimation>();
        library.clips = Clips.Select(c => new tk2dSpriteAnimationClip
        {
            name = c.Clip,
            fps = 12,
            frames = Enumerable.Range(0, sheet.spriteDefinitions.Length)
                .Where(i => sheet.spriteDefinitions[i].name.StartsWith(c.Drawings + "0"))
                .Select(i => new tk2dSpriteAnimationFrame { spriteCollection = sheet, spriteId = i }).ToArray(),
        }).ToArray();
        boss.AddComponent<tk2dSprite>().Collection = sheet;
        boss.AddComponent<tk2dSpriteAnimator>().Library = library;
        var fsm = boss.AddComponent<PlayMakerFSM>();
        fsm.FsmName = "Control";
        fsm.Fsm.States = Stock.Select(name => new FsmState(fsm.Fsm)
        {
            Name = name,
            Actions = name switch
            {
                "Idle" => [new WaitRandom { timeMin = 0.1f, timeMax = 0.1f, finishEvent = FsmEvent.Finished }],
                "Evade" => [new SetVelocityByScale { speed = 10f }, new Wait { time = 0.2f }],
                "T Slash Antic" or "GDash Antic" => [new Tk2dPlayAnimationWithEvents { clipName = "Antic" }, new Hold()],
                "Triple Slash 1" or "Triple Slash 3" or "Triple Slash 5" =>
                    [new Tk2dPlayAnimationWithEvents { clipName = "Triple Slash" }, new SetVelocityByScale { speed = 62f }],
                "Close Range" or "Far Range" or "Above Range" => [new SendRandomEventV4(), new Hold()],
                _ => [new Hold()],
            },
        }).ToArray();
        fsm.Fsm.StartState = "Init";
        fsm.Fsm.GetState("Init").AddTransition("FINISHED", "Idle");
        fsm.Fsm.GetState("Idle").AddTransition("FINISHED", "Check Range");
        var check = fsm.Fsm.GetState("Check Range");
        check.AddTransition("CLOSE", "Close Range");
        check.AddTransition("FAR", "Far Range");
        check.Actions = [new Do { Enter = () => fsm.SendEvent(Mathf.Abs(HeroX() - boss.transform.position.x) < CloseWithin ? "CLOSE" : "FAR") }];
        return fsm;
    }

    /// <summary>Her crest's effect clips that his moves cut from, each of so many frames.</summary>
    private static readonly (string Clip, int Frames)[] Crest =
    [
        ("SpinBall Effect", 5), ("SpinBall Rebound Effect", 3), ("SpinBall Grind Effect", 2),
    ];

    /// <summary>The hero, standing at <paramref name="x"/>, with her crest's library loaded.</summary>
    public static HeroController Hero(float x)
    {
        var sheet = new GameObject("Crest Sheet").AddComponent<tk2dSpriteCollectionData>();
        sheet.spriteDefinitions = Crest.SelectMany(c => Enumerable.Range(0, c.Frames)
            .Select(i => new tk2dSpriteDefinition { name = $"{c.Clip} {i}" })).ToArray();
        new GameObject("Hornet CrestWeapon Warrior Anim").AddComponent<tk2dSpriteAnimation>().clips = Crest
            .Select(c => new tk2dSpriteAnimationClip
            {
                name = c.Clip,
                fps = 12,
                frames = Enumerable.Range(0, c.Frames).Select(i => new tk2dSpriteAnimationFrame
                    { spriteCollection = sheet, spriteId = sheet.GetSpriteIdByName($"{c.Clip} {i}") }).ToArray(),
            }).ToArray();
        var hero = new GameObject("Hero").AddComponent<HeroController>();
        hero.cState = new HeroControllerStates();
        hero.transform.position = new Vector3(x, 0f, 0f);
        HeroController.instance = hero;
        return hero;
    }

    private static float HeroX() => HeroController.instance.transform.position.x;

    /// <summary>The spear set in the room's pool, a bone with its hurt box and its foot.</summary>
    internal static void SpearSet()
    {
        var set = new GameObject("Hunter_Queen_ground_spear_set");
        var single = new GameObject("Hunter_Queen_ground_spear_single");
        single.transform.SetParent(set.transform, false);
        var foot = new GameObject("Ground Check");
        foot.transform.SetParent(single.transform, false);
        foot.transform.localPosition = new Vector3(0f, -0.5f, 0f);
        var spear = new GameObject("spear");
        spear.transform.SetParent(single.transform, false);
        spear.AddComponent<DamageHero>().damageDealt = 1;
        set.SetActive(false);
        UnityEngine.Object.Destroy(ObjectPool.Spawn(set, Vector3.zero));
    }
}
