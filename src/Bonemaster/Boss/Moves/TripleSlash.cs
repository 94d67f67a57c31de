/*
 * Rebuilds the boss's three-cut slash as a move. On build it adopts the stock states, swaps in
 * configurable wind-up clips and a spliced clip for the first cut, adds per-cut speed, dust and
 * voice actions, and replaces the stock deceleration with a per-tick brake keyed on the drawing
 * currently shown. The config entries bound in BindMore must exist before BuildStates runs,
 * because its injected actions and the route weights read them. After the second cut, EditEndSlash
 * routes End Slash? through floor, side and height checks, then a weighted roll among the third
 * cut, a lunge, a wall ride or a stop.
 */
using System;
using System.Globalization;
using BepInEx.Configuration;
using BossKit.Core;
using static BossKit.Core.Clips;
using BossKit.Fight;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Silksong.FsmUtil;
using static Bonemaster.Boss.Brain;
using UnityEngine;
namespace Bonemaster.Boss.Moves;

internal sealed class TripleSlash : Move
{
    public const string FirstState = "T Slash Antic";
    private const string Clip = "Triple Slash";
    private const string WatcherClip = "Triple Slash Watcher";
    private const string AnticClip = "Slash Antic Held";
    private const string QuickClip = "Slash Antic Quick";
    /// <summary>
    /// Drawings of the cut trails. Which array holds the current drawing picks brake entry 0 or 1,
    /// and its position in the array picks the table; position 2 belongs to the third cut.
    /// </summary>
    private static readonly string[] FirstTrail =
    [
        "BH_triple_slash0004",
        "BH_triple_slash0008",
        "BH_triple_slash0011"
    ];
    private static readonly string[] SecondTrail =
    [
        "BH_triple_slash0005",
        "BH_triple_slash0009",
        "BH_triple_slash0012"
    ];
    private static readonly string[] AnticDrawings =
    [
        "BH_up_slash_antic0000", "BH_up_slash_antic0001", "BH_up_slash_antic0002",
        "BH_up_slash_antic0003", "BH_up_slash_antic0002", "BH_up_slash_antic0003"
    ];
    private static readonly string[] QuickDrawings =
    [
        "BH_up_slash_antic0000", "BH_up_slash_antic0001", "BH_up_slash_antic0002", "BH_up_slash_antic0003"
    ];
    /// <summary>
    /// Fallbacks that Number uses per index only when the matching config entry is missing or
    /// unparseable. The bound defaults differ from them.
    /// </summary>
    private static readonly float[] StockSpeeds = [62f, 62f, 74f];
    private static readonly float[] StockBrakes = [0.85f, 0.8f];
    /// <summary>
    /// Fits offers the move only while the horizontal gap DX is within this many units on either
    /// side.
    /// </summary>
    private const float ReachAcross = 8.1f;
    /// <summary>
    /// Dust particles emitted per cut, with more on the third. PuffLead pre-simulates them so the
    /// puff appears already spread.
    /// </summary>
    private const int CutPuff = 7;
    private const int ThirdPuff = 11;
    private const float PuffLead = 0.05f;

    /// <summary>
    /// Bound in BindMore. The speeds, brakes and punchBrakes entries are comma lists read by index
    /// through Number.
    /// </summary>
    private ConfigEntry<string> speeds;
    private ConfigEntry<string> brakes;
    private ConfigEntry<string> punchBrakes;
    private ConfigEntry<float> third;
    private ConfigEntry<float> lunge;
    private ConfigEntry<float> cling;
    private ConfigEntry<float> stop;
    private ConfigEntry<float> behindCling;
    private ConfigEntry<float> behindLunge;
    private ConfigEntry<float> anticSeconds;
    private ConfigEntry<int> holdAfterFirst;
    private ConfigEntry<int> sooner;
    public override string Name => Clip;
    protected override string Section => "Move: Triple Slash";
    public override string Event => "SLASH";
    public override string First => FirstState;
    protected override string DefaultWeights => "3, 3";
    protected override Ranges In => Ranges.Close | Ranges.Far;
    public const string Branch = "Slash Route?";

