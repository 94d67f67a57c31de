/*
 * Chooses, each time the jump branch runs, between the stock jump and a route onto the wall behind
 * the boss, and wires copies of the stock jump and cling states in his state machine to carry that
 * route. One test, Cornered, decides: Fits calls it, and AtWall calls it both for the branch's
 * WALL choice and again at the antic. AtWall stores the side and the wall's x in ClingLeft and
 * wallX, which the launch target, the cling ray and the kick all read later. BuildStates fetches
 * the copies PrepareStates makes with MustGetState, so they must exist by then. Its callbacks
 * share wallX and launchedAt through the closure.
 */
using BepInEx.Configuration;
using BossKit.Core;
using BossKit.Fight;
using BossKit.World;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Silksong.FsmUtil;
using UnityEngine;

namespace Bonemaster.Boss.Moves;

/// <summary>
/// The jump branch. Usually this is the stock jump, aimed a little short of the hero. When a wall is close
/// behind him and the hero is near it, he instead jumps onto that wall, clings to it and kicks off toward the hero.
/// </summary>
internal sealed class Jump : Move
{
    public override string Name => "Jump";
    protected override string Section => "Move: Jump";
    public override string Event => "JUMP";
    /// <summary>
    /// Entry state of the move: First returns it, and BuildStates redirects Chase's JUMP transition
    /// here, so both ways into the jump pass the WALL test.
    /// </summary>
    public const string Branch = "Jump Route?";
    public override string First => Branch;
    protected override string DefaultWeights => "1, 1";
    protected override Ranges In => Ranges.Close | Ranges.Far;
    protected override int MaxInARow => 1;

    private ConfigEntry<bool> wallOn;      // WallCrossUp
    private ConfigEntry<bool> mindHer;     // MindHornetAtWall
    private ConfigEntry<float> wallReach;  // WallReach
    private ConfigEntry<float> kickPast;   // KickPast
    private ConfigEntry<float> kickMax;    // KickMaxSpeed
    private ConfigEntry<float> kickHeight; // KickHeight
    private ConfigEntry<float> landAt;     // LandAt
    private ConfigEntry<float> approach;
    private const float ApproachSeconds = 0.3f;   // how long the jump to the wall takes to reach it
    private const float MinToWall = 0.2f;         // closer is the stock wall jump
    private const float MinAirToCling = 0.2f;   // time in the air before the cling check runs
    private const float WallInView = 14f;   // how far the hero may be from that wall
    private const string ClingHold = "Wall Cling Hold";
    private const string PushOff = "Wall Push Off";
    /// <summary>
    /// Size and offset of the burst at the wall's foot; the kick rotates the offset with the wall's
    /// side before subtracting it.
    /// </summary>
    private const float KickBurstSize = 0.9f;
    private const float KickBurstAhead = 3.97f;
    private const float KickBurstUp = 0.23f;

    /// <summary>
    /// The move fits only when the wall route is possible; the side and wall position are thrown
    /// away here and worked out again by AtWall.
    /// </summary>
    protected override bool Fits(Kit k) => Cornered(k, out _, out _);

    private bool Cornered(Kit k, out bool left, out float wall)
    {
        // The side is picked from DX alone, before any arena check, so callers see it even when
        // the method returns false.
        left = k.DX > 0f;
        wall = 0f;
        // With the route switched off or no arena, wall stays 0 and the result is false.
        if (!wallOn.Value || k.Arena is not { } arena) return false;

        var x = k.Self.transform.position.x;
        wall = left ? arena.InnerLeft : arena.InnerRight;   // behind him
        // Example: x = 10, InnerLeft = 4, DX = 3 gives left, wall 4 and dist 6, which lies inside
        // 0.2 to the default reach of 9; x + DX - wall is 9, at most 14, so he is cornered.
        var dist = Mathf.Abs(x - wall);
        return dist >= MinToWall && dist <= wallReach.Value
               && Mathf.Abs(x + k.DX - wall) <= WallInView; // the hero is near that wall too
    }

