// One step back or one step in between other moves, or standing still.
using BepInEx.Configuration;
using BossKit.Core;
using BossKit.Fight;
using BossKit.World;
using HutongGames.PlayMaker;
using Silksong.FsmUtil;
using UnityEngine;

namespace Bonemaster.Boss.Moves;

internal sealed class IdleStep : Part<Kit>
{
    const string Section = "Move: Idle Step";
    const string InClip = "Idle Step In";
    const string BackClip = "Idle Step Back";
    // The step moves from the clip's second frame (12 fps) and eases out
    // after a quarter second.
    const float MoveFrom = 1f / 12f;
    /// <summary>
    /// From MoveUntil on, the stronger StopBrake replaces the configured brake. From this point the
    /// step may also end once the speed falls under 0.3.
    /// </summary>
    const float MoveUntil = 0.25f;
    const float StopBrake = 0.6f;
    /// <summary>
    /// This is measured in body scales, since Build multiplies it by the boss's vertical scale
    /// before casting.
    /// </summary>
    const float WallBehind = 2.5f;

    /// <summary>
    /// These entries are set in Bind and read in Build and on every Idle entry, so Bind must run
    /// before Build.
    /// </summary>
    ConfigEntry<bool> on;
    ConfigEntry<float> inSpeed;
    ConfigEntry<float> backSpeed;
    ConfigEntry<float> brake;
    ConfigEntry<float> inWeight;
    ConfigEntry<float> backWeight;
    ConfigEntry<float> stillWeight;
    /// <summary>
    /// This is the distance to the Knight beyond which the arena-middle rule below is tried at all.
    /// </summary>
    ConfigEntry<float> centreBeyond;
    /// <summary>
    /// This is how far from the arena's centre he must stand before that rule picks a step.
    /// </summary>
    ConfigEntry<float> middle;
    ConfigEntry<float> crowded;
    ConfigEntry<float> far;

    public override string Name => "Idle Step";

    public override void Bind(ConfigFile config)
    {
        on = config.Bind(Section, "Enabled", true,
                         "He takes a bounded step back or in between other moves: the body side's " +
                         "rearing crouch back, the hand side's run in, turning toward the Knight four " +
                         "frames before the run ends, so he never steps away from where he is facing, " +
                         "and never steps past the arena's middle to turn, and stands still often. The " +
                         "turn takes a step at a time, a pause between each, until he is a standing " +
                         "distance from the Knight, and never turns away from the Knight in favour of " +
                         "the middle once he is a standing distance from it: if that is where the step " +
                         "would turn, he stands still. And while his legs are still long, he runs in " +
                         "when the Knight is too close to keep so: measured to his legs, four long " +
                         "strides wide of them — too wide for the two shield-swipes near ground before " +
                         "the jump, and for the crouch he marks the jump with — so that there is always " +
                         "ground between him and the Knight to jump to. The back step and the still " +
                         "idle both run far wider of the deepest middle the turn allows.");
        inSpeed = config.Bind(Section, "InSpeed", 18f,
                              new ConfigDescription("the run's own first two frames drift at 17." +
                              ".3, then 18.8 for about five frames, and his short legs are where " +
                              "that speed is made; the dash behind the back step at 30 (the " +
                              "heraldry move scaled) is too much of a single-frame jump over this " +
                              "small a drift to resemble an animation speed", new AcceptableValueRange<float>(0f, 40f)));
        backSpeed = config.Bind(Section, "BackSpeed", 15f,
                                new ConfigDescription("paces by 12–15 in the sheets — too slow to " +
                                "cover ground in without a stride that was not drawn", new AcceptableValueRange<float>(0f, 40f)));
        // The range keeps the brake below 1, so the speed always decays while he steps.
        brake = config.Bind(Section, "StepBrake", 0.85f,
                            new ConfigDescription("the per-stride easing outside the no-slide window; only the " +
                            "final quarter has this stronger brake", new AcceptableValueRange<float>(0.6f, 0.98f)));
        // The three weights are relative to one another. A weight of zero takes that choice out of
        // the random draw.
        inWeight = config.Bind(Section, "InWeight", 1f,
                               new ConfigDescription("not chance, but how long the move waits; idle moves are " +
                               "the pause between attacks, and this stance is the one that resembles none of " +
                               "them", new AcceptableValueRange<float>(0f, 5f)));
        backWeight = config.Bind(Section, "BackWeight", 1f,
                                 new ConfigDescription(" ", new AcceptableValueRange<float>(0f, 5f)));
        stillWeight = config.Bind(Section, "StillWeight", 1f,
                                  new ConfigDescription(" ", new AcceptableValueRange<float>(0f, 5f)));
        centreBeyond = config.Bind(Section, "CentreBeyond", 10f,
                                   new ConfigDescription("turning toward the Knight is the watching move, and " +
                                   "turning his back on deep arena for it has four times shown up as a seam the " +
                                   "camera holds wide while his eyes leave the room", new AcceptableValueRange<float>(5f, 30f)));
        middle = config.Bind(Section, "Middle", 5f,
                             new ConfigDescription("his legs are five units long: a step is a quarter of one, " +
                             "and the coin still stands him over ground between his feet at long range",
                             new AcceptableValueRange<float>(1f, 14f)));
        crowded = config.Bind(Section, "CrowdedBelow", 5f,
                              new ConfigDescription("four steps back close a gap too small for a standing body; " +
                              "a moment under this he backs away instead of flipping, until the room is back",
                              new AcceptableValueRange<float>(0f, 10f)));
        far = config.Bind(Section, "FarAbove", 10f,
                          new ConfigDescription("past six units the idle coin is blind to distance, and long " +
                          "open alternations have run into each other forever", new AcceptableValueRange<float>(5f, 30f)));
    }