    public const string CrossBranch = "Slash Crossed?";

    protected override bool Fits(Kit k) => Mathf.Abs(k.DX) <= ReachAcross;

    protected override void BindMore(ConfigFile config)
    {
        speeds = config.Bind(Section, "SwingSpeeds", "160, 160, 74", "");
        brakes = config.Bind(Section, "TrailBrakes", "0.85, 0.8", "");
        punchBrakes = config.Bind(Section, "PunchBrakes", "0.75, 0.25", "");
        // Only 0 or 1 is accepted. BuildStates clamps it again and subtracts it from the first
        // segment's end frame.
        sooner = config.Bind(Section, "SecondCutSooner", 1,
            new ConfigDescription("", new AcceptableValueRange<int>(0, 1)));
        third = config.Bind(Section, "ThirdCutWeight", 4f, new ConfigDescription("",
            new AcceptableValueRange<float>(0f, 10f)));
        holdAfterFirst = config.Bind(Section, "HoldAfterFirst", 0,
            new ConfigDescription("", new AcceptableValueRange<int>(0, 10)));
        // The quick wind-up runs 0.167 s shorter, so within this range it lasts 0.333 to 0.583 s.
        anticSeconds = config.Bind(Section, "AnticSeconds", 0.55f,
            new ConfigDescription("", new AcceptableValueRange<float>(0.5f, 0.75f)));
        lunge = config.Bind(Section, "LungeWeight", 1f, new ConfigDescription("",
            new AcceptableValueRange<float>(0f, 10f)));
        cling = config.Bind(Section, "ClingWeight", 1f, new ConfigDescription("",
            new AcceptableValueRange<float>(0f, 10f)));
        stop = config.Bind(Section, "StopWeight", 0.5f, new ConfigDescription("",
            new AcceptableValueRange<float>(0f, 10f)));
        behindCling = config.Bind(Section, "BehindClingWeight", 1f,
            new ConfigDescription("",
            new AcceptableValueRange<float>(0f, 10f)));
        behindLunge = config.Bind(Section, "BehindLungeWeight", 1f,
            new ConfigDescription("",
            new AcceptableValueRange<float>(0f, 10f)));
    }

