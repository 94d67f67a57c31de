/*
 * The boss's parts: his body as the room stages it from the shelved hunter, with the player's
 * settings and his size; his scarf's repaint through the Shade setting; Bone Bite's jaws; and the
 * wall ride's states and its way out into the dive. The tests lay out what the code looks up by
 * name: the hunter in his room, the arena's wave, the spear set in the room's pool.
 */
using System;
using System.IO;
using System.Linq;
using Bonemaster;
using Bonemaster.Boss;
using Bonemaster.Boss.Moves;
using BepInEx.Configuration;
using BossKit.Core;
using BossKit.Fight;
using BossKit.World;
using HutongGames.PlayMaker;
using Silksong.FsmUtil;
using UnityEngine;
using Xunit;

namespace Bonemaster.Tests;

[Collection("Engine")]
public class PartsTests
{
    /// <summary>A clean engine and kit, and both settings files bound; returns the tuning file.</summary>
    private static ConfigFile Fresh()
    {
        BossKit.Kit.Teardown();
        Engine.Reset();
        var dir = Path.Combine(Path.GetTempPath(), "bonemaster-parts-" + Guid.NewGuid().ToString("N"));
        var config = new ConfigFile(Path.Combine(dir, "player.cfg"), false) { SaveOnConfigSet = false };
        var tuning = new ConfigFile(Path.Combine(dir, "tuning.cfg"), false) { SaveOnConfigSet = false };
        Settings.Bind(config, tuning);
        return tuning;
    }

    /// <summary>The hunter as his room has him: health, touch, box, his "Control" machine, a blade and a range.</summary>
    private static GameObject Hunter()
    {
        var hunter = new GameObject("Bone Hunter");
        hunter.AddComponent<HealthManager>().hp = 300;
        hunter.AddComponent<DamageHero>().damageDealt = 2;
        hunter.AddComponent<BoxCollider2D>().size = new Vector2(1f, 4.4f);
        hunter.AddComponent<Rigidbody2D>();
        hunter.AddComponent<PlayMakerFSM>().FsmName = "Control";
        foreach (var name in new[] { "Slash", "Close Range" })
            new GameObject(name).transform.SetParent(hunter.transform, false);
        hunter.transform.Find("Slash").gameObject.AddComponent<DamageHero>().damageDealt = 1;
        return hunter;
    }

    /// <summary>Loads the memory with an arena, floor at 18, walls at 133.83 and 163.22, his place at 154.4.</summary>
    private static Arena Memory()
    {
        Arena a = null;
        Engine.LoadScene("Memory_Ant_Queen", _ =>
        {
            var wave = new GameObject("Arena Bonemaster");
            a = wave.AddComponent<Arena>();
            a.Wave = wave.transform;
            a.InnerLeft = 133.83f;
            a.InnerRight = 163.22f;
            a.Floor = a.PlaceFloor = 18f;
            a.PlaceX = 154.4f;
        });
        return a;
    }

    /// <summary>He stands in the arena's wave; his rig.</summary>
    private static Kit Him(Arena a, float x)
    {
        var him = Hunter();
        him.name = "Bonemaster";
        him.transform.SetParent(a.Wave, false);
        him.transform.position = new Vector3(x, 20.2f, 0f);
        return new Kit(PlayMakerFSM.FindFsmOnGameObject(him, "Control"));
    }

    /// <summary>
    /// Him with his wall-grab drawings and a machine waiting in "Idle" and in the dive's "Dive
    /// Antic", the wall ride built on it from the tuning file; the machine started.
    /// </summary>
    private static (Kit, WallRide) Rider(ConfigFile tuning, float x)
    {
        var k = Him(Memory(), x);
        var sheet = new GameObject("Sheet").AddComponent<tk2dSpriteCollectionData>();
        sheet.spriteDefinitions = new[] { "BH_antic0000", "BH_wall_grab0000", "BH_wall_grab0001" }
            .Select(name => new tk2dSpriteDefinition { name = name }).ToArray();
        tk2dBaseSprite.AddComponent<tk2dSprite>(k.Self, sheet, 0);
        var library = new GameObject("Library").AddComponent<tk2dSpriteAnimation>();
        library.clips = [];
        k.Self.AddComponent<tk2dSpriteAnimator>().Library = library;
        foreach (var name in new[] { "Idle", "Dive Antic" }) k.Fsm.AddState(name).AddAction(new BossLayout.Hold());
        k.Fsm.Fsm.StartState = "Idle";
        k.MoveEnd = k.Fsm.Fsm.GetState("Idle");
        var ride = new WallRide();
        ride.Bind(tuning);
        ride.Prepare(k);
        ride.Build(k);
        Rig.Relink(k.Fsm);
        Engine.Step();
        return (k, ride);
    }

