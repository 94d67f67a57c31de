/*
 * Adds a configurable dash attack to the boss's PlayMaker machine, with BuildStates inserting
 * closures into adopted and copied states that read the config entries live. A dash goes from the
 * wind-up into GDash, then the Lunge Chain? branch either loops through Lunge Turn back into GDash
 * or goes to Lunge Finish?, which picks the dash slash or Lunge Skid. A hit landing during GDash
 * diverts to Lunge Pin, and fast motion toward a wall diverts to a wall hop and cling. The chain
 * count on k, the pinned flag and the wake run counter are shared by these closures. BuildStates
 * looks up the states that PrepareStates copies, so PrepareStates must run first.
 */
using System;
using System.Collections;
using BepInEx.Configuration;
using BossKit;
using BossKit.Core;
using BossKit.Fight;
using BossKit.World;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Silksong.FsmUtil;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Bonemaster.Boss.Moves;

internal sealed class Lunge : Move {
    /// <summary>
    /// Multiplier on body height: the player counts as high at DY ≥ bodyHeight × 1.5, e.g. 3.12 × 1
    /// × 1.5 = 4.68 units at scale 1.
    /// </summary>
    public const float HighAbove = 1.5f;
    public const string FirstState = "GDash Antic";
    public const string ShortAntic = "Slash Lunge Antic";
    public const string Branch = "Lunge Chain?";
    public const string FinishBranch = "Lunge Finish?";
    static readonly string[] AnticDrawings = ["BH_attack_ground0000", "BH_attack_ground0001",
                                              "BH_attack_ground0002", "BH_attack_ground0003",
                                              "BH_attack_ground0004"];
    static readonly string[] RiseDrawings = ["BH_skid_to_idle0000", "BH_up_slash_antic0001", "BH_up_slash_antic0002"];
    const string Skid = "Lunge Skid";
    const string ShortClip = "GDash Antic Short";
    const string AnticClip = "GDash Antic Held";
    const string QuickClip = "GDash Antic Quick";
    /// <summary>
    /// Two frames at 12 fps, the length of the skid segment; the turn brakes with skidBrake for
    /// this long and with turnBrake after it.
    /// </summary>
    const float SkidSeconds = 2f / 12f;
    const string Turn = "Lunge Turn";
    const string TurnClip = "Lunge Turn";
    const string ResetClip = "Lunge Reset";
    const string WallHop = "Lunge Wall";
    const float TurnSeconds = 1f / 12f;
    /// <summary>
    /// During the turn, dust stops once horizontal speed falls under this.
    /// </summary>
    const float DustUnder = 5f;
    const string TurnDrawing = "BH_turn0000";
    const float WallRay = 1.2f;
    const float HopUp = 16f;
    const float HopSeconds = 0.12f;
    const float WakeBehind = 1f;
    /// <summary>
    /// Also the speed below which a sliding or braking x velocity snaps to zero.
    /// </summary>
    const float WakeStand = 0.3f;
    const float WakeStandAt = 0.2f;
    const float WakeBreakVolume = 0.15f;
    /// <summary>
    /// The wake stops once forward speed stays under 2 for more than 0.1 s, or after 2.5 s in all.
    /// </summary>
    const float WakeStill = 2f, WakeStillFor = 0.1f, WakeMost = 2.5f;
    const int WakeChips = 4;
    ConfigEntry<int> chainMax, shortCut, wakeFrom;
    /// <summary>
    /// GDash cannot end early through the pass-by check until this long after it starts.
    /// </summary>
    const float MinDashSeconds = 0.1f;
    /// <summary>
    /// Applied once per physics step, e.g. 20 → 17 → 14.45, until the value drops under WakeStand
    /// and snaps to zero.
    /// </summary>
    const float SlashSlide = 0.85f;
    const string Pin = "Lunge Pin";
    const string PinClip = "Lunge Stab Held";
    const string StabDrawing = "BH_attack_ground0006";
    const float PinHold = 0.1f;
    const string RiseClip = "Dash Slash Rise";
    ConfigEntry<float> anticSeconds, second, third, within, slashUnless, skidBrake, turnBrake, pastBy;
    ConfigEntry<bool> wallCling;
    ConfigEntry<int> wakeDamage;
    public override string Name => "Lunge";
    protected override string Section => "Move: Lunge";
    public override string Event => "GDASH";
    public override string First => FirstState;
    protected override string DefaultWeights => "1, 1";
    protected override Ranges In => Ranges.Close | Ranges.Far;