    protected override void BindMore(ConfigFile config)
    {
        // Off makes Cornered return false, so Fits, the WALL choice and the antic's recheck all
        // refuse the wall route.
        wallOn = config.Bind(Section, "WallCrossUp", true,
            "The routes bent off the wall under him. A kick off a wall he's behind, a flight he started " +
            "into one, or either with a soft brake on his own land. Off: never.");
        // BepInEx clamps each ranged entry into its AcceptableValueRange, so Cornered never sees a
        // reach under 3 or over 15.
        wallReach = config.Bind(Section, "WallReach", 9f,
            new ConfigDescription("How close to that wall he's dealing with one. Further, and the hero's " +
                                  "steering carries his flight into it; the stock wall jump doesn't run.",
                new AcceptableValueRange<float>(3f, 15f)));
        kickPast = config.Bind(Section, "KickPast", 4f,
            new ConfigDescription("How far past the hero, as an arc clears, he's kicked too, so the " +
                                  "retreating dash carries him off the far wall instead of meeting him on it.",
                new AcceptableValueRange<float>(2f, 8f)));
        landAt = config.Bind(Section, "LandAt", 3.5f,
            new ConfigDescription("How short of the hero's feet he comes down in the soft brake.",
                new AcceptableValueRange<float>(2f, 12f)));
        // While this stays false, MindHer always returns false.
        mindHer = config.Bind(Section, "MindHornetAtWall", false,
            "Hold off when she's moving the other way, when the hit glances off one spindle. Off by default.");
        kickMax = config.Bind(Section, "KickMaxSpeed", 18f,
            new ConfigDescription("The most horizontal speed the kick carries, so the whole arc is clear " +
                                  "and the dash timing doesn't move with it. Reached only by a hero " +
                                  "right up against the wall.",
                new AcceptableValueRange<float>(10f, 45f)));
        kickHeight = config.Bind(Section, "KickHeight", 36f,
            new ConfigDescription("His height off the wall's foot at the kick, right arm straight up. " +
                                  "Bosses stock up to 48.",
                new AcceptableValueRange<float>(20f, 60f)));
        approach = config.Bind(Section, "ApproachHeight", 22f,
            new ConfigDescription("The height reached on the flight into the wall, so the arc clears it and " +
                                  "straightens before impact instead of touching it.",
                new AcceptableValueRange<float>(10f, 40f)));
    }

    /// <summary>
    /// The copies give the wall route its own Jump and cling states, so rewiring them leaves the
    /// stock jump's transitions as they were.
    /// </summary>
    protected override void PrepareStates(Kit k)
    {
        // Copies of the stock jump and wall-cling states for the route onto the wall.
        k.Copy(Name, "Jump Antic", "Wall Jump Antic");
        k.Copy(Name, "Jump Launch", "Wall Jump Launch");
        k.Copy(Name, "Jump Rise", "Wall Jump Rise");
        k.Copy(Name, "Jump Fall", "Wall Jump Fall");
        k.Copy(Name, "Wall L", "Wall Cling L");
        k.Copy(Name, "Wall R", "Wall Cling R");
    }