    protected override bool BuildStates(Kit k)
    {
        this.k = k;
        Stock.Adopt(k, Name, new[] { FirstState, "Triple Slash 1", "Triple Slash 2",
            "Triple Slash 3", "Triple Slash 4", "End Slash?", "Triple Slash 5", "Triple Slash Recover" });
        k.MarkBegin(Name, First);

        // WindUp reports the held length. The check !(held > 0f) also catches NaN.
        float held = k.WindUp(First, AnticClip, anticSeconds.Value, AnticDrawings);
        if (!(held > 0f)) BonemasterPlugin.Log.LogWarning("triple slash: no held wind-up clip; his stock 0.583 s wind-up");
        k.QuickWindUp(First, QuickClip, anticSeconds.Value - Block.QuickBy, QuickDrawings);

        // With soon = 1 the first segment ends at frame 2 and the second starts at 4, so frame 3
        // is skipped and the second cut lands one frame sooner. With 0 the first segment plays
        // frames 0 to 3.
        int soon = Mathf.Clamp(sooner.Value, 0, 1);
        int hold = holdAfterFirst.Value;
        var segments = new Segment[]
        {
            new() { Clip = Clip, From = 0, To = 3 - soon },
            new() { Clip = Clip, From = 4 }
        };
        // The pause is split around the gap between segments, with the odd frame going after it:
        // hold = 5 gives 2 on the first segment's last frame and 3 on the second segment's first
        // frame.
        if (hold > 0)
        {
            segments[0].Holds[3 - soon] = hold / 2;
            segments[1].Holds[0] = hold - hold / 2;
        }
        Tk2dPlayAnimationWithEvents play = null;
        // The Watcher clip replaces the stock clip only if the splice succeeded and Triple Slash 1
        // has the play action. Otherwise the stock animation stays.
        if (Clips.Splice(k.Self, WatcherClip, 24f, false, segments) != null)
            play = k.Fsm.MustGetState("Triple Slash 1").GetFirstActionOfType<Tk2dPlayAnimationWithEvents>();
        if (play != null)
        {
            play.clipName = WatcherClip;
        }
        else BonemasterPlugin.Log.LogWarning("triple slash: no Watcher clip; his stock re-cock after the first cut");

        var dust = k.Child("Pt LandDust")?.GetComponent<ParticleSystem>();
        var yelp = k.Fsm.MustGetState(First).GetFirstActionOfType<AudioPlayRandomVoiceFromTable>()?.audioClipTable;
        // The cut index 0, 1 or 2 comes from the state's position in this list and selects the
        // speed, the puff size and whether he speaks.
        foreach (string at in new[] { "Triple Slash 1", "Triple Slash 3", "Triple Slash 5" })
        {
            var state = k.Fsm.MustGetState(at);
            var drive = state.GetFirstActionOfType<SetVelocityByScale>();
            if (drive == null)
            {
                BonemasterPlugin.Log.LogWarning($"triple slash: no SetVelocityByScale in {state.Name}");
                continue;
            }
            int cut = Array.IndexOf(new[] { "Triple Slash 1", "Triple Slash 3", "Triple Slash 5" }, at);
            // Inserted at index 0 so the speed is set before the state's SetVelocityByScale action
            // runs on entry.
            state.InsertAction(0, new Do { What = "", Enter = () =>
            {
                // The speed is negated. For example, the default entry 160 makes the drive speed
                // -160, and an unparseable first entry falls back to 62.
                drive.speed.Value = -Number(speeds, cut, StockSpeeds);
                if (dust != null) { dust.Emit(cut == 2 ? ThirdPuff : CutPuff); dust.Simulate(PuffLead, true, false); dust.Play(); }
                // The second cut stays silent. The others use the fight's quick line, or the
                // wind-up's voice table when Lines or its Quick is null.
                if (cut == 1) return;
                k.Say(k.Lines?.Quick ?? yelp);
            } });
        }

        // The stock decelerations are turned off so that Brake is the only thing slowing him in
        // these states.
        foreach (string at in new[] { "Triple Slash 2", "Triple Slash 4", "Triple Slash Recover" })
            foreach (var d in k.Fsm.MustGetState(at).GetActionsOfType<DecelerateXY>()) d.Enabled = false;

        // Holds the last drawing Brake saw. Clearing it on each wind-up entry makes the first
        // trail drawing of every combo count as new.
        string shown = "";
        k.Fsm.MustGetState(First).InsertAction(0, new Do { What = "", Enter = () => shown = "" });
        // Runs every physics tick in the cut states. A FirstTrail drawing uses entry 0 of the
        // chosen table and a SecondTrail drawing uses entry 1. Any other drawing gives 0, which
        // zeroes horizontal speed.
        void Brake()
        {
            if (k.Body == null) return;
            string drawing = k.Drawing;
            int first = Array.IndexOf(FirstTrail, drawing);
            int second = Array.IndexOf(SecondTrail, drawing);
            // The first two cuts' trail drawings use PunchBrakes when it is not blank. The third
            // cut's drawings, or a null or blank PunchBrakes, use TrailBrakes.
            var table = Mathf.Max(first, second) < 2 && punchBrakes.Value?.Trim().Length > 0
                ? punchBrakes : brakes;
            float brake = first >= 0 ? Number(table, 0, StockBrakes)
                : second >= 0 ? Number(table, 1, StockBrakes) : 0f;
            Vector2 v = k.Body.linearVelocity;
            // A newly shown drawing is braked twice. With 0.75 and v.x = 20, the first tick gives
            // 20 × 0.75 × 0.75 = 11.25 and the next gives 8.44.
            float dx = v.x * brake * (drawing != shown ? brake : 1f);
            shown = drawing;
            // Below 0.5 in either direction the speed snaps to 0, so repeated multiplying brings
            // him to rest instead of shrinking forever.
            k.Body.linearVelocity = new Vector2(Mathf.Abs(dx) < 0.5f ? 0f : dx, v.y);
        }
        foreach (string at in new[] { "Triple Slash 1", "Triple Slash 2", "Triple Slash 3",
            "Triple Slash 4", "Triple Slash 5", "Triple Slash Recover" })
        {
            k.Fsm.MustGetState(at).AddAction(new Do { What = "", FixedUpdate = Brake });
        }

        // The floor check reuses the stock ray's distance from End Slash?. bodyHeight scales 3.12
        // by the sprite's vertical scale for the height test in ClingReady.
        floorRay = k.Fsm.MustGetState("End Slash?").GetFirstActionOfType<RayCast2dV2>();
        rayPoint = k.Child("Ray Pt Slash");
        bodyHeight = 3.12f * Mathf.Abs(k.Self.transform.localScale.y);

        EditEndSlash(k);
        return true;
    }