    protected override void BindMore(ConfigFile config) {
        chainMax = config.Bind(Section, "ChainMax", 3,
            new ConfigDescription("", new AcceptableValueRange<int>(1, 5)));
        second = config.Bind(Section, "ChainSecondChance", 1f,
            new ConfigDescription("", new AcceptableValueRange<float>(0f, 1f)));
        third = config.Bind(Section, "ChainThirdChance", .6f,
            new ConfigDescription("", new AcceptableValueRange<float>(0f, 1f)));
        within = config.Bind(Section, "ChainWithin", 18f,
            new ConfigDescription("", new AcceptableValueRange<float>(5f, 30f)));
        slashUnless = config.Bind(Section, "SlashUnlessBeyond", 9f,
            new ConfigDescription("", new AcceptableValueRange<float>(3f, 20f)));
        shortCut = config.Bind(Section, "ShortAnticCut", 3,
            new ConfigDescription("", new AcceptableValueRange<int>(0, 3)));
        anticSeconds = config.Bind(Section, "AnticSeconds", .6f,
            new ConfigDescription("", new AcceptableValueRange<float>(.42f, .75f)));
        skidBrake = config.Bind(Section, "SkidBrake", .8f,
            new ConfigDescription("", new AcceptableValueRange<float>(.6f, .98f)));
        turnBrake = config.Bind(Section, "TurnBrake", .9f,
            new ConfigDescription("", new AcceptableValueRange<float>(.6f, .99f)));
        wallCling = config.Bind(Section, "WallCling", true, "");
        wakeFrom = config.Bind(Section, "WakeFromPhase", 1,
             new ConfigDescription("", new AcceptableValueRange<int>(1, 4)));
        wakeDamage = config.Bind(Section, "WakeDamage", 2,
            new ConfigDescription("", new AcceptableValueRange<int>(1, 3)));
        pastBy = config.Bind(Section, "EndPastHornet", 3f,
             new ConfigDescription("", new AcceptableValueRange<float>(0f, 10f)));
    }

    protected override void PrepareStates(Kit k) {
        k.Copy(Name, "Skid", Skid);
        k.Copy(Name, FirstState, ShortAntic);
    }