    protected override bool BuildStates(Kit k)
    {
        Stock.Adopt(k, Name, new[]
        {
            "Jump Dir", "Jump L", "Jump R", "Jump Aim", "Jump Antic",
            "Jump Launch", "Jump Rise", "ADash?", "ADash Range Out",
            "Jump Fall", "Land", "Wall L", "Wall R", "Walljump", "ADash Fall", "Skid", "Check Side",
        });

        var wallX = 0f;             // the wall he jumps to
        var launchedAt = 0f;        // when the jump to the wall launched
        var scale = Mathf.Abs(k.Self.transform.localScale.y);  // magnitude; stock flips it, so abs, not x
        var jumpX = k.Fsm.FsmVariables.FindFsmFloat("Jump X"); // the horizontal target Jump Launch reads; null if gone
        var yv = k.Fsm.FsmVariables.FindFsmFloat("Y Velocity");

        Route.Start(k, Name, Branch)
             .When("WALL", "Wall Jump Antic", AtWall)
             .Continue("Jump Dir", () => 1f)
             .Build().Forced = Brain.Practice.RouteOutcome;

        k.MarkBegin(Name, Branch);

        // The stock jump lands a little short of the hero, on his own side of them and inside the arena.
        FsmUtil.InsertAction(FsmUtil.MustGetState(k.Fsm, "Jump Launch"), 0,
            new Do { Enter = () =>
                {
                    // With no Jump X float or no hero, the stock target is left untouched.
                    if (jumpX == null || HeroController.instance == null) return;
                    var x = k.Self.transform.position.x;
                    var hx = HeroController.instance.transform.position.x;
                    // Example: boss x = 10, hero x = 4, LandAt 3.5: landSide is 1, the landing
                    // point is 7.5, and the target becomes 1.5 × (7.5 − 10) = −3.75, well inside
                    // ±15.
                    var landSide = x >= hx ? 1f : -1f;                // his own side of the hero
                    var landX = hx + landSide * landAt.Value;  // a little short of the hero
                    // Keeps the landing point 1.5 units in from each inner edge, so a hero near a
                    // wall can't pull the landing outside the arena.
                    if (k.Arena is { } arena) landX = Mathf.Clamp(landX, arena.InnerLeft + 1.5f, arena.InnerRight - 1.5f);
                    jumpX.Value = Mathf.Clamp(1.5f * (landX - x), -15f, 15f);
                } });

        // ADash? always dashes: its random and range picks are switched off.
        var dash = FsmUtil.MustGetState(k.Fsm, "ADash?");
        // With every random, range and send-by-name action disabled, the only event left is the
        // ADASH sent by the action added last.
        foreach (var action in dash.Actions)
            if (action is SendRandomEventV4 or SendRandomEventV2 or CheckAlertRangeByName or SendEventByName)
                action.Enabled = false;
        FsmUtil.AddAction(dash, new Do { Enter = () => k.Fsm.SendEvent("ADASH") });

        // Chase's jump goes through the branch.
        if (FsmUtil.GetTransition(FsmUtil.MustGetState(k.Fsm, "Chase"), "JUMP") != null)
            FsmUtil.ChangeTransition(k.Fsm, "Chase", "JUMP", Branch);

        // Toward the wall: he faces it, and the jump's horizontal target is the wall.
        var wallAntic = FsmUtil.MustGetState(k.Fsm, "Wall Jump Antic");
        foreach (var face in FsmUtil.GetActionsOfType<FaceObjectV2>(wallAntic))
            face.Enabled = false;                               // the facing is set below
        FsmUtil.InsertAction(wallAntic, 0, new Do { Enter = () =>
        {
            // He may have moved since the branch chose WALL, so ClingLeft and wallX are refreshed;
            // if he is no longer cornered the earlier values stand.
            AtWall();                                           // the wall again, from where he stands now
            var s = k.Self.transform.localScale;
            // Keeps the x scale's size but sets its sign from ClingLeft. Then, for example, wallX
            // = 4 and x = 10 give a target of (4 − 10) / 0.3 = −20, inside the ±30 clamp.
            k.Self.transform.localScale = new Vector3(Mathf.Abs(s.x) * (k.ClingLeft ? 1f : -1f), s.y, s.z);
            // reach the wall in ApproachSeconds
            if (jumpX != null) jumpX.Value = Mathf.Clamp((wallX - k.Self.transform.position.x) / ApproachSeconds, -30f, 30f);
        } });

        // The jump to the wall rises at ApproachHeight.
        var up = FsmUtil.GetFirstActionOfType<SetVelocity2d>(FsmUtil.MustGetState(k.Fsm, "Wall Jump Launch"));
        if (up != null)
        {
            up.y = new FsmFloat { Value = approach.Value };   // its own value, re-read at every launch
            // Put first in Wall Jump Launch so the configured height is written before the
            // SetVelocity2d further down uses it, and launchedAt marks the start of the cling
            // delay.
            FsmUtil.InsertAction(FsmUtil.MustGetState(k.Fsm, "Wall Jump Launch"), 0,
                new Do { Enter = () => { up.y.Value = approach.Value; launchedAt = Time.time; } });
        }
        else BonemasterPlugin.Log.LogWarning("jump: no SetVelocity2d in Wall Jump Launch; the jump to the wall keeps his jump's height");

        // A quick line as he takes off.
        foreach (var launch in new[] { "Jump Launch", "Wall Jump Launch" })
            FsmUtil.InsertAction(FsmUtil.MustGetState(k.Fsm, launch), 0, new Do { Enter = () => k.Say(k.Lines?.Quick, 1f) });

        // Held off the wall: he faces the hero and takes the stock jump instead.
        var push = k.New(Name, "Wall Jump Off");
        // Wall Jump Off ends in the stock Jump Launch, whose first action aims the landing short
        // of the hero again, so a held-off jump is an ordinary one.
        FsmUtil.AddAction(push, new Do
        {
            Enter = () => k.FaceHero(),
        });
        FsmUtil.AddTransition(push, "FINISHED", "Jump Launch");
        // MindHer is the test on the OPEN gate that sends the antic to Wall Jump Off; otherwise
        // the copied launch follows.
        Route.After(k, Name, "Wall Jump Go?", "Wall Jump Antic", new[] { "FINISHED" })
             .Gate("OPEN", push.Name, MindHer)
             .Continue("Wall Jump Launch", () => 1f)
             .Build();
        // These keep the copied launch, rise and fall chained to one another and end both airborne
        // copies in the shared Land.
        FsmUtil.ChangeTransition(k.Fsm, "Wall Jump Launch", "FINISHED", "Wall Jump Rise");
        FsmUtil.ChangeTransition(k.Fsm, "Wall Jump Rise", "FINISHED", "Wall Jump Fall");
        FsmUtil.ChangeTransition(k.Fsm, "Wall Jump Rise", "LAND", "Land");
        FsmUtil.ChangeTransition(k.Fsm, "Wall Jump Fall", "LAND", "Land");

        // In the air toward the wall, a ray from his center finds it and he clings.
        var ray = 1.2f * scale;

        // The ray reaches 1.2 times his vertical scale, so with a scale of 1.5 it reaches 1.8
        // units toward the cling side.
        foreach (var state in new[] { "Wall Jump Rise", "Wall Jump Fall" })
        {
            var s = FsmUtil.MustGetState(k.Fsm, state);
            FsmUtil.AddAction(s, new Do
            {
                Update = () =>
                {
                    // launchedAt is only stamped when Wall Jump Launch had a SetVelocity2d;
                    // otherwise it keeps its start value of 0.
                    if (Time.time - launchedAt < MinAirToCling)
                        return;                          // too soon after the launch
                    var hit = Physics2D.Raycast(k.Self.transform.position, k.ClingLeft ? Vector2.left : Vector2.right, ray, 256);
                    // The event is sent on every update that hits, and the first one moves him
                    // into the matching cling copy.
                    if (hit.collider != null) k.Fsm.SendEvent(k.ClingLeft ? "WALL L" : "WALL R");
                },
            });
            FsmUtil.AddTransition(s, "WALL L", "Wall Cling L");
            FsmUtil.AddTransition(s, "WALL R", "Wall Cling R");
        }

        // His own cling and push-off clips, spliced from his wall-grab drawings.
        bool hasHold = Clips.Splice(k.Self, ClingHold, 12f, false, new[]
        {
            new Clips.Segment
            {
                // Five drawings at 12 fps make a hold of about 0.42 s; hasHold is true only when
                // the splice returned a clip.
                Drawings = new[] { "BH_wall_grab0001", "BH_wall_grab0000", "BH_wall_grab0000", "BH_wall_grab0000", "BH_wall_grab0001" },
                Fps = 12f,
            },
        }) != null;
        Clips.Splice(k.Self, PushOff, 12f, true, 2, new[]
        {
            new Clips.Segment { Drawings = new[] { "BH_wall_grab0001" }, Fps = 12f },
            new Clips.Segment { Clip = "Jump Up" },
        });

        var kick = k.New(Name, "Wall Kick");
        var kickStreak = k.Child("ADash Effect");            // the dash afterimages
        var kickBurst = Bones.Hers(k.Self, "Kick Slam");

        // Both clings end in the kick when they finish, and a cancel drops him back into the
        // copied fall instead of the stock one.
        foreach (var cling in new[] { "Wall Cling L", "Wall Cling R" })
        {
            // off the cling: the kick; cancelled: the fall
            FsmUtil.ChangeTransition(k.Fsm, cling, "FINISHED", kick.Name);
            FsmUtil.ChangeTransition(k.Fsm, cling, "CANCEL", "Wall Jump Fall");
            if (hasHold)
            {
                var anim = FsmUtil.GetFirstActionOfType<Tk2dPlayAnimationWithEvents>(FsmUtil.MustGetState(k.Fsm, cling));
                if (anim != null)
                {
                    anim.clipName = ClingHold;
                    // Skips the warning below, which is logged only when the hold clip or the
                    // cling's animation action is missing.
                    continue;
                }
            }
            BonemasterPlugin.Log.LogWarning("jump: " + cling + " keeps his stock 0.25 s cling");
        }

        // The kick: off the wall past the hero, under doubled gravity, with a burst at the wall and a streak
        // along his path.
        FsmUtil.AddAction(kick, new Do
        {
            Enter = () =>
            {
                k.Play(PushOff);
                Picks.Play("wall-kick", k.Self.transform.position, 1f,
                           "bone_hunter_jump", k.PitchScale, k.Self);           // both pitched with him
                // Without a body the sounds still play, but no velocity, gravity or effects are
                // set.
                if (k.Body == null) return;
                // RiseSeconds divides by twice the world gravity, so it matches only while this
                // doubled scale holds.
                k.Body.gravityScale = 2f;
                var x = k.Self.transform.position.x;
                // The x terms cancel, leaving DX plus or minus KickPast over the rise time.
                // Example, with gravity at −9.81 and defaults: rise time 36 / 19.62 ≈ 1.83 s, so
                // DX = 3 off a left wall gives 7 / 1.83 ≈ 3.8, well under KickMaxSpeed.
                var vx = Mathf.Clamp((x + k.DX + (k.ClingLeft ? kickPast.Value : -kickPast.Value) - x) / RiseSeconds(),
                                     -kickMax.Value, kickMax.Value);
                k.Body.linearVelocity = new Vector2(vx, kickHeight.Value);
                // Keeps the state machine's Y Velocity float equal to the body's launch speed.
                if (yv != null) yv.Value = kickHeight.Value;
                var angle = k.ClingLeft ? -90f : 90f;
                var foot = new Vector3(wallX, k.Self.transform.position.y - 2.36f * scale * 0.5f, -0.01f);
                // Off a left wall the angle is −90°, which turns (−3.97, 0.23) into (0.23, 3.97);
                // scaled by 0.9 that is (0.207, 3.573), so the burst sits that far left of and
                // below the foot point.
                var offset = Quaternion.Euler(0f, 0f, angle) * new Vector3(-KickBurstAhead, KickBurstUp, 0f) * KickBurstSize;
                Bones.Play(kickBurst, foot - offset, false, KickBurstSize, 1f, 0, 1f, angle, 0f);
                k.StreakAlong(kickStreak, k.Body.linearVelocity, 2.36f, foot);
            },
            // done once he starts to fall
            Update = () => { if (k.Body != null && k.Body.linearVelocity.y < 0f) k.Fsm.SendEvent("FINISHED"); },
        });
        // The kick always ends in Dive Antic, once its Update sees him start to fall.
        FsmUtil.AddTransition(kick, "FINISHED", Dive.First);

        // The local functions below capture k, wallX and launchedAt along with the callbacks
        // above.
        return true;

        // Time to the top of the kick's arc under his doubled gravity.
        float RiseSeconds() => kickHeight.Value / Mathf.Max(1f, -Physics2D.gravity.y * 2f);

        // Example: clinging left with DX = 0.3, under 0.5, returns true, so the gate holds him off
        // the wall.
        bool MindHer()
        {
            if (!mindHer.Value) return false;
            return k.ClingLeft ? k.DX < 0.5f : k.DX > -0.5f;     // the hero isn't clearly away from that wall
        }

        // ClingLeft and wallX change only when he is cornered, so a failed check leaves the last
        // wall's values in place.
        bool AtWall()
        {
            if (!Cornered(k, out var left, out var wall)) return false;
            k.ClingLeft = left;
            wallX = wall;
            return true;
        }
    }
}