    /// <summary>
    /// Splits the comma list and parses entry i with the invariant culture. A null value, too few
    /// entries or a non-number gives fallback[i], so i must stay within the fallback array.
    /// </summary>
    private static float Number(ConfigEntry<string> entry, int i, float[] fallback)
    {
        var parts = (entry.Value ?? "").Split(',');
        return i < parts.Length && float.TryParse(parts[i].Trim(), NumberStyles.Float,
            CultureInfo.InvariantCulture, out float n) ? n : fallback[i];
    }

    private Kit k;
    private float bodyHeight;
    private GameObject rayPoint;

    private float LungeWeight()
    {
        return lunge.Value;
    }

    private float ClingWeight()
    {
        return CanRide() ? cling.Value : 0f;
    }

    private bool CanRide()
    {
        return Ride.Enabled && Ride.ClearOfWalls(k);
    }

    /// <summary>
    /// Counts as floored when the ray point or the stock ray is absent, so the NO FLOOR gate then
    /// never fires. Otherwise it casts down against layer 8 only.
    /// </summary>
    private bool Floored()
    {
        return rayPoint == null || floorRay == null
            || Physics2D.Raycast(rayPoint.transform.position, Vector2.down, floorRay.distance.Value, 1 << 8).collider != null;
    }

    private RayCast2dV2 floorRay;
    private float BehindLungeWeight()
    {
        return behindLunge.Value;
    }

    private float BehindClingWeight()
    {
        return CanRide() ? behindCling.Value : 0f;
    }

    private bool NoFloor()
    {
        return !Floored();
    }

    private bool Crossed()
    {
        return !k.HeroInFront;
    }

    /// <summary>
    /// Needs a clear ride and DY above half of bodyHeight; with a vertical scale of 1, DY must
    /// exceed 1.56.
    /// </summary>
    private bool ClingReady()
    {
        return CanRide() && k.DY > bodyHeight * 0.5f;
    }

    private float ThirdWeight()
    {
        return third.Value;
    }

    /// <summary>
    /// The CrossBranch route offers only a lunge or a ride, for when the player is no longer in
    /// front. On FINISHED or CANCEL, End Slash? lists the no-floor gate, then the crossed and
    /// height checks, then the weighted roll. Weights are passed as methods, so each is read when
    /// the route calls it, and a ride blocked by walls weighs 0.
    /// </summary>
    private void EditEndSlash(Kit k)
    {
        Route.Start(k, Name, CrossBranch)
            .Roll("LUNGE", Lunge.ShortAntic, BehindLungeWeight, 2, 3)
            .Roll("CLING", "Ride Antic", BehindClingWeight, 2, 3)
            .Build().Forced = Brain.Practice.RouteOutcome;
        Route.After(k, Name, Branch, "End Slash?", new[] { "FINISHED", "CANCEL" })
            .Gate("NO FLOOR", "Triple Slash Recover", NoFloor)
            .When("CROSSED", CrossBranch, Crossed)
            .When("CLING", "Ride Antic", ClingReady)
            .Continue("Triple Slash 5", ThirdWeight, 2, 4)
            .Roll("LUNGE", Lunge.ShortAntic, LungeWeight, 1, 5)
            .Roll("CLING", "Ride Antic", ClingWeight, 1, 5)
            .Roll("STOP", "Triple Slash Recover", () => stop.Value, 1, 8)
            .Build().Forced = Brain.Practice.RouteOutcome;
    }
}
