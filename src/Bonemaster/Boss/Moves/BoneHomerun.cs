/*
 * Runs one boss move in which the boss winds up, pulls a projectile out of the floor in front of
 * him and bats it away along one of several flight paths. BindMore registers the settings and asks
 * for the borrowed art and sound. BuildStates builds the animation clips and chains four states:
 * aim, cut, a branch, then an optional catch. While aiming, Pop creates a held shot that
 * rides the aloft arc and Breach plays the floor-break effects. The cut calls strike, which
 * releases the shot, and some paths are then steered each physics step by Steered using LoopVelocity or
 * GrindVelocity. All of this shares the fields below, so the order of calls matters: pop, then breach, then
 * strike, then catch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using BossKit.Core;
using BossKit.Fight;
using BossKit.World;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Silksong.FsmUtil;
using tk2dRuntime;
using UnityEngine;

namespace Bonemaster.Boss.Moves;

/// <summary>
/// One instance serves one boss. BuildStates must run before any state runs, because it fills every
/// field the state callbacks read.
/// </summary>
internal sealed class BoneHomerun : Move
{
    private const string Swing = "Homerun Swing";
    private const string PopDrawing = "BH_triple_slash0005";
    private const string StrikeDrawing = "BH_triple_slash0008";

    public override string Name => "Bone Homerun";
    protected override string Section => "Move: Bone Homerun";
    public override string Event { get; } = "HOMERUN";
    public override string First { get; } = "Homerun Aim";
    protected override string DefaultWeights => "1, 1";
    protected override Ranges In => Ranges.Close | Ranges.Far;
    protected override int MaxInARow => 1;
    protected override float BandDefault => 8f;
    protected override bool AnswersWall => true;

    /// <summary>
    /// The wind-up plays forward through these drawings and then plays its first three back in
    /// reverse. Entry WindDrawing is held for WindHold extra frames and entry RaiseDrawing for
    /// RaiseHold extra frames, so every later drawing is shifted by those holds.
    /// </summary>
    private static readonly string[] SwingDrawings = new string[]
    {
        "BH_up_slash_antic0000", "BH_up_slash_antic0001", "BH_up_slash_antic0002", "BH_triple_slash0005", "BH_triple_slash0006", "BH_triple_slash0007", "BH_triple_slash0008", "BH_triple_slash0009", "BH_triple_slash0010", "BH_up_slash_antic0002", "BH_up_slash_antic0001", "BH_up_slash_antic0000"
    };

    private const int WindDrawing = 2;
    private const int RaiseDrawing = 5;

    private static readonly Vector2 PopChipsSize = new(1.8f, 1.2f);
    private static readonly Vector2 ShatterChipsSize = new(1.4f, 1.4f);

    /// <summary>
    /// The plain flight shot. It can be hit and breaks on a needle. The loop and grind specs below
    /// start from a copy of it and override fields.
    /// </summary>
    private static readonly Shot.Spec BarbShot = new()
    {
        Name = "Bone Barb",
        Library = Tools,
        Clip = SickleFly,
        Scale = SickleScale,
        FaceMotion = false,
        Radius = 0.85f,
        Life = 3f,
        FlyLoop = "hunter_child_sickle_flying_loop",
        FlyLoopVolume = 1f,
        Hittable = true,
        Needle = Shot.OnNeedle.Break,
        WallSound = WallSound
    };

    /// <summary>
    /// Used by both Loop and Wall flights (see High). It uses a box rather than a radius, sticks in
    /// walls for two seconds and keeps facing its motion.
    /// </summary>
    private static readonly Shot.Spec LoopShot = BarbShot.With(x =>
    {
        x.Name = "Bone Sickle";
        x.Hittable = false;
        x.Needle = Shot.OnNeedle.Spent;
        x.Library = HerLibrary;
        x.Clip = "Projectile Spin";
        x.Scale = 1.2f;
        x.FaceMotion = true;
        x.Mirrored = false;
        x.Box = new Vector2(1.8f, 1.08f);
        x.Life = 5f;
        x.Wall = Shot.OnWall.Stick;
        x.StickClip = "Projectile Stick";
        x.StickFor = 2f;
        x.StickTurn = ThunkTurn;
        x.StickSpread = ThunkSpread;
        x.WallSound = SickleWallHit;
        x.WallShake = "SmallShake";
    });

    /// <summary>
    /// Used by the floor-grinding disc. It sticks in walls for six seconds, and its sprite library
    /// is the hidden one that ScoutDrawing builds.
    /// </summary>
    private static readonly Shot.Spec GrindShot = BarbShot.With(x =>
    {
        x.Name = "Bone Disc";
        x.Hittable = false;
        x.Needle = Shot.OnNeedle.Spent;
        x.Library = ScoutLibrary;
        x.Clip = ScoutFly;
        x.Scale = 1.2f;
        x.Radius = 0.574f;
        x.Life = 5f;
        x.Wall = Shot.OnWall.Stick;
        x.StickClip = ScoutStick;
        x.StickFor = 6f;
        x.FlyLoopPitch = GrindLoopPitch;
        x.StickTurn = ThunkTurn;
        x.StickSpread = ThunkSpread;
        x.WallSound = SickleWallHit;
        x.WallShake = "SmallShake";
    });

    private const float HangAhead = 3.7f;
    private const float HangUp = 1.5f;
    private const float HighAhead = 3.25f;
    private const float HighUp = 2.3f;
    private const float SweepAhead = 2.2f;
    private const float SweepNear = 1f;
    private const float HeroMiddleBelow = 0.5f;

    private const string Tools = "Tools Anim";
    private const string SickleFly = "Curve Claw UPG Fly";

    private const string Guard = "Homerun Guard";
    private const float BurstSeconds = 0.35f;
    private const float BurstDensity = 3f;
    private const float BurstLead = 0.15f;
    private const float StirVolume = 0.6f;
    private const float BreachAfter = 0.03f;
    private const float ChipsCover = 0.6f;
    private const float ChipsOut = 9f;
    private const float ChipsUp = 11f;
    private const float RiseFrom = 0.9f;
    private const float TossOver = 1f;
    private const float StrikeBurstSize = 0.8f;
    private const float StrikeBurstAhead = 3.97f;
    private const float StrikeBurstUp = 3.5f;
    private const float StrikeFanAngle = 50f;
    private const string StrikeSound = "shakra_throw_disc";
    private const string WallSound = "bone_crawler_spikes";
    private const float ShatterChipsShare = 0.5f;
    private const float ShatterChipsOut = 8f;
    private const float ShatterChipsUp = 9f;
    private const float CutStep = 25f;
    private const float CutBrake = 0.7f;
    private const float CatchFailsafe = 1.8f;
    private const float AfterCatch = 0.2f;
    private const string GuardDown = "Block End";
    private const string Idle = "Idle";
    private const float SickleScale = 1.1f;
    private const string HerLibrary = "Hunter Queen Anim";
    private const string HerSickle = "Carmelita Sickle";
    private const string ScoutSickle = "Hunter Child Sickle";
    private const string ScoutLibrary = "Hunter Child Sickle (Bonemaster)";
    private const string ScoutFly = "Scout Sickle Fly";
    private const string ScoutStick = "Scout Sickle Stick";
    private const float ScoutSpin = 3100f;
    private const float GrindLoopPitch = 1.2f;
    private const float GrindSpawnPitch = 1.2f;
    private const float GrindSpawnVolume = 0.7f;
    private const float ThunkTurn = 90f;
    private const float ThunkSpread = 40f;
    private const string SickleWallHit = "hunter_child_sickle_wall_hit";
    private const string ThunkEffect = "Sickle/Thunk Effect";
    private const string BreakEffect = "Sickle/Break Effect";
    private const string BreakBits = "Sickle/Pt Break";
    private const float BreakFor = 4f;
    private const float GrindSink = 0.17f;
    private const float GrindClear = 0.05f;
    private const string MoorwingBlade = "Vampire Gnat Sickle";
    private const string SparkPart = "Pt Spark";
    private const float SparkRay = 0.6f;
    private const float SparkShare = 0.4f;
    private const string Mixed = "Mixed";
    private const string Boomerang = "Boomerang";
    private const string Loop = "Loop";
    private const string Grind = "Grind";
    private const string AtWall = "Wall";
    private const float AtWallSpeed = 31.5f;
    private const int MixedMostRunning = 2;
    private const float LobGravity = 1.5f;
    private const float LobAcross = 10f;
    private const float LobAtFeet = 0.6f;
    private const float SwoopUp = 20f;
    private const float SwoopRiseBrake = 60f;
    private const float SwoopHang = 0.12f;
    private const float SwoopSpeed = 20f;
    private const float SwoopSteep = 80f;
    private const float SwoopEase = 0.65f;
    private const float CurveDown = 10f;
    private const float CurveLift = 13.5f;
    /// <summary>
    /// The values the Flight setting may take. Mixed draws between the two entries of MixedFlights,
    /// and Wall is never listed here because Pop sets it only when the hero is on a wall.
    /// </summary>
    private static readonly string[] Flights = new string[]
    {
        Mixed, Loop, Boomerang, Grind, "Lob", "Swoop", "Curve"
    };
    private static readonly string[] MixedFlights = new string[] { Loop, Boomerang };
    private ConfigEntry<string> flight;
    private ConfigEntry<float> recover, guardWithin;
    private ConfigEntry<float> returnSpeed, returnFor, returnPull;
    private ConfigEntry<float> aimUp, aimDown;
    private ConfigEntry<float> returnSink, loopStart, loopTurn, loopOut, loopTop, loopSweep, loopEase, loopClimb;

    /// <summary>
    /// Loop and Wall both use the higher plateau and the sickle spec, and both use the sickle box
    /// for clearance and for burst reach.
    /// </summary>
    private static bool High(string f) => f == Loop || f == AtWall;
    private ConfigEntry<float> loopHookFrom, loopHook, loopHookTo, loopFlare;
    private ConfigEntry<float> grindDown, grindTurn, grindClimb, grindSpeed;
    private ConfigEntry<int> damage, extraGrind, windHold, raiseHold;

    /// <summary>
    /// Binds every tunable setting of this move and asks for the borrowed prefabs and clips that
    /// BuildStates later fetches with Borrow.Get. The ranges are fixed here, so code elsewhere can
    /// rely on them, for example RecoverSeconds is never below AfterCatch.
    /// </summary>
    protected override void BindMore(ConfigFile config)
    {
        windHold = config.Bind(Section, "WindHold", 1, new ConfigDescription("", new AcceptableValueRange<int>(0, 6)));
        raiseHold = config.Bind(Section, "RaiseHold", 3, new ConfigDescription("", new AcceptableValueRange<int>(0, 8)));
        flight = config.Bind(Section, "Flight", Mixed, new ConfigDescription("", new AcceptableValueList<string>(Flights)));
        loopStart = config.Bind(Section, "LoopStart", 40f, new ConfigDescription("", new AcceptableValueRange<float>(-30f, 85f)));
        loopTurn = config.Bind(Section, "LoopTurn", 176.5f, new ConfigDescription("", new AcceptableValueRange<float>(100f, 600f)));
        loopClimb = config.Bind(Section, "LoopClimbTurn", 150f, new ConfigDescription("", new AcceptableValueRange<float>(30f, 600f)));
        // The lower bound reuses the constant SwoopRiseBrake (60), so the hook can begin from any
        // angle between 60 and 160 degrees.
        loopHookFrom = config.Bind(Section, "LoopHookFrom", 100f, new ConfigDescription("", new AcceptableValueRange<float>(SwoopRiseBrake, 160f)));
        // A value of 0 turns hooking off (see hooks), and the loop then turns at LoopTurn the
        // whole way round.
        loopHook = config.Bind(Section, "LoopHookTurn", 900f, new ConfigDescription("", new AcceptableValueRange<float>(0f, 2000f)));
        loopHookTo = config.Bind(Section, "LoopHookTo", 255f, new ConfigDescription("", new AcceptableValueRange<float>(200f, 300f)));
        loopFlare = config.Bind(Section, "LoopFlareTurn", 150f, new ConfigDescription("", new AcceptableValueRange<float>(40f, 600f)));
        loopOut = config.Bind(Section, "LoopOutSpeed", 34f, new ConfigDescription("", new AcceptableValueRange<float>(5f, 60f)));
        loopEase = config.Bind(Section, "LoopOutEase", 0f, new ConfigDescription("", new AcceptableValueRange<float>(0f, 8f)));
        loopTop = config.Bind(Section, "LoopTopSpeed", 18f, new ConfigDescription("", new AcceptableValueRange<float>(1f, 30f)));
        loopSweep = config.Bind(Section, "LoopSweepSpeed", 30f, new ConfigDescription("", new AcceptableValueRange<float>(5f, 60f)));
        // The default and the upper bound are both ThunkTurn (90), so by default the disc starts
        // heading straight down.
        grindDown = config.Bind(Section, "GrindDown", ThunkTurn, new ConfigDescription("", new AcceptableValueRange<float>(10f, ThunkTurn)));
        grindTurn = config.Bind(Section, "GrindTurn", 75f, new ConfigDescription("", new AcceptableValueRange<float>(20f, 300f)));
        grindClimb = config.Bind(Section, "GrindClimb", 30f, new ConfigDescription("", new AcceptableValueRange<float>(0f, 180f)));
        grindSpeed = config.Bind(Section, "GrindSpeed", 13f, new ConfigDescription("", new AcceptableValueRange<float>(5f, 80f)));
        returnSpeed = config.Bind(Section, "ReturnSpeed", 31.5f, new ConfigDescription("", new AcceptableValueRange<float>(15f, 60f)));
        returnFor = config.Bind(Section, "ReturnSeconds", 0.12f, new ConfigDescription("", new AcceptableValueRange<float>(0f, 0.6f)));
        returnPull = config.Bind(Section, "ReturnPull", 60f, new ConfigDescription("", new AcceptableValueRange<float>(20f, 250f)));
        aimUp = config.Bind(Section, "AimMaxUp", 10f, new ConfigDescription("", new AcceptableValueRange<float>(0f, 30f)));
        aimDown = config.Bind(Section, "AimMaxDown", 4f, new ConfigDescription("", new AcceptableValueRange<float>(0f, 15f)));
        returnSink = config.Bind(Section, "ReturnSink", 1f, new ConfigDescription("", new AcceptableValueRange<float>(-30f, 30f)));
        guardWithin = config.Bind(Section, "GuardWithin", 6f, new ConfigDescription("", new AcceptableValueRange<float>(2f, 12f)));
        recover = config.Bind(Section, "RecoverSeconds", 0.5f, new ConfigDescription("", new AcceptableValueRange<float>(AfterCatch, 1f)));
        extraGrind = config.Bind(Section, "ExtraGrindFromPhase", 2, new ConfigDescription("", new AcceptableValueRange<int>(1, 4)));
        damage = config.Bind(Section, "Damage", 2, new ConfigDescription("", new AcceptableValueRange<int>(1, 3)));
        Library.Ask(Tools);
        Library.Ask(HerLibrary);
        // The spread pulls in the bundle names that Library reports for that animation and adds a
        // sound bundle to them.
        Borrow.Ask<GameObject>(ScoutSickle, "localpoolprefabs_assets_areaant", [.. Library.Bundles("Bone Hunter Child Anim"), "sfxstatic_assets_areaant_"]);
        Borrow.Ask<GameObject>(MoorwingBlade, "localpoolprefabs_assets_vampiregnat", "tk2danimations_assets_vampiregnat_", "tk2dcollections_assets_vampiregnat_", "sfxstatic_assets_vampiregnat_", "animations_assets_areacloverareacog_", "localpoolprefabs_assets_areacloverareacog_", "materials_assets_water_", "sfxstatic_assets_areaslab_", "sfxstatic_assets_water_");
        Borrow.Ask<GameObject>(HerSickle, "localpoolprefabs_assets_areaantareamemory", "tk2danimations_assets_areaantareamemory_", "tk2dcollections_assets_areaantareamemory_", "sfxstatic_assets_areaant_");
        Borrow.Ask<AudioClip>(SickleWallHit, "sfxstatic_assets_areaant");
        Borrow.Ask<AudioClip>("hunter_child_sickle_flying_loop", "sfxstatic_assets_areaant");
        Borrow.Ask<AudioClip>("bone_hunter_call_03", "sfxstatic_assets_areaant");
        Borrow.Ask<AudioClip>(WallSound, "sfxstatic_assets_areabone");
        Borrow.Ask<AudioClip>(StrikeSound, "sfxstatic_assets_mapper");
    }

    /// <summary>
    /// Builds the clips and states and returns false, which turns the move off, when the swing or
    /// guard clip cannot be spliced. Later it caches effects and sizes, resets all per-move state
    /// and wires the states to each other. The order matters: popAt, strikeAt and the frame
    /// watchers depend on the hold settings read here.
    /// </summary>
    protected override bool BuildStates(Kit k)
    {
        this.k = k;
        // Splice returning null means the drawings were not found. The guard result is kept, so
        // that either failure disables the move.
        var guarded = Clips.Splice(k.Self, Guard, 15f, false, [new Clips.Segment { Drawings = ["BH_block_deflect0001", "BH_block_deflect0002", "BH_block_deflect0003"], Fps = 15f }]) != null;
        var swing = new Clips.Segment { Drawings = SwingDrawings, Fps = 12f };
        swing.Holds[WindDrawing] = windHold.Value;
        swing.Holds[RaiseDrawing] = raiseHold.Value;
        if (Clips.Splice(k.Self, Swing, 12f, false, [swing]) == null || !guarded)
        {
            BonemasterPlugin.Log.LogWarning("bone homerun: his slash, triple-slash or block drawings are missing; the move is off");
            return false;
        }
        chips = Bones.Chips(k.Self);
        strikeBurst = Bones.Hers(k.Self, "Kick Slam");
        dust = Bones.MarkDust(k.Self);
        stirSound = (k.Fsm.Fsm.GetState("Ambush Antic") is { } stir ? stir.GetFirstActionOfType<PlayRandomAudioClipTable>()?.Table?.Value : null) as RandomAudioClipTable;
        // Seconds from the start of the swing to the pop drawing at 12 fps. The pop drawing sits
        // at index 3, and the wind hold pushes it later: with WindHold 1 the result is 4/12 ≈
        // 0.333 s.
        popAt = (Array.IndexOf(SwingDrawings, PopDrawing) + windHold.Value) / 12f;
        // The strike drawing sits at index 6 and is pushed later by both holds. With holds 1 and 3
        // that gives 10/12 ≈ 0.833 s, so the shot rises for 0.5 s between pop and strike.
        strikeAt = (Array.IndexOf(SwingDrawings, StrikeDrawing) + windHold.Value + raiseHold.Value) / 12f;
        size = Mathf.Abs(k.Self.transform.localScale.y);
        var discReach = ScoutDrawing(k);
        // Height above the floor at which the grind disc is kept. With the default radius,
        // 0.574·0.8+0.05 ≈ 0.509 is the minimum, and a larger borrowed sprite raises it. When
        // ScoutDrawing returns 0, the minimum is used.
        grindOver = Mathf.Max(GrindShot.Radius * 0.8f + GrindClear, discReach - GrindSink);
        // Floor clearance for the loop sickle: half its shorter box side, scaled, plus a margin.
        // That is 1.08·0.5·0.8+0.05 = 0.482.
        loopOver = Mathf.Min(LoopShot.Box.Value.x, LoopShot.Box.Value.y) * 0.5f * 0.8f + GrindClear;
        blade = Borrow.Get<GameObject>(MoorwingBlade);
        if (blade == null || blade.transform.Find(SparkPart) == null)
        {
            BonemasterPlugin.Log.LogWarning("bone homerun: Moorwing's blade's sparks are not to hand; the grind runs without them");
        }
        hers = Borrow.Get<GameObject>(HerSickle);
        scouts = Borrow.Get<GameObject>(ScoutSickle);
        if (hers == null)
        {
            BonemasterPlugin.Log.LogWarning("bone homerun: Karmelita's sickle's thunk and break are not to hand; the loop's sickle ends bare");
        }
        held = null;
        flying = null;
        caughtShot = null;
        since = 0f;
        // A starting floor height that is used until StirFloor reads the real floor from the
        // arena.
        floorY = 18f;
        poppedAt = 0f;
        caughtAt = Vector2.zero;
        broken = popped = breached = struck = caught = raised = false;
        (spearLayer, spearOrder) = Bones.SpearSorting();
        sunk = [];
        flown = Boomerang;
        mixedLast = "";
        mixedRun = 0;
        hitHer = [];
        aiming = false;
        var popFrame = Array.IndexOf(SwingDrawings, PopDrawing) + windHold.Value;
        var strikeFrame = Array.IndexOf(SwingDrawings, StrikeDrawing) + windHold.Value + raiseHold.Value;
        // Frame callbacks are a second trigger beside the timers in the aim Update. Each is
        // guarded by aiming, so it cannot fire once the aim state has been left.
        FrameWatch.On(k.Self).Frame(Swing, popFrame, PopOnFrame).Frame(Swing, strikeFrame, StrikeOnFrame);
        var aim = k.New(Name, First);
        // Aim state: faces the hero, stops the body and starts the swing. Update drives the pop,
        // the breach and the move to the cut.
        aim.AddAction(new Do
        {
            What = "", Enter = () =>
            {
                k.FaceHero();
                if (k.Body != null)
                {
                    k.Body.linearVelocity = Vector2.zero;
                }
                since = 0f;
                broken = popped = false;
                held = null;
                aiming = true;
                k.Play(Swing);
                Picks.Say("homerun-call", k.Voice(), k.Self.transform.position, 1f, "bone_hunter_call_03", k.PitchScale, k.Self);
            },
            Exit = () => aiming = false,
            Update = () =>
            {
                since += Time.deltaTime;
                // Pops on the pop drawing, or one frame (1/12 s) later by the clock if that
                // drawing is skipped. With the defaults that is at about 0.417 s.
                if (!popped && (k.Drawing == PopDrawing || since >= popAt + 1f / 12f))
                {
                    Pop();
                }
                // The breach effects follow the pop by BreachAfter seconds. If the cut comes
                // first, strike plays them instead, so they are never skipped.
                if (popped && !breached && Time.time - poppedAt >= BreachAfter)
                {
                    Breach();
                }
                // Requires popped so that the cut never runs before a shot exists to be struck.
                if (popped && (k.Drawing == StrikeDrawing || since >= strikeAt + 1f / 12f))
                {
                    k.Fsm.SendEvent("FINISHED");
                }
            }
        });
        var cut = k.New(Name, "Homerun Cut");
        // Cut state: releases the shot, lunges forward by CutStep and then brakes the lunge every
        // physics step. It finishes after RecoverSeconds.
        cut.AddAction(new Do
        {
            What = "", Enter = () =>
            {
                struck = caught = raised = false;
                flying = caughtShot = null;
                Picks.Play("homerun-cut", k.Self.transform.position, 1f, "bone_hunter_sword_1", k.PitchScale, k.Self);
                k.Say(k.Lines?.Quick, 1f);
                strike();
                if (k.Body != null)
                {
                    k.Body.linearVelocity = new Vector2(Facing() * CutStep, k.Body.linearVelocity.y);
                }
            },
            FixedUpdate = () =>
            {
                if (k.Body == null)
                {
                    return;
                }

                // Each step keeps 70% of the horizontal speed and zeroes it below 0.3. From 25, it
                // takes 13 steps to stop (25·0.7^13 ≈ 0.24).
                var x = k.Body.linearVelocity.x * CutBrake;
                k.Body.linearVelocity = new Vector2(Mathf.Abs(x) < 0.3f ? 0f : x, k.Body.linearVelocity.y);
            }
        });
        cut.AddAction(Steps.After(() => recover.Value));
        waited = 0f;
        endAt = -1f;
        lowering = false;
        guardDown = k.Anim.GetClipByName(GuardDown);
        // Length of the guard-lowering clip in seconds, taken from its frame count over fps. It is
        // 0 when the clip is missing or has no fps.
        guardDownSeconds = guardDown != null && guardDown.fps > 0f ? guardDown.frames.Length / guardDown.fps : 0f;
        var waitForSickle = k.New(Name, "Homerun Catch");
        // Catch state: waits for the batted shot to come back. It raises a guard with
        // invincibility when the shot is close and closing in, and ends AfterCatch after a catch,
        // when the shot is gone, or after CatchFailsafe seconds.
        waitForSickle.AddAction(new Do
        {
            What = "", Enter = () =>
            {
                waited = 0f;
                endAt = -1f;
                lowering = false;
                if (!raised)
                {
                    k.Play(Idle);
                }
            },
            Update = () =>
            {
                waited += Time.deltaTime;
                if (caught)
                {
                    // Cleared at once so the catch effects play only once per catch.
                    caught = false;
                    Bones.Cover(chips, caughtAt, ShatterChipsSize, ShatterChipsShare, 0f, ShatterChipsOut, ShatterChipsUp);
                    Picks.Play("homerun-catch", caughtAt, 1f, "hunter_cage_break", 1.1f, k.Self);
                    endAt = waited + AfterCatch;
                }
                // The guard goes up once, only before an end is scheduled. The shot must be within
                // GuardWithin and its velocity must point toward the boss: a positive dot product
                // with the vector from shot to boss.
                if (endAt < 0f && !raised && flying != null && Vector2.Distance(flying.transform.position, k.Self.transform.position) <= guardWithin.Value && Vector2.Dot(flying.Velocity, k.Self.transform.position - flying.transform.position) > 0f)
                {
                    raised = true;
                    defenceWindow(true);
                    k.Play(Guard);
                    Picks.Play("homerun-guard", k.Self.transform.position, 1f, "bone_hunter_throw_sword_antic", 1.2f * k.PitchScale, k.Self);
                }
                // The failsafe is 1.8 s. With the guard up, the end also waits AfterCatch, so the
                // guard is seen before it lowers.
                if (endAt < 0f && (flying == null || waited >= CatchFailsafe))
                {
                    endAt = waited + (raised ? AfterCatch : 0f);
                }
                if (endAt < 0f || waited < endAt)
                {
                    return;
                }
                // When the guard is up, lowering takes one extra pass: invincibility ends now, the
                // lowering clip plays, and the finish waits for that clip's length.
                if (raised && !lowering && guardDown != null)
                {
                    lowering = true;
                    defenceWindow(false);
                    k.Play(GuardDown);
                    endAt = waited + guardDownSeconds;
                    return;
                }
                k.Fsm.SendEvent("FINISHED");
            },
            Exit = () => defenceWindow(false)
        });
        aim.AddTransition("FINISHED", cut.Name);
        cut.AddTransition("FINISHED", "Homerun Home?");
        var answer = k.New(Name, "Homerun Home?");
        // Branch state: only a boomerang still in flight waits for its return. Every other flight
        // ends the move right after the cut.
        answer.AddAction(new Do
        {
            What = "",
            Enter = () => k.Fsm.SendEvent(flying != null && flown == Boomerang ? "HOME" : "FINISHED")
        });
        answer.AddTransition("HOME", waitForSickle.Name);
        answer.AddTransition("FINISHED", k.MoveEnd.Name);
        waitForSickle.AddTransition("FINISHED", k.MoveEnd.Name);
        k.MarkBegin(Name, First, false);
        // On interrupt, shots get their own sorting back, pending shots are cancelled and
        // invincibility ends, so nothing is left sunk or invulnerable.
        k.OnInterrupt(() =>
        {
            UnsinkAll();
            Shot.CancelPending(k.Self);
            held = null;
            defenceWindow(false);
        });
        k.Health.OnDeath += () => Shot.ClearAll(k.Self);
        return true;
    }

    /// <summary>
    /// Per-move state shared by the state callbacks, the shot event handlers and the coroutines.
    /// held is the shot riding the aloft arc before the strike, flying is the released shot the
    /// catch state watches, and caughtShot marks the one that came back.
    /// </summary>
    private Kit k;
    private bool popped, breached, struck, caught, raised;
    /// <summary>
    /// Original sorting of each renderer, kept for every shot that behind has moved onto the spear
    /// layer, so it can be put back exactly.
    /// </summary>
    private Dictionary<Shot, List<(Renderer r, int layer, int order)>> sunk = [];
    private string spearLayer;
    private int spearOrder;
    private Shot held, flying, caughtShot;
    private string flown;
    private GameObject chips, dust, hers, scouts, strikeBurst, blade;
    /// <summary>
    /// Shots that touched the hero. landed takes them out and skips their break effect.
    /// </summary>
    private HashSet<Shot> hitHer = [];
    private bool aiming;
    private bool broken;
    private float size, floorY, since, strikeAt, popAt, poppedAt, grindOver, loopOver;
    private float waited, endAt;
    private bool lowering;
    /// <summary>
    /// Last flight drawn and how many times in a row it has come up, used by mixedDraw to cap
    /// repeats.
    /// </summary>
    private string mixedLast = "";
    private int mixedRun;
    private tk2dSpriteAnimationClip guardDown;
    private float guardDownSeconds;
    private RandomAudioClipTable stirSound;
    private Vector2 caughtAt;

    /// <summary>
    /// Swoop flight: first slows the upward throw to a stop at SwoopRiseBrake units/s², with no
    /// sideways motion. It then hangs still for SwoopHang seconds and dives at speed 20. The dive
    /// starts 80° below horizontal and eases level over 0.65 s. From the release speed of 20, the
    /// rise lasts 20/60 ≈ 0.33 s.
    /// </summary>
    private static IEnumerator Swoop(Shot s, float forward)
    {
        while (s != null && !s.Over && !s.Struck && s.Velocity.y > 0f)
        {
            s.Velocity = new Vector2(0f, s.Velocity.y - SwoopRiseBrake * Time.deltaTime);
            yield return null;
        }
        var hung = 0f;
        while (hung < SwoopHang)
        {
            if (s == null || s.Over || s.Struck)
            {
                yield break;
            }
            s.Velocity = Vector2.zero;
            yield return null;
            hung += Time.deltaTime;
        }
        hung = 0f;
        while (s != null && !s.Over && !s.Struck)
        {
            var u = Mathf.Clamp01(hung / SwoopEase);
            // Cubic ease-out. u = 0.5 gives eased = 0.875, so the angle is −80·0.125 = −10°.
            var eased = 1f - (1f - u) * (1f - u) * (1f - u);
            var angle = -SwoopSteep * (1f - eased) * Mathf.Deg2Rad;
            s.Velocity = new Vector2(forward * Mathf.Cos(angle), Mathf.Sin(angle)) * SwoopSpeed;
            yield return null;
            hung += Time.deltaTime;
        }
    }

    /// <summary>
    /// Sets a shot's velocity each physics step from a velocity curve in the boss's forward frame,
    /// where x is mirrored by forward. It never lets the next step go below floorLine. The curve is
    /// read at time elapsed in fixed steps, so it plays the same at any frame rate.
    /// </summary>
    private static IEnumerator Steered(Shot s, float forward, Func<float, Vector2> velocity, float floorLine, Action<bool> grounded)
    {
        var step = new WaitForFixedUpdate();
        var dt = Time.fixedDeltaTime;
        var t = 0f;
        while (s != null && !s.Over && !s.Struck)
        {
            var v = velocity(t);
            var y = s.transform.position.y;
            // When this step would carry the shot below the line, the vertical speed is replaced
            // by exactly the speed that lands it on the line in one step. grounded then reports
            // whether the shot is riding the floor.
            var low = y + v.y * dt < floorLine;
            if (low)
            {
                v.y = (floorLine - y) / dt;
            }
            grounded(low);
            s.Velocity = new Vector2(forward * v.x, v.y);
            yield return step;
            t += dt;
        }
    }

    /// <summary>
    /// Height of the boss's feet below his pivot, scaled by his size.
    /// </summary>
    private static float FeetUp(Kit k) => 2.37f * Mathf.Abs(k.Self.transform.localScale.y);

    private float Facing() => k.FacingRight ? 1f : -1f;

    /// <summary>
    /// With on true, moves every child renderer of a shot onto the spear sorting layer and records
    /// its originals first. With on false, puts those originals back. A shot already recorded is
    /// skipped, so a second call cannot overwrite the stored originals with the spear values.
    /// </summary>
    private void behind(Shot s, bool on)
    {
        if (s == null)
        {
            return;
        }
        if (!on)
        {
            if (sunk.TryGetValue(s, out var layers))
            {
                foreach (var (r, layer, order) in layers)
                {
                    if (r != null)
                    {
                        r.sortingLayerID = layer;
                        r.sortingOrder = order;
                    }
                }
                sunk.Remove(s);
            }
            return;
        }
        if (spearLayer == null || sunk.ContainsKey(s))
        {
            return;
        }
        var originals = new List<(Renderer, int, int)>();
        foreach (var r in s.GetComponentsInChildren<Renderer>(true))
        {
            originals.Add((r, r.sortingLayerID, r.sortingOrder));
            r.sortingLayerName = spearLayer;
            r.sortingOrder = spearOrder;
        }
        sunk[s] = originals;
    }

    private void UnsinkAll()
    {
        // Iterates over a copy because behind removes entries from the dictionary.
        foreach (var s in new List<Shot>(sunk.Keys))
        {
            behind(s, false);
        }
        sunk.Clear();
    }

    /// <summary>
    /// Unit direction from a point toward the hero's middle, with the forward distance kept at 1 or
    /// more. That keeps the throw heading forward even when the hero is directly above or below.
    /// Without a hero it aims 8 ahead and 4 up.
    /// </summary>
    private Vector2 TowardHero(Vector3 from)
    {
        var aim = HeroController.instance != null ? HeroController.instance.transform.position : from + new Vector3(Facing() * 8f, 4f);
        return new Vector2(Facing() * Mathf.Max(1f, Mathf.Abs(aim.x - from.x)), aim.y - HeroMiddleBelow - from.y).normalized;
    }

    /// <summary>
    /// Point in front of and above the boss where the held shot settles. The high variant is nearer
    /// and higher, and both scale with his size.
    /// </summary>
    private Vector3 plateau(bool high = false) => k.Self.transform.position + new Vector3(Facing() * (high ? HighAhead : HangAhead) * size, (high ? HighUp : HangUp) * size - FeetUp(k));
    /// <summary>
    /// Floor point in front of the boss where the shot breaks out.
    /// </summary>
    private Vector3 sweepFeet() => new(k.Self.transform.position.x + Facing() * SweepAhead * size, floorY, 0.002f);

    /// <summary>
    /// Picks Loop or Boomerang at random. A pick that has already come up MixedMostRunning (2)
    /// times in a row is swapped for the other, so Loop, Loop can never be followed by a third
    /// Loop.
    /// </summary>
    private string mixedDraw()
    {
        var pick = MixedFlights[UnityEngine.Random.Range(0, MixedFlights.Length)];
        if (pick != mixedLast || mixedRun < MixedMostRunning)
        {
            return pick;
        }
        var others = Array.FindAll(MixedFlights, x => x != mixedLast);
        return others[UnityEngine.Random.Range(0, others.Length)];
    }

    /// <summary>
    /// Position of the held shot at the moment it is read. It rises from just below the floor to
    /// one unit above the plateau and falls back to the plateau exactly when the strike is due. The
    /// gravity is chosen so that rise time plus the one-unit fall equals lift. With lift 0.5 and a
    /// climb of 8: runLift = 4, fall ≈ 1.414, gravity ≈ 117, launch speed ≈ 43.3. Time is clamped,
    /// so the shot waits at the plateau if the strike is late.
    /// </summary>
    private Vector3 aloft()
    {
        var low = sweepFeet();
        var top = plateau(High(flown));
        var lift = Mathf.Max(0.05f, strikeAt - popAt);
        var stop = floorY - RiseFrom;
        var apex = top.y + TossOver;
        var runLift = Mathf.Sqrt(2f * Mathf.Max(0.01f, apex - stop));
        var fall = Mathf.Sqrt(2f);
        var gravity = Mathf.Pow((runLift + fall) / lift, 2f);
        var initial = runLift * Mathf.Sqrt(gravity);
        var t = Mathf.Min(Time.time - poppedAt, lift);
        return new Vector3(Mathf.Lerp(low.x, top.x, t / lift), stop + initial * t - 0.5f * gravity * t * t, top.z);
    }

    /// <summary>
    /// Builds the spec of one flight on a copy of the matching base spec. Wall is set to Break
    /// before the switch, so that the boomerang case can override it with a single Bounce.
    /// </summary>
    private Shot.Spec flightOf(string f) => (High(f) ? LoopShot : f == Grind ? GrindShot : BarbShot).With(x =>
    {
        x.Damage = damage.Value;
        if (!High(f) && f != Grind)
        {
            x.Wall = Shot.OnWall.Break;
        }
        switch (f)
        {
            case Loop:
                x.Speed = loopOut.Value;
                break;
            case AtWall:
                x.Speed = AtWallSpeed;
                break;
            case Grind:
                x.Speed = grindSpeed.Value;
                x.Spin = -Facing() * ScoutSpin;
                break;
            case "Lob":
                x.Path = Shot.Path.Arc;
                x.Gravity = LobGravity;
                x.Speed = LobAcross;
                break;
            case "Swoop":
                x.Speed = SwoopUp;
                break;
            case "Curve":
                x.Speed = returnSpeed.Value;
                x.Pull = new Vector2(0f, CurveLift);
                break;
            default:
                x.Speed = returnSpeed.Value;
                x.PullFrom = returnFor.Value;
                // The boomerang gets pulled back and down by these amounts once ReturnSeconds have
                // passed. CatchBack lets the boss catch it on return.
                x.Pull = new Vector2(-returnPull.Value, -returnSink.Value);
                x.CatchBack = true;
                x.Wall = Shot.OnWall.Bounce;
                x.Bounces = 1;
                break;
        }
    });

    /// <summary>
    /// Ease-out used on the loop's climb. With LoopOutEase 0 it is a sine ease-out. Otherwise it is
    /// a power ease-out of that exponent, so 2 gives 0.75 at u = 0.5.
    /// </summary>
    private float ClimbEase(float u) => loopEase.Value > 0f ? 1f - Mathf.Pow(1f - Mathf.Clamp01(u), loopEase.Value) : Mathf.Sin(Mathf.PI / 2f * u);
    private bool hooks => loopHook.Value > 0f;
    /// <summary>
    /// Seconds the climb phase lasts. With the defaults and hooking on: (100−40)/150 = 0.4 s.
    /// </summary>
    private float climbEnd() => hooks ? (loopHookFrom.Value - loopStart.Value) / loopClimb.Value : (180f - loopStart.Value) / loopTurn.Value;
    /// <summary>
    /// Seconds the hook phase lasts. With the defaults: (255−100)/900 ≈ 0.172 s.
    /// </summary>
    private float hookSpan() => hooks ? (loopHookTo.Value - loopHookFrom.Value) / loopHook.Value : 0f;
    /// <summary>
    /// Seconds until the loop reaches 360°. With the defaults: 0.4 + 0.172 + (360−255)/150 = 1.272
    /// s. Without hooking it is (360−LoopStart)/LoopTurn.
    /// </summary>
    private float swingSeconds() => hooks ? climbEnd() + hookSpan() + (360f - loopHookTo.Value) / loopFlare.Value : (360f - loopStart.Value) / loopTurn.Value;

    /// <summary>
    /// Loop velocity at time t in the forward frame. The heading angle climbs from LoopStart at
    /// LoopClimbTurn, swings fast at LoopHookTurn between HookFrom and HookTo, then flares at
    /// LoopFlareTurn up to a cap of 360°. Speed eases from LoopOutSpeed down to LoopTopSpeed over
    /// the climb, holds through the hook, then eases toward LoopSweepSpeed by the end of the swing.
    /// </summary>
    private Vector2 LoopVelocity(float t)
    {
        var climbDone = climbEnd();
        var hookDone = climbDone + hookSpan();
        var swingEnd = swingSeconds();
        float initial = loopOut.Value, topSpeed = loopTop.Value, sweepSpeed = loopSweep.Value;
        float degree;
        if (!hooks)
        {
            degree = Mathf.Min(loopStart.Value + loopTurn.Value * t, 360f);
        }
        else if (t <= climbDone)
        {
            degree = loopStart.Value + loopClimb.Value * t;
        }
        else if (t <= hookDone)
        {
            degree = loopHookFrom.Value + loopHook.Value * (t - climbDone);
        }
        else
        {
            degree = Mathf.Min(loopHookTo.Value + loopFlare.Value * (t - hookDone), 360f);
        }
        float speed;
        var topEnd = hooks ? hookDone : climbDone;
        // The last phase uses a cosine ease-in from
        // top speed to sweep speed over the time between the end of the top hold and the end of
        // the swing.
        speed = t <= climbDone ? Mathf.Lerp(initial, topSpeed, ClimbEase(t / climbDone)) : t <= topEnd ? topSpeed : t <= swingEnd ? Mathf.Lerp(topSpeed, sweepSpeed, 1f - Mathf.Cos(Mathf.PI / 2f * (t - topEnd) / Mathf.Max(0.01f, swingEnd - topEnd))) : sweepSpeed;
        degree *= Mathf.Deg2Rad;
        return new Vector2(Mathf.Cos(degree), Mathf.Sin(degree)) * speed;
    }

    /// <summary>
    /// Grind velocity at time t. The heading starts at −GrindDown and turns upward at GrindTurn °/s
    /// until it is capped at GrindClimb, at constant GrindSpeed. With the defaults it starts
    /// straight down and levels out at +30° after (30+90)/75 = 1.6 s.
    /// </summary>
    private Vector2 GrindVelocity(float t)
    {
        var degree = Mathf.Min(grindTurn.Value * t - grindDown.Value, grindClimb.Value) * Mathf.Deg2Rad;
        return new Vector2(Mathf.Cos(degree), Mathf.Sin(degree)) * grindSpeed.Value;
    }

    /// <summary>
    /// Checks that a loop released from the high plateau stays clear of the arena wall ahead. It
    /// sums forward motion in fixed steps over the climb and hook, or over the whole swing without
    /// hooking, then adds half the sickle box. When no arena is known it allows the loop.
    /// </summary>
    private bool room()
    {
        var arena = k.Arena;
        if (arena == null)
        {
            return true;
        }
        var forward = 0f;
        var farthest = 0f;
        var until = hooks ? climbEnd() + hookSpan() : swingSeconds();
        for (var t = 0f; t <= until; t += Time.fixedDeltaTime)
        {
            forward += LoopVelocity(t).x * Time.fixedDeltaTime;
            farthest = Mathf.Max(farthest, forward);
        }
        var outward = plateau(true).x;
        var measured = Facing() > 0f ? arena.InnerRight - outward : outward - arena.InnerLeft;
        return farthest + LoopShot.Box.Value.x * 0.5f < measured;
    }

    /// <summary>
    /// Picks the borrowed prefab whose thunk and break effects a shot uses. The match is by spec
    /// name, and a plain barb gets none.
    /// </summary>
    private GameObject PrefabOf(Shot s)
    {
        if (s.S.Name == LoopShot.Name)
        {
            return hers;
        }
        if (s.S.Name == GrindShot.Name)
        {
            return scouts;
        }

        return null;
    }

    /// <summary>
    /// Records hero hits so landed can skip the break. Prefab-backed shots also get a thunk effect
    /// when they hit terrain.
    /// </summary>
    private void TrackHits(Shot s)
    {
        s.HitHero += (sh, _) => hitHer.Add(sh);
        if (PrefabOf(s) is { } prefab)
        {
            s.HitTerrain += (sh, _) => Runner.Run(ThunkWhenStuck(sh, prefab));
        }
    }

    /// <summary>
    /// End effects of a released shot. Prefab-backed shots break only if they never touched the
    /// hero, while barbs always shatter into chips with a sound.
    /// </summary>
    private void landed(Shot s, Vector2 at)
    {
        var couldHit = hitHer.Remove(s);
        if (PrefabOf(s) is { } prefab)
        {
            if (!couldHit)
            {
                Broke(s, at, prefab);
            }
        }
        else
        {
            Bones.Cover(chips, at, ShatterChipsSize, ShatterChipsShare, 0f, ShatterChipsOut, ShatterChipsUp);
            Picks.Play("homerun-shatter", at, 0.8f, "hunter_cage_break", UnityEngine.Random.Range(1f, 1.2f), k.Self);
        }
    }

    /// <summary>
    /// Flips the grind disc's drawing when the boss faces left, so its look matches the direction
    /// it travels.
    /// </summary>
    private void MirrorDisc(Shot s)
    {
        if (s != null && Facing() < 0f && s.transform.Find(s.S.Name + " Drawing") is { } drawing)
        {
            drawing.localScale = new Vector3(-Mathf.Abs(drawing.localScale.x), drawing.localScale.y, drawing.localScale.z);
        }
    }

    /// <summary>
    /// Waits one frame before checking Stuck, so the shot has settled into the wall, then adds the
    /// thunk effect onto its drawing.
    /// </summary>
    private static IEnumerator ThunkWhenStuck(Shot s, GameObject prefab)
    {
        yield return null;
        if (s == null || !s.Stuck || s.transform.Find(s.S.Name + " Drawing") is not { } drawing)
        {
            yield break;
        }
        part(prefab, ThunkEffect, drawing, drawing);
    }

    /// <summary>
    /// Copies a child of the prefab found at path under parent, sorts it one above the first
    /// renderer under over, activates it and plays its particles. It returns null when the path is
    /// missing.
    /// </summary>
    private static GameObject part(GameObject prefab, string path, Transform parent, Transform over)
    {
        if (prefab.transform.Find(path) is not { } original)
        {
            return null;
        }
        var made = UnityEngine.Object.Instantiate(original.gameObject, parent, worldPositionStays: false);
        if (over.GetComponentInChildren<Renderer>() is { } above)
        {
            foreach (var r in made.GetComponentsInChildren<Renderer>(true))
            {
                r.sortingLayerID = above.sortingLayerID;
                r.sortingOrder = above.sortingOrder + 1;
            }
        }
        made.SetActive(true);
        if (made.GetComponent<ParticleSystem>() is { } burst)
        {
            burst.Play(true);
        }
        return made;
    }

    /// <summary>
    /// The break effects go on a separate holder, not on the shot, so they outlive it. The holder
    /// copies the drawing's world pose and scale, or falls back to the end point and spec scale,
    /// and is destroyed after BreakFor seconds.
    /// </summary>
    private static void Broke(Shot s, Vector2 at, GameObject prefab)
    {
        var disc = s.transform.Find(s.S.Name + " Drawing");
        var holder = new GameObject(s.S.Name + " Break").transform;
        if (disc != null)
        {
            holder.SetPositionAndRotation(disc.position, disc.rotation);
            holder.localScale = disc.lossyScale;
        }
        else
        {
            holder.position = new Vector3(at.x, at.y, s.transform.position.z);
            holder.localScale = Vector3.one * s.S.Scale;
        }
        part(prefab, BreakEffect, holder, disc ?? holder);
        part(prefab, BreakBits, holder, disc ?? holder);
        UnityEngine.Object.Destroy(holder.gameObject, BreakFor);
    }

    /// <summary>
    /// Builds a hidden, inactive object under the boss, named like the library GrindShot asks for.
    /// It holds two single-frame looping clips: the flying sprite, and the child "Sickle" sprite
    /// for sticking (the body again if there is none). It returns the larger half-extent of the
    /// body sprite times the disc scale, or 0 when the prefab is not to hand.
    /// </summary>
    private static float ScoutDrawing(Kit k)
    {
        tk2dSpriteAnimationClip Still(string name, tk2dBaseSprite drawing)
        {
            return new tk2dSpriteAnimationClip()
            {
                name = name,
                fps = 1f,
                wrapMode = tk2dSpriteAnimationClip.WrapMode.Loop,
                frames =
                [
                    new()
                    {
                        spriteCollection = drawing.Collection,
                        spriteId = drawing.spriteId
                    }
                ]
            };
        }
        var scout = Borrow.Get<GameObject>(ScoutSickle);
        var body = scout != null ? scout.GetComponent<tk2dBaseSprite>() : null;
        if (body is null || body.Collection == null)
        {
            BonemasterPlugin.Log.LogWarning("bone homerun: the scout's sickle is not to hand; the grind has no drawing");
            return 0f;
        }
        var stick = scout.transform.Find("Sickle")?.GetComponent<tk2dBaseSprite>() ?? body;
        var housing = new GameObject(ScoutLibrary);
        housing.transform.SetParent(k.Self.transform, false);
        housing.SetActive(false);
        housing.AddComponent<tk2dSpriteAnimation>().clips = [Still(ScoutFly, body), Still(ScoutStick, stick)];
        var bounds = body.Collection.spriteDefinitions[body.spriteId].GetBounds();
        return Mathf.Max(bounds.extents.x, bounds.extents.y) * GrindShot.Scale;
    }

    /// <summary>
    /// Copies a particle part under the rig's holder at its origin, sorted three above the rig's
    /// renderer when there is one.
    /// </summary>
    private static GameObject addPart(Transform part, ref SparkRig rig)
    {
        var made = UnityEngine.Object.Instantiate(part.gameObject, rig.holder.transform, worldPositionStays: false);
        made.name = GrindShot.Name + " " + part.name;
        made.transform.localPosition = Vector3.zero;
        if (rig.over != null)
        {
            foreach (var r in made.GetComponentsInChildren<Renderer>(true))
            {
                r.sortingLayerID = rig.over.sortingLayerID;
                r.sortingOrder = rig.over.sortingOrder + 3;
            }
        }
        return made;
    }

    private struct SparkRig { public GameObject holder; public Renderer over; }

    /// <summary>
    /// Runs grind sparks under a flying disc until it ends or sticks. Each frame it casts 0.6 units
    /// down on layer 8, places the sparks at the hit point just in front of the disc and emits only
    /// while floor is found. The holder is mirrored to the facing, and emission is scaled to 40% of
    /// the borrowed rates.
    /// </summary>
    private static IEnumerator sparks(Shot s, GameObject blade, float forward, Renderer over)
    {
        var rig = new SparkRig { over = over };
        var line = blade != null ? blade.transform.Find(SparkPart) : null;
        if (blade == null || line == null)
        {
            yield break;
        }
        rig.holder = new GameObject(GrindShot.Name + " Sparks");
        var scale = blade.transform.localScale;
        rig.holder.transform.localScale = new Vector3(forward > 0f ? Mathf.Abs(scale.x) : -Mathf.Abs(scale.x), scale.y, scale.z);
        var made = addPart(line, ref rig);
        var particles = made.GetComponent<ParticleSystem>();
        if (particles != null)
        {
            var emission = particles.emission;
            emission.rateOverTimeMultiplier *= SparkShare;
            emission.rateOverDistanceMultiplier *= SparkShare;
        }
        made.SetActive(true);
        while (s != null && !s.Over && !s.Stuck)
        {
            var hit = Physics2D.Raycast(s.transform.position, Vector2.down, SparkRay, 1 << 8);
            if (hit.collider != null)
            {
                rig.holder.transform.position = new Vector3(hit.point.x, hit.point.y, s.transform.position.z - 0.01f);
                if (particles != null && !particles.isEmitting)
                {
                    particles.Play(true);
                }
            }
            else if (particles != null && particles.isEmitting)
            {
                particles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
            yield return null;
        }
        if (particles != null)
        {
            particles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }
        // The delay lets emitted particles finish before the holder is removed.
        UnityEngine.Object.Destroy(rig.holder, 0.5f);
    }

    private void PopOnFrame()
    {
        if (aiming && !popped)
        {
            Pop();
        }
    }

    private void StrikeOnFrame()
    {
        if (aiming && popped)
        {
            k.Fsm.SendEvent("FINISHED");
        }
    }

    /// <summary>
    /// Once per move, the first time the shot pops: reads the arena floor, raises dust and plays a
    /// stir clip drawn from the ambush state's audio table.
    /// </summary>
    private void StirFloor()
    {
        broken = true;
        var arena = k.Arena;
        if (arena != null)
        {
            floorY = arena.Floor;
        }
        Bones.Burst(dust, sweepFeet(), BurstSeconds, BurstDensity, BurstLead);
        if (stirSound != null && stirSound.SelectClip(true) is { } clip)
        {
            Picks.Play("homerun-stir", sweepFeet(), StirVolume, clip.name, stirSound.SelectPitch(), k.Self);
        }
    }

    /// <summary>
    /// Chooses the flight and creates the held shot on the aloft arc. A hero on a wall always gets
    /// the Wall flight and leaves the repeat count alone. Otherwise the setting or a Mixed draw
    /// decides, with Loop falling back to Boomerang when room fails. From the phase set by
    /// ExtraGrindFromPhase onward, a second grind disc is also fired unless the flight is already
    /// Grind.
    /// </summary>
    private void Pop()
    {
        popped = true;
        breached = false;
        if (!broken)
        {
            StirFloor();
        }

        poppedAt = Time.time;
        if (k.HeroOnWall)
        {
            flown = AtWall;
        }
        else
        {
            flown = flight.Value == Mixed ? mixedDraw() : flight.Value;
            if (flown == Loop && !room())
            {
                flown = Boomerang;
            }
            // Counts repeats whether or not Mixed chose the flight, so a fixed setting also feeds
            // the cap that mixedDraw applies later.
            mixedRun = flown == mixedLast ? mixedRun + 1 : 1;
            mixedLast = flown;
        }
        held = Shot.Hold(flightOf(flown), aloft, k.Self);
        if (held != null)
        {
            TrackHits(held);
        }
        if (flown == Grind)
        {
            MirrorDisc(held);
        }
        if (flown == Loop && held != null)
        {
            var first = LoopVelocity(0f).normalized;
            // Turns the sickle to its first loop heading, mirrored by facing, before release.
            held.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(first.y, Facing() * first.x) * Mathf.Rad2Deg);
        }
        if (flown == AtWall && held != null)
        {
            var heading = TowardHero(plateau(High(flown)));
            held.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(heading.y, heading.x) * Mathf.Rad2Deg);
        }
        behind(held, true);
        Picks.Play("homerun-sweep", k.Self.transform.position, 0.8f, "bone_hunter_sword_2", k.PitchScale, k.Self);
        if (k.Phase >= extraGrind.Value && flown != Grind)
        {
            tossGrind();
        }
    }

    /// <summary>
    /// Hands a released shot to Steered with its floor line: the floor plus the disc or sickle
    /// clearance. The grounded callback sinks the shot behind the scenery while it rides the floor,
    /// and Ended restores its sorting.
    /// </summary>
    private void steer(Shot s, Func<float, Vector2> path, bool grind)
    {
        s.Ended += (sh, _) => behind(sh, false);
        Runner.Run(Steered(s, Facing(), path, floorY + (grind ? grindOver : loopOver), on => behind(s, on)));
        if (grind)
        {
            Runner.Run(sparks(s, blade, Facing(), k.Self.GetComponent<Renderer>()));
        }
    }

    /// <summary>
    /// Fires an extra disc from the floor just ahead of the boss along the grind curve's first
    /// heading. It then wires it like a struck grind shot and breaks the floor with chips and sound
    /// at its foot.
    /// </summary>
    private void tossGrind()
    {
        var heading = GrindVelocity(0f).normalized;
        var at = new Vector3(k.Self.transform.position.x + Facing() * SweepNear * size, floorY + grindOver, 0.002f);
        var disc = Shot.Fire(flightOf(Grind), at, new Vector2(Facing() * heading.x, heading.y), k.Self, 0f);
        if (disc is null)
        {
            return;
        }
        TrackHits(disc);
        MirrorDisc(disc);
        disc.Ended += landed;
        behind(disc, true);
        steer(disc, GrindVelocity, true);
        Bones.Cover(chips, new Vector3(at.x, floorY + PopChipsSize.y * 0.5f, 0f), PopChipsSize, ChipsCover, 0f, ChipsOut, ChipsUp);
        Picks.Play("homerun-grind", new Vector3(at.x, floorY, 0f), GrindSpawnVolume, "carmelita_large_spikes_kkck_up", GrindSpawnPitch, k.Self);
    }

    /// <summary>
    /// Breaks the floor where the shot came up, with chips centred half their height above the
    /// floor.
    /// </summary>
    private void Breach()
    {
        breached = true;
        Bones.Cover(chips, sweepFeet() + new Vector3(0f, PopChipsSize.y * 0.5f, 0f), PopChipsSize, ChipsCover, 0f, ChipsOut, ChipsUp);
        Picks.Play("homerun-pop", sweepFeet(), 0.9f, "carmelita_large_spikes_kkck_up", 1f, k.Self);
    }

    /// <summary>
    /// Releases the held shot along its flight. It hooks catch and end handlers, places the strike
    /// flash and sets flying for the catch state. It returns early when there is nothing held.
    /// </summary>
    private void strike()
    {
        struck = true;
        if (popped && !breached)
        {
            Breach();
        }
        // Sorting comes back before release, so the shot is drawn in front while it flies.
        behind(held, false);
        if (held == null || !held.Held)
        {
            return;
        }
        var from = held.transform.position;
        held.Caught += (s, _) =>
        {
            caughtShot = s;
            caught = true;
            caughtAt = s.transform.position;
        };
        // A caught shot gets the catch effects in the catch state instead of landing effects.
        // Clearing flying tells the catch state that the shot is gone.
        held.Ended += (s, end) =>
        {
            if (caughtShot != s)
            {
                landed(s, end);
            }
            if (flying == s)
            {
                flying = null;
            }
        };
        Vector2 heading;
        switch (flown)
        {
            case Loop:
            case Grind:
            {
                Func<float, Vector2> path = flown == Loop ? LoopVelocity : GrindVelocity;
                var first = path(0f).normalized;
                heading = new Vector2(Facing() * first.x, first.y);
                held.Release(heading, -1f);
                steer(held, path, flown == Grind);
                break;
            }
            case "Lob":
            {
                var target = HeroController.instance != null ? HeroController.instance.transform.position : from + new Vector3(Facing() * 8f, 0f, 0f);
                // Lands at the hero's x, a little above the floor. Without a hero the target is 8
                // ahead on the shot's own height.
                held.ReleaseAt(new Vector3(target.x, floorY + LobAtFeet, from.z));
                heading = held.Velocity.sqrMagnitude > 0.0001f ? held.Velocity.normalized : Vector2.up;
                break;
            }
            case "Swoop":
                held.Release(Vector2.up, -1f);
                heading = Vector2.up;
                Runner.Run(Swoop(held, Facing()));
                break;
            case "Curve":
            {
                var angle = -CurveDown * Mathf.Deg2Rad;
                heading = new Vector2(Facing() * Mathf.Cos(angle), Mathf.Sin(angle));
                held.Release(heading, -1f);
                break;
            }
            case AtWall:
                heading = TowardHero(from);
                held.Release(heading, -1f);
                break;
            default:
            {
                var aim = aimUp.Value;
                if (HeroController.instance != null)
                {
                    var hero = HeroController.instance.transform.position;
                    // Angle to the hero's middle with the forward distance kept at 1 or more,
                    // clamped to [−AimMaxDown, AimMaxUp]. A hero 6 ahead and 2 above gives ≈18.4°,
                    // and the default upper limit cuts that to 10°.
                    aim = Mathf.Clamp(Mathf.Atan2(hero.y - HeroMiddleBelow - from.y, Mathf.Max(1f, Mathf.Abs(hero.x - from.x))) * Mathf.Rad2Deg, -aimDown.Value, aimUp.Value);
                }
                heading = new Vector2(Facing() * Mathf.Cos(aim * Mathf.Deg2Rad), Mathf.Sin(aim * Mathf.Deg2Rad));
                held.Release(heading, -1f);
                break;
            }
        }
        var tilt = Mathf.Atan2(heading.y, Mathf.Abs(heading.x)) * Mathf.Rad2Deg;
        var right = Facing() > 0f;
        // Slant of the strike flash: the throw's tilt minus 50°, mirrored for left. A level throw
        // to the right gives −50°.
        var fan = right ? tilt - StrikeFanAngle : StrikeFanAngle - tilt;
        var reach = High(flown) ? LoopShot.Box.Value.y * 0.5f : flown == Grind ? GrindShot.Radius : BarbShot.Radius;
        // Starts the flash behind the shot by its reach along the heading, then adds a fixed
        // forward-up offset, rotated by the fan and scaled by StrikeBurstSize.
        var burstAt = from - (Vector3)(heading * reach) + Quaternion.Euler(0f, 0f, fan) * new Vector3((right ? 1f : -1f) * StrikeBurstAhead, StrikeBurstUp, 0f) * StrikeBurstSize;
        Bones.Play(strikeBurst, burstAt + new Vector3(0f, 0f, -0.01f), right, StrikeBurstSize, 1f, 0, 1f, fan, 0f);
        Picks.Play("homerun-strike", from, 1f, StrikeSound, UnityEngine.Random.Range(0.85f, 1.15f), k.Self);
        flying = held;
        held = null;
    }

    /// <summary>
    /// Turns the boss's invincibility on or off for the guard. A missing health object is skipped.
    /// </summary>
    private void defenceWindow(bool on)
    {
        if (k.Health == null)
        {
            return;
        }
        k.Health.IsInvincible = on;
        if (on)
        {
            k.Health.InvincibleFromDirection = 0;
        }
    }
}