    protected override bool BuildStates(Kit k) {
        Stock.Adopt(k, Name, [FirstState, "GDash", "GDash Away", "DashSlash Antic", "GDash Slash", "Dash Slash",
            "Dash Slash Recover", "Long Slash Recover?"]);
        k.MarkBegin(Name, FirstState, false);
        k.MarkBegin(Name, ShortAntic, false);
        // Only full wind-ups add to the chain count, and not while k.Replaying is set.
        k.Fsm.MustGetState(FirstState).InsertAction(0, new Do {Enter = () => {
            if (!k.Replaying) k.LungesInChain++;
        }});
        // A lunge from the short wind-up sets the count to chainMax, so the CHAIN DONE gate closes
        // after this single dash.
        k.Fsm.MustGetState(ShortAntic).InsertAction(0,
            new Do {Enter = () => k.LungesInChain = chainMax.Value});
        // Length is 5 + 3 − shortCut, and indexes past the last drawing repeat it: shortCut 3
        // gives 5 frames (5/12 s); shortCut 0 gives 8 frames with the last drawing held for four.
        string[] wind = new string[AnticDrawings.Length + 3 - shortCut.Value];
        for (int i = 0; i < wind.Length; i++) wind[i] =
            AnticDrawings[Mathf.Min(i, AnticDrawings.Length - 1)];
        if (Clips.Splice(k.Self, ShortClip, 12f, false, [new Clips.Segment {Drawings = wind, Fps = 12f}]) is not null
            && k.Fsm.MustGetState(ShortAntic).GetFirstActionOfType<Tk2dPlayAnimationWithEvents>() is { } shortPlay)
            shortPlay.clipName = ShortClip;
        else BonemasterPlugin.Log.LogWarning(
            "lunge: no short wind-up clip; a lunge out of the Triple Slash keeps the whole one");
        // A result of zero or less means the held clip could not be built.
        float windUp = k.WindUp(FirstState, AnticClip, anticSeconds.Value, AnticDrawings);
        if (windUp <= 0f) BonemasterPlugin.Log.LogWarning(
            "lunge: no held wind-up clip; his stock 0.67 s wind-up");
        // The quick wind-up is 0.167 s shorter than the held one, e.g. 0.6 → 0.433 s.
        k.QuickWindUp(FirstState, QuickClip, anticSeconds.Value - Block.QuickBy, AnticDrawings);
        // Both clips use skid and crux; the turn clip adds one turn drawing between them, giving 6
        // frames (0.5 s) against 5 for the reset clip.
        Clips.Segment skid = new() {Drawings = ["BH_skid_to_idle0000", "BH_skid_to_idle0001"], Fps = 12f},
             crux = new() {Drawings = ["BH_attack_ground0002", "BH_attack_ground0003", "BH_attack_ground0004"], Fps = 12f};
        bool turnClip = Clips.Splice(k.Self, TurnClip, 12f, false, [skid,
            new Clips.Segment {Drawings = [TurnDrawing], Fps = 12f}, crux]) is not null;
        bool resetClip = Clips.Splice(k.Self, ResetClip, 12f, false, [skid, crux]) is not null;
        if (!turnClip || !resetClip) BonemasterPlugin.Log.LogWarning(
            "lunge: no skid or turn drawings; a chained lunge re-dashes from his stock wind-up");
        // Y scale is used because the x scale changes sign with facing.
        float size = Mathf.Abs(k.Self.transform.localScale.y);
        float bodyHeight = 3.12f * size;
        // The finish branch takes the dash slash only when the player is within slashUnless
        // horizontally and below 1.5 body heights above; otherwise he skids.
        Route.Start(k, Name, FinishBranch)
            .When("SLASH", "DashSlash Antic", () => Mathf.Abs(k.DX) <= slashUnless.Value && k.DY < bodyHeight * HighAbove)
            .Continue(Skid, () => 1f, 99, 99).Build().Forced = Brain.Practice.RouteOutcome;
        FsmState dashSlash = k.Fsm.MustGetState("Dash Slash");
        // The stock velocity setters are disabled so the slide below alone governs x velocity.
        foreach (SetVelocity2d action in dashSlash.GetActionsOfType<SetVelocity2d>()) {
            action.Enabled = false;
        }
        dashSlash.AddAction(new Do {FixedUpdate = () => {
            if (k.Body == null) return;
            float x = k.Body.linearVelocity.x * SlashSlide;
            k.Body.linearVelocity = new(Mathf.Abs(x) < WakeStand ? 0f : x, k.Body.linearVelocity.y);
        }});
        k.Fsm.MustGetState("Dash Slash Recover").AddAction(new Do {FixedUpdate = () => {
            if (k.Body == null) return;
            float x = k.Body.linearVelocity.x * SlashSlide;
            k.Body.linearVelocity = new(Mathf.Abs(x) < WakeStand ? 0f : x, k.Body.linearVelocity.y);
        }});
        if (Clips.Splice(k.Self, RiseClip, 12f, false, [new Clips.Segment {Drawings = RiseDrawings, Fps = 12f}]) is not null
            && k.Fsm.MustGetState("DashSlash Antic").GetFirstActionOfType<Tk2dPlayAnimationWithEvents>() is { } risePlay)
            risePlay.clipName = RiseClip;
        else BonemasterPlugin.Log.LogWarning(
            "lunge: no skid or wind-up drawings; the dash slash keeps its stock wind-up");

        GameObject dashBox = k.Child("DashCollider"), dust = k.Child("Pt DashDust");
        // The turn passes false so dust keeps flowing while he brakes; the turn stops it itself
        // below DustUnder.
        void EndDash(bool stopDust) {
            if (k.Self.GetComponent<Collider2D>() is { } hitbox) hitbox.enabled = true;
            if (dashBox != null) dashBox.SetActive(false);
            if (stopDust && dust != null && dust.GetComponent<ParticleSystem>() is { } particles) particles.Stop();
        }
        // Inserted first so the dash is torn down before the skid's own actions run.
        k.Fsm.MustGetState(Skid).InsertAction(0, new Do {Enter = () => EndDash(true)});

        // Set once a stab pins; while set, GDash Slash keeps x velocity at zero. Cleared on each
        // wind-up entry and on interrupt.
        bool pinned = false;
        GameObject stabHit = k.Child("Dash Stab Hit");
        GameObject stab = stabHit != null ? Bones.HerHitbox(k.Self, "SpinSlash 1", "Lunge Stab Wound") : null;
        // The pin exists only if the copied hitbox takes the stab's collider shape; otherwise the
        // stab stays as it is and there is no pin.
        if (stabHit != null && stab != null && CopyShape(stabHit, stab)) {
            stab.transform.SetParent(stabHit.transform, false);
            stab.transform.localPosition = Vector3.zero;
            stab.transform.localRotation = Quaternion.identity;
            stab.transform.localScale = Vector3.one;
            stab.SetActive(true);
            // The stab's own damage and clashing are turned off, leaving the hitbox parented
            // beneath it as the one that deals damage.
            if (stabHit.GetComponent<DamageHero>() is { } damage) {
                damage.damageDealt = 0;
                damage.canClashTink = false;
            }
            bool pinClip = Clips.Splice(k.Self, PinClip, 12f, false,
                [new Clips.Segment {Drawings = [StabDrawing], Fps = 12f}]) is not null;
            FsmState pin = k.New(Name, Pin);
            pin.AddAction(new Do {
                Enter = () => {
                    pinned = true;
                    // A pin spends the chain, and FINISHED goes straight into the dash slash.
                    k.LungesInChain = chainMax.Value;
                    EndDash(true);
                    if (k.Body != null) k.Body.linearVelocity = Vector2.zero;
                    if (pinClip) k.Play(PinClip);
                    Shake.Do("SmallShake", k.Self);
                },
                FixedUpdate = () => {
                    // Holds him in place horizontally while gravity still acts on y.
                    if (k.Body != null) k.Body.linearVelocity = new(0f, k.Body.linearVelocity.y);
                },
            });
            pin.AddAction(Steps.After(() => PinHold));
            pin.AddTransition("FINISHED", "DashSlash Antic");
            // A multi-hit connecting during GDash diverts into the pin.
            k.Fsm.MustGetState("GDash").AddTransition("MULTI HIT CONNECT", Pin);
            k.Fsm.MustGetState("GDash Slash").AddAction(new Do {
                Enter = () => {
                    if (pinned && k.Body != null) k.Body.linearVelocity = new(0f, k.Body.linearVelocity.y);
                },
                FixedUpdate = () => {
                    if (pinned && k.Body != null) k.Body.linearVelocity = new(0f, k.Body.linearVelocity.y);
                },
            });
            k.Fsm.MustGetState(FirstState).InsertAction(0, new Do {Enter = () => pinned = false});
            k.Fsm.MustGetState(ShortAntic).InsertAction(0, new Do {Enter = () => pinned = false});
            k.OnInterrupt(() => pinned = false);
        } else BonemasterPlugin.Log.LogWarning(
            "lunge: no Dash Stab Hit or Karmelita's SpinSlash 1; his stab takes its damage in one, no pin");

        // After a dash ends (FINISHED or EDGE): a spent chain finishes, a player beyond within
        // skids, a player high above from the second lunge on skids, and otherwise a roll picks
        // turn or finish. With chainMax 3 the first branch sees a count of 1 and turns with chance
        // second (1.0); the turn raises it to 2, so the next branch uses third (0.6 turn, 0.4
        // finish); at 3 the gate closes.
        Route.After(k, Name, Branch, "GDash", ["FINISHED", "EDGE"])
            .Gate("CHAIN DONE", FinishBranch, () => k.LungesInChain >= chainMax.Value)
            .When("FAR", Skid, () => Mathf.Abs(k.DX) >= within.Value)
            .When("HIGH", Skid, () => k.LungesInChain >= 2 && k.DY >= bodyHeight * HighAbove)
            .Roll("LUNGE", Turn, () => k.LungesInChain > 1 ? third.Value : second.Value, 999, 999)
            .Continue(FinishBranch, () => 1 - (k.LungesInChain > 1 ? third.Value : second.Value), 999, 999).Build()
            .Forced = Brain.Practice.RouteOutcome;
        // The skid ends in Long Slash Recover?.
        k.Fsm.ChangeTransition(Skid, "FINISHED", "Long Slash Recover?");

        FsmState turnState = k.New(Name, Turn);
        // Per-turn flags, all reset on Enter: turning means the player was behind, flipped means
        // he has already faced the player.
        bool turning = false, flipped = false, braking = false, sawTurn = false;
        float since = 0f;
        turnState.AddAction(new Do {
            Enter = () => {
                EndDash(false);
                since = 0;
                flipped = braking = sawTurn = false;
                turning = !k.HeroInFront;
                // The turn counts the dash it leads into.
                k.LungesInChain++;
                k.Play(turning & turnClip ? Turn : ResetClip);
                Picks.Play("lunge-skid", k.Self.transform.position, 1f, "bone_hunter_land", k.PitchScale, k.Self);
                k.Say(k.Lines?.Quick, 1f);
            },
            FixedUpdate = () => {
                if (k.Body == null) return;
                since += Time.fixedDeltaTime;
                bool skidding = since <= SkidSeconds + 1e-4f;
                // The brake factor is applied twice on the first physics step and on the first
                // step after the skid. With 0.8 and 0.9 that gives ×0.64, then ×0.8 per step up to
                // 1/6 s, then ×0.81 once, then ×0.9 per step.
                float factor = skidding ? skidBrake.Value : turnBrake.Value,
                      mult = since <= Time.fixedDeltaTime + 1e-4f || (!skidding && !braking) ? factor : 1f;
                if (!skidding) braking = true;
                Vector2 v = k.Body.linearVelocity;
                float vx = v.x * factor * mult;
                k.Body.linearVelocity = new(Mathf.Abs(vx) < WakeStand ? 0f : vx, v.y);
                if (Mathf.Abs(vx) < DustUnder && dust != null) {
                    ParticleSystem particles = dust.GetComponent<ParticleSystem>();
                    if (particles is not null && particles.isEmitting) particles.Stop();
                }
                // Backup flip on the physics clock, 0.25 s plus one step in, in case Update never
                // sees the turn drawing.
                if (turning && !flipped && since >= .25f + Time.fixedDeltaTime) {
                    flipped = true;
                    k.FaceHero();
                }
            },
            Update = () => {
                // Flips on the first frame after the turn drawing has shown and gone, so he faces
                // the player as the crux frames start.
                if (!turning || flipped) return;
                if (k.Drawing == TurnDrawing) {
                    sawTurn = true;
                    return;
                }
                if (!sawTurn) return;
                flipped = true;
                k.FaceHero();
            },
        });
        // Waits for the length of the clip played, frames / fps (e.g. 6 / 12 = 0.5 s), or 0.58 s
        // when the clip has no positive fps.
        turnState.AddAction(Steps.After(() => k.Anim.GetClipByName(turning & turnClip ? TurnClip : ResetClip) is {fps: > 0f} clip
                ? clip.frames.Length / clip.fps
                : .58f));
        turnState.AddTransition("FINISHED", "GDash");

        FsmState hop = k.New(Name, WallHop);
        hop.AddAction(new Do {Enter = () => {
            EndDash(true);
            Vector3 s = k.Self.transform.localScale;
            // The x scale sign follows the cling side: positive for a left cling, negative for a
            // right one.
            k.Self.transform.localScale = new(Mathf.Abs(s.x) * (k.ClingLeft ? 1 : -1), s.y, s.z);
            k.Play("Jump Up");
            if (k.Body != null) {
                // Gravity scale 2 and an upward speed of 16 for 0.12 s before the side check.
                k.Body.gravityScale = 2;
                k.Body.linearVelocity = new(0f, HopUp);
            }
        }});
        hop.AddAction(Steps.After(() => HopSeconds));
        hop.AddTransition("FINISHED", "Lunge Wall Side?");
        FsmState side = k.New(Name, "Lunge Wall Side?");
        // Re-sends an event chosen from ClingLeft so that each side has its own transition to the
        // matching cling state.
        side.AddAction(new Do {Enter = () => k.Fsm.SendEvent(k.ClingLeft ? "WALL L" : "WALL R")});
        side.AddTransition("WALL L", "Wall Cling L");
        side.AddTransition("WALL R", "Wall Cling R");
        Action wallCheck = () => {
            // Runs only with cling enabled and horizontal speed of at least 3; the ray points the
            // way he is moving and is WallRay × size long, e.g. 1.2 at scale 1.
            if (!wallCling.Value || k.Body == null || Mathf.Abs(k.Body.linearVelocity.x) < 3f) return;
            bool left = k.Body.linearVelocity.x < 0;
            if (!Physics2D.Raycast(k.Self.transform.position, left ? Vector2.left : Vector2.right,
                    WallRay * size, 1 << 8).collider) return;
            k.ClingLeft = left;
            k.Fsm.SendEvent("WALL");
        };
        // Checked both while dashing and while turning.
        foreach (string running in new[] {"GDash", Turn}) {
            k.Fsm.MustGetState(running).AddAction(new Do {Update = wallCheck});
            k.Fsm.MustGetState(running).AddTransition("WALL", WallHop);
        }

        Prop.Spec wakeBone = Bones.Spear.With(b => {
            b.Name = "Wake Bone";
            b.Damage = wakeDamage.Value;
            b.Scale = 1f;
            b.StandAt = WakeStandAt;
            b.Stand = WakeStand;
            b.Quiet = true;
            b.KeepShakes = false;
            b.ChipsAtMost = WakeChips;
        });
        // Bumped on every GDash entry, even when no wake starts, so an older wake coroutine sees a
        // mismatch and stops when a new dash begins.
        int wakeRun = 0;
        k.Fsm.MustGetState("GDash").AddAction(new Do {
            Enter = () => {
                int run = ++wakeRun;
                if (k.Phase < wakeFrom.Value || k.Arena is not { } arena) return;
                Runner.Run(Wake(k, arena, wakeBone, () => wakeRun == run));
            },
        });

        float dashFrom = 0;
        k.Fsm.MustGetState("GDash").AddAction(new Do {
            Enter = () => dashFrom = Time.time,
            Update = () => {
                if (pastBy.Value <= 0f || Time.time - dashFrom < MinDashSeconds) return;
                // Zero disables this check. The sign of DX is flipped to match facing; e.g. facing
                // right with DX = −3.5 and pastBy 3 gives 3.5 ≥ 3, so FINISHED goes to the chain
                // branch.
                if ((k.FacingRight ? -k.DX : k.DX) >= pastBy.Value) k.Fsm.SendEvent("FINISHED");
            },
        });
        return true;
    }