    public override void Build(Kit k)
    {
        // When the move is disabled, Idle is left exactly as it was.
        if (!on.Value) return;
        // The plain "Idle" clip is appended after each drawn segment, so both step clips settle
        // back into the crouch.
        var crouch = new Clips.Segment { Clip = "Idle" };
        bool hasIn = Clips.Splice(k.Self, InClip, 12, true, 4,
            new Clips.Segment { Drawings = new[] { "BH_antic0000", "BH_run0000", "BH_run0001", "BH_antic0000" }, Fps = 12 },
                                         crouch) != null;
        bool hasBack = Clips.Splice(k.Self, BackClip, 12, true, 4,
            new Clips.Segment { Drawings = new[] { "BH_antic0000", "BH_evade0000", "BH_antic0001", "BH_antic0000" }, Fps = 12 },
                                     crouch) != null;
        // If either splice failed, the method returns before any action is added, so his idles
        // simply stand.
        if (!hasIn || !hasBack)
        {
            BonemasterPlugin.Log.LogWarning(
                "idle step: no crouch, run or hop drawings; his idles stand");
            return;
        }

        // The absolute value keeps a flipped vertical scale from turning the wall probe's length
        // negative.
        float size = Mathf.Abs(k.Self.transform.localScale.y);
        // These locals are captured by the closures below and shared by Enter, FixedUpdate and
        // Exit. They persist across visits to Idle, which is how "last" remembers the previous
        // choice.
        float dir = 0;      // sign of the direction in use
        float speed = 0;    // |dir| units per second at entry
        float since = 0;    // seconds since entry
        bool stepping = false;
        bool faced = false; // the facing at entry; a turn ends the step
        string last = "";  // the label last chosen, re-drawn away from
        var s = k.Fsm.MustGetState("Idle");
        s.AddAction(new Do
        {
            What = "",
            Enter = Enter,
            FixedUpdate = FixedUpdate,
            Exit = () =>
            {
                // Only the horizontal speed of an unfinished step is cleared. The vertical speed
                // is kept, so the next state does not inherit the step's drift.
                if (stepping && k.Body != null)
                    k.Body.linearVelocity = new Vector2(0, k.Body.linearVelocity.y);
                stepping = false;
            }
        });
        void Enter()
        {
            // This is cleared first, so even an early return leaves FixedUpdate doing nothing.
            stepping = false;
            if (k.Body == null) return;
            // a turn into idle keeps its own pose
            if (k.Anim.CurrentClip is not null && k.Anim.CurrentClip.name == "TurnToIdle") return;

            // A DX of exactly zero counts as the Knight being to his left.
            float way = k.DX > 0 ? 1 : -1;       // toward the hero
            float span = Mathf.Abs(k.DX);
            var label = "";
            var arena = k.Arena;
            // The rules are tried in order, and the first one to set a label wins. The rule for
            // the middle only applies when the Knight is farther away than centreBeyond.
            if (arena is not null && span > centreBeyond.Value)
            {
                // How far he stands from the arena's middle.
                float ahead = k.Self.transform.position.x - (arena.InnerLeft + arena.InnerRight) * 0.5f;
                // The chosen step always heads toward the middle. For example, with inner edges at
                // 0 and 40 and the boss at x 28, ahead is 8, which is more than 5. If the Knight
                // is to his left, "in" moves left, and otherwise "back" moves left.
                if (Mathf.Abs(ahead) > middle.Value)
                    label = -Mathf.Sign(ahead) == way ? "in" : "back";
            }
            // No back step into a wall close behind him.
            bool wall = Physics2D.Raycast(k.Self.transform.position, new Vector2(-way, 0),
                WallBehind * size, 256).collider != null;
            // When crowded he backs off, unless he backed off last time or a wall is behind him.
            // In that case the label stays empty, the draw below is skipped, and he stands still.
            if (label == "" && span < crowded.Value && last != "back" && !wall) label = "back";
            if (label == "" && span > far.Value && last != "in") label = "in";
            // The weighted draw only happens when the distance lies within the crowded and far
            // bounds, inclusive.
            if (label == "" && !(span < crowded.Value || span > far.Value))
            {
                float inOdds = last == "in" ? 0 : inWeight.Value;
                float backOdds = last == "back" | wall ? 0 : backWeight.Value;
                // For example, with all weights at 1 and a last choice of "in", inOdds is 0 and the
                // roll spans 0 to 2. A roll under 1 steps back and anything else stands still,
                // which is even odds.
                float roll = Random.value * (inOdds + backOdds + stillWeight.Value);
                label = roll < inOdds ? "in" : roll < inOdds + backOdds ? "back" : "";
            }
            // An empty label is also recorded, so after standing still both steps are open next
            // time.
            last = label;
            if (label == "") return;
            dir = label == "in" ? way : -way;
            speed = label == "in" ? inSpeed.Value : backSpeed.Value;
            since = 0;
            // The facing at entry is stored; if FixedUpdate later sees a different facing, the
            // step ends at once.
            faced = k.FacingRight;
            stepping = true;
            k.Play(label == "in" ? InClip : BackClip);
        }
        void FixedUpdate()
        {
            if (!stepping || k.Body == null) return;
            since += Time.fixedDeltaTime;
            bool turned = k.FacingRight != faced;
            // Before MoveFrom the speed is untouched and no motion is applied. For example, at 18
            // with 0.02 s fixed steps, the speed is braked by 0.85 through to a quarter second,
            // reaching about 4.9. The 0.6 brake then takes it under 0.3 in about six more steps.
            if (since >= MoveFrom && !turned) speed *= since >= MoveUntil ? StopBrake : brake.Value;
            // The && binds tighter than the ||, so a turn ends the step at any time, while low
            // speed ends it only after MoveUntil.
            bool end = turned || since >= MoveUntil && speed < .3f;
            // On the ending step the horizontal velocity is set to zero and the vertical is kept.
            float vx = since >= MoveFrom && !end ? dir * speed : 0;
            k.Body.linearVelocity = new Vector2(vx, k.Body.linearVelocity.y);
            // After this, FixedUpdate returns at once until the next Idle entry starts a new step.
            if (end) stepping = false;
        }
    }
}