    [Fact]
    public void SpawnedHeIsBonemasterWithTheSetHealthBladeAndSize()
    {
        var tuning = Fresh();
        Settings.Health.Value = 1234;
        Settings.BladeDamage.Value = 3;
        Settings.NeedleScale.Value = "2, 1.5, x";
        Settings.Shade.Value = "Stock";
        Settings.Sharp.Value = false;
        Brain.Scale.Bind(tuning);
        tuning.Bind("3. Boss", "Scale", 0f).Value = 1.25f;
        Shelf.Want("Bone Hunter", Body.SourceRooms);
        Engine.LoadScene(Body.SourceRooms[0], _ => Hunter());
        var a = Memory();

        Body.Spawn(a);

        var him = a.Wave.Find("Bonemaster").gameObject;
        Assert.True(him.activeInHierarchy);
        var health = him.GetComponent<HealthManager>();
        Assert.Equal(1234, health.hp);
        Assert.Equal(3, him.transform.Find("Slash").GetComponent<DamageHero>().damageDealt);
        Assert.Equal(1, him.GetComponent<DamageHero>().damageDealt);
        // A factor that is not a number leaves the game's own.
        Assert.Equal((2f, 1.5f, 1f), (health.damageScaling.Level1Mult, health.damageScaling.Level2Mult, health.damageScaling.Level3Mult));
        Assert.Equal(154.4f, him.transform.position.x, 3);
        Assert.Equal(20.2f, him.transform.position.y, 3);

        // His machine's first pass grows him about his feet; his range keeps the hunter's size.
        Brain.Scale.Prepare(new Kit(PlayMakerFSM.FindFsmOnGameObject(him, "Control")));
        Assert.Equal(1.25f, Brain.Scale.K);
        Assert.Equal(1.25f, him.transform.localScale.y, 3);
        Assert.Equal(18f + 2.2f * 1.25f, him.transform.position.y, 3);
        Assert.Equal(1f, him.transform.Find("Close Range").lossyScale.y, 3);
    }

    [Fact]
    public void ScarfShadeTurnsHisOliveGreenAndLeavesTheRest()
    {
        Fresh();
        var body = new GameObject("Bonemaster");

        Shade.Apply(body, "Hero+Scarf", true);

        var paint = body.GetComponent<Repaint>();
        Assert.Equal(new[] { "IS_HERO" }, paint.Keywords);
        Assert.Equal(2, paint.Scale);
        var px = new[] { new Color32(128, 128, 0, 255), new Color32(100, 100, 100, 255), new Color32(128, 128, 0, 0) };
        var painted = paint.Paint(px, 3, 1);
        // Olive, hue 60, turned 75 degrees to 135, its value times 0.9; grey and clear pixels kept.
        Assert.Equal(new Color32(0, 115, 29, 255), painted[0]);
        Assert.Equal(new Color32(100, 100, 100, 255), painted[1]);
        Assert.Equal(new Color32(128, 128, 0, 0), painted[2]);
    }

    [Fact]
    public void JawsBiteAfterTheirTellAndCloseWhenTold()
    {
        Fresh();
        var k = Him(Memory(), 150f);
        BossLayout.SpearSet();

        var maw = Jaws.Open(k, 145f, 18f, 0.2f, 3, null);

        Engine.Steps(6);
        Assert.Empty(Prop.Of(k.Self));
        Engine.Steps(12);
        var bones = Prop.Of(k.Self);
        Assert.Equal(2, bones.Count);
        // One either side of the spot, each leaning in, each dealing the bite's damage.
        Assert.True(bones[0].transform.position.x < 145f && bones[1].transform.position.x > 145f);
        Assert.True(bones[0].transform.up.x > 0f && bones[1].transform.up.x < 0f);
        Assert.All(bones, b => Assert.Equal(3, b.GetComponentInChildren<DamageHero>(true).damageDealt));
        Assert.False(maw.Done);

        maw.Close();

        Assert.True(maw.Done);
        Assert.All(bones, b => Assert.Equal(Prop.Stage.Broken, b.Now));
    }

    [Fact]
    public void JawsClosedInTheirTellNeverBite()
    {
        Fresh();
        var k = Him(Memory(), 150f);
        BossLayout.SpearSet();
        var maw = Jaws.Open(k, 145f, 18f, 0.2f, 3, null);

        maw.Close();
        Engine.Steps(30);

        Assert.True(maw.Done);
        Assert.Empty(Prop.Of(k.Self));
    }

    [Fact]
    public void WallRideRidesTheBoneUpAndLetsGoIntoTheDive()
    {
        var tuning = Fresh();
        var (k, ride) = Rider(tuning, 150f);
        BossLayout.SpearSet();
        var gravity = k.Body.gravityScale;

        k.Fsm.Fsm.SetState("Ride Antic");
        Engine.Steps(12);
        var bone = Assert.Single(Prop.Of(k.Self));
        var from = bone.transform.position.y;
        Engine.Steps(12);
        Assert.Equal("Ride Up", k.Fsm.ActiveStateName);
        // Carried: the bone holds him and his gravity is off while it slides up.
        Assert.Equal(0f, k.Body.gravityScale);
        Engine.Steps(24);

        Assert.Equal("Dive Antic", k.Fsm.ActiveStateName);
        Assert.Equal(4f, bone.transform.position.y - from, 3);
        Assert.Equal(gravity, k.Body.gravityScale);
        // Offered only with his hand clear of both walls.
        Assert.True(ride.ClearOfWalls(k));
        k.Self.transform.position = new Vector3(137f, 20.2f, 0f);
        Assert.False(ride.ClearOfWalls(k));
    }

    [Fact]
    public void WallRideCutShortGivesBackHisGravityAndBreaksTheBone()
    {
        var tuning = Fresh();
        var (k, _) = Rider(tuning, 150f);
        BossLayout.SpearSet();
        var gravity = k.Body.gravityScale;
        k.Fsm.Fsm.SetState("Ride Antic");
        Engine.Steps(24);

        k.Interrupt();

        Assert.Equal(gravity, k.Body.gravityScale);
        Assert.Equal(Prop.Stage.Broken, Assert.Single(Prop.Of(k.Self)).Now);
    }
}