    /// <summary>
    /// Copies a polygon collider first, then a box, as a trigger; returns false when the source has
    /// neither.
    /// </summary>
    static bool CopyShape(GameObject from, GameObject to) {
        if (from.GetComponent<PolygonCollider2D>() is { } polygon) {
            PolygonCollider2D copy = to.AddComponent<PolygonCollider2D>();
            copy.isTrigger = true;
            copy.offset = polygon.offset;
            copy.pathCount = polygon.pathCount;
            for (int path = 0; path < polygon.pathCount; path++) copy.SetPath(path, polygon.GetPath(path));
            return true;
        }
        if (from.GetComponent<BoxCollider2D>() is { } box) {
            BoxCollider2D copy = to.AddComponent<BoxCollider2D>();
            copy.isTrigger = true;
            copy.offset = box.offset;
            copy.size = box.size;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Raises the wake bones in order as his travel from the set-off point passes each bone's
    /// Crosses. It stops when the dash is superseded, the layout runs out, 2.5 s pass, the active
    /// state leaves this move, or he stalls.
    /// </summary>
    IEnumerator Wake(Kit k, Arena arena, Prop.Spec spec, Func<bool> current) {
        SlamPatterns.Bone[] wake = WakeLayout.Bones;
        float setOffX = k.Self.transform.position.x;
        float way = k.FacingRight ? 1f : -1f;
        float still = 0f, age = 0f;
        int raised = 0;
        while (k.Self != null && current() && raised < wake.Length && age < WakeMost) {
            age += Time.deltaTime;
            // A null state name is replaced with "" before the move lookup.
            bool lunging = k.MoveOf.TryGetValue(k.Fsm.ActiveStateName ?? "", out string move) && move == Name;
            float forward = k.Body != null ? k.Body.linearVelocity.x * way : 0f;
            still = forward < WakeStill ? still + Time.deltaTime : 0f;
            if (!lunging || still > WakeStillFor) break;
            // Forward distance minus WakeBehind. Facing left (way −1) from x = 10 and now at 4
            // gives (4 − 10) × −1 − 1 = 5, so every bone with Crosses ≤ 5 rises, at x = 10 − At.
            float reach = (k.Self.transform.position.x - setOffX) * way - WakeBehind;
            // One frame can raise several bones when he moves fast.
            while (raised < wake.Length && wake[raised].Crosses <= reach) {
                SlamPatterns.Bone bone = wake[raised++];
                float x = setOffX + way * bone.At;
                // A bone that falls within 0.5 of the inner arena edge is still counted as used,
                // but is not raised.
                if (x < arena.InnerLeft + .5f || x > arena.InnerRight - .5f) continue;
                // The sound and shake come only with the first bone of the layout.
                if (raised == 1)
                    Picks.Play("wake-rise", new Vector3(x, arena.Floor, 0f), 1f, "carmelita_large_spikes_kkck_up", 1f, k.Self);
                // Lean is negated, and the bone is mirrored when heading left; it is sunk by Sunk
                // below the floor.
                Prop prop = Prop.Raise(spec.With(s => s.Lean = -bone.Lean), x, arena.Floor - bone.Sunk, k.Self, way < 0f, bone.Sunk);
                if (raised == 1) Shake.Do("TinyShake", k.Self);
                // Each broken bone plays a quiet break sound with a pitch between 0.8 and 1.2.
                if (prop != null)
                    prop.Broke += (broken, _) => Picks.Play("wake-break", broken.transform.position, WakeBreakVolume,
                        "hunter_cage_break", Random.Range(.8f, 1.2f), k.Self);
            }
            yield return null;
        }
    }
}
