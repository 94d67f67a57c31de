/*
 * Builds a chain of PlayMaker states that moves the boss away from the hero in the way picked in
 * the settings, then passes control on. Bind registers the two settings, and Build reads them
 * through the null-forgiving operator, so Bind must run first. In Build, the entry state faces the
 * hero, measures the room and picks a branch: backflip, burrow, dash or turn jump. Every branch
 * ends at End, which sends "TO " plus RetreatThen, or the decision state's name. The branches
 * share closure locals that the entry state fills: the distance, the direction, the start point
 * and the resurfacing x. An interrupt hook undoes what a cut-off branch leaves behind.
 */
using BepInEx.Configuration;
using BossKit.Core;
using BossKit.Fight;
using HutongGames.PlayMaker;
using Silksong.FsmUtil;
using UnityEngine;
using static BossKit.Core.Steps;

namespace Bonemaster.Boss.Moves;

/// A retreat, in the way chosen in the settings: "Backflip", "Burrow", "Dash", "Turn jump",
/// "Dash or burrow" (burrows when the room behind him is shorter than his retreat length, else dashes)
/// or "Evade or burrow". "Backdashes" turns retreats off.
/// When it is over he goes on to RetreatThen, or back to his decision.
internal sealed class Retreat : Part<Kit>
{
    public const string Backdashes = "Backdashes";           // off: he rolls his old distance
    public const string Backflip = "Backflip";
    public const string Burrow = "Burrow";
    public const string Dash = "Dash";
    public const string TurnJump = "Turn jump";
    public const string DashOrBurrow = "Dash or burrow";
    public const string EvadeOrBurrow = "Evade or burrow";
    /// The options, in order.
    private static readonly string[] Looks = [Backdashes, Backflip, Burrow, Dash, TurnJump, DashOrBurrow, EvadeOrBurrow];
    /// <summary>
    /// These are the names of the entry and last states that Build creates. Then looks up End by
    /// this string, so the constant and the state must keep matching.
    /// </summary>
    public const string First = "Retreat Way?";
    public const string End = "Retreat End";

    /// <summary>
    /// Both stay null until Bind runs. On and Single treat null as off, but Build and
    /// BurrowAvailable dereference them with the null-forgiving operator.
    /// </summary>
    private ConfigEntry<string>? look;
    private ConfigEntry<float>? length;

    public override string Name => "Retreat";
    /// False when retreats are off and he only fights at his own distance.
    public bool On => look is not null && look.Value != Backdashes;
    /// True when retreats are set to "Evade or burrow".
    public bool Single => look is not null && look.Value == EvadeOrBurrow;
    /// Whether his evade alone takes him far enough back. Only an "Evade or burrow" retreat can do this.
    public bool Evades(Kit k, float from) => Single && k.RoomBehind() - WallMargin >= k.EvadeLength
        && k.EvadeLength >= from - Mathf.Abs(k.DX);

    // ---- Look ----

    public override void Bind(ConfigFile config)
    {
        // AcceptableValueList keeps the entry to the strings in Looks, so the string comparisons
        // in this class only ever see those values.
        look = config.Bind("5. Brain", "Retreat", EvadeOrBurrow,
            new ConfigDescription("",
                new AcceptableValueList<string>(Looks)));

        // Range is 3 to 16 world units. It caps the flip, dash and turn-jump distances, and under
        // "Dash or burrow" it is the room threshold that decides which of the two he uses.
        length = config.Bind("5. Brain", "RetreatLength", 9.8f,
            new ConfigDescription("",
                new AcceptableValueRange<float>(3f, 16f)));
    }

    // ---- Build ----

    /// The crouch wind-up before the back-flip, seconds.
    private const float FlipCrouch = 0.1f;
    /// How high he rises at the top of the flip.
    private const float FlipHeight = 2.8f;
    /// How long in the air the flip lasts, seconds.
    private const float FlipSeconds = 0.45f;
    /// How long he stays buried before pushing up, seconds.
    private const float UnderSeconds = 0.05f;
    /// What is left of the dash speed after each physics step.
    private const float DashBrake = 0.85f;
    /// When still running speed the dash finishes.
    private const float DashStill = 3f;
    /// Longest the dash may last, seconds.
    private const float DashMost = 0.4f;
    /// How fast the turn jump throws him up, world units a second.
    private const float LeapUp = 15f;
    /// Room kept clear of walls.
    private const float WallMargin = 0.5f;
    /// The shortest distance a retreat is worth taking.
    private const float Least = 1.5f;
    /// Dust puffs when he jumps off or lands.
    private const int LandPuffs = 6;

    /// The middle of his tucked drawing, from his pivot; the flip spins him around it.
    private static readonly Vector3 TuckMiddle = new(0.078f, -0.594f, 0f);
    /// <summary>
    /// DigIn and DigOut are spliced at DigFps, and their lengths also time their states. Five
    /// drawings at 15 fps last about 0.33 s.
    /// </summary>
    private static readonly string[] DigIn = ["BH_antic0000", "BH_dig_away0003", "BH_dig_away0005", "BH_dig_away0007", "BH_dig_away0008"];
    private static readonly string[] DigOut = ["BH_dig_appear0001", "BH_dig_appear0003", "BH_dig_appear0005", "BH_dig_appear0006", "BH_jump0005"];

    /// <summary>
    /// RetreatClears answers null when retreats are off. Otherwise it is true if the evade alone is
    /// enough, or if the burrow spot is at least far away. Without a burrow, it compares the
    /// straight-back room, capped by length, against far minus |DX|. Example: room 6, length 9.8,
    /// DX −2, far 5 gives min(5.5, 9.8) = 5.5 ≥ 3, so true.
    /// </summary>
    public override void Build(Kit k)
    {
        // Whether a retreat gets him far enough away; null when retreats are off.
        k.RetreatClears = far => !On ? null
            : Evades(k, far) || (BurrowAvailable()
                ? SafeBurrow(out _) >= far
                : Mathf.Min(k.RoomBehind() - WallMargin, length!.Value) >= far - Mathf.Abs(k.DX));

        // How deep the flip is centred: the height he is drawn at.
        float size = Mathf.Abs(k.Self.transform.localScale.y);
        // These are closure locals shared by every state below. The entry state sets dist, away,
        // from and upAt. The flip and leap states overwrite from and elapsed when they start.
        float dist = 0f, away = 0f;
        // Seconds since the current motion began.
        float elapsed = 0f;
        // Where the burrow brings him back up.
        float upAt = 0f;
        Vector2 from = Vector2.zero;

        // Each effect may be absent, and every use below checks for null, so a missing child only
        // skips that effect.
        ParticleSystem? landDust = k.Child("Pt LandDust")?.GetComponent<ParticleSystem>();
        ParticleSystem? dashDust = k.Child("Pt DashDust")?.GetComponent<ParticleSystem>();
        // His own burrow dust, and the rock thrown up with it.
        ParticleSystem? ambushDust = k.Child("Pt AmbushDust")?.GetComponent<ParticleSystem>();
        ParticleSystem? ambushRock = k.Child("Pt AmbushRock")?.GetComponent<ParticleSystem>();

        GameObject? dashBurst = k.Child("Dash Effect");

        const float DigFps = 15f;
        // The single & evaluates every Splice even after one returns null, so every clip still
        // gets a chance. With && the clips after a failure would never be spliced.
        bool drawn = Clips.Splice(k.Self, "Retreat Tuck", 12f, true,
                new Clips.Segment { Drawings = ["BH_jump0002"], Fps = 12f }) is not null
            & Clips.Splice(k.Self, "Retreat Dig In", DigFps, false,
                new Clips.Segment { Drawings = DigIn, Fps = DigFps }) is not null
            & Clips.Splice(k.Self, "Retreat Dig Out", DigFps, false,
                new Clips.Segment { Drawings = DigOut, Fps = DigFps }) is not null
            & Clips.Splice(k.Self, "Retreat Low", 12f, true,
                new Clips.Segment { Drawings = ["BH_skid_to_idle0000"], Fps = 12f }) is not null
            & Clips.Splice(k.Self, "Retreat Low Rise", 12f, false,
                new Clips.Segment { Drawings = ["BH_skid_to_idle0001", "BH_skid_to_idle0002", "BH_skid_to_idle0003"], Fps = 12f }) is not null
            & Clips.Splice(k.Self, "Retreat Turn", 12f, false,
                new Clips.Segment { Drawings = ["BH_turn0000"], Fps = 12f }) is not null
            & Clips.Splice(k.Self, "Retreat Leap", 12f, false,
                new Clips.Segment { Drawings = ["BH_jump0000", "BH_jump0001", "BH_jump0005"], Fps = 12f }) is not null;
        // Only a warning is logged. The states still play these clip names, whatever the splice
        // produced.
        if (!drawn)
            BonemasterPlugin.Log.LogWarning("retreat: some of his drawings are missing; those retreats may show the wrong drawing");

        // This holds the body's interpolation, saved when Flying(true) turns it kinematic and
        // restored by Flying(false).
        RigidbodyInterpolation2D smoothing = RigidbodyInterpolation2D.None;

        // Burrow and "Evade or burrow" always allow it. "Dash or burrow" allows it only when the
        // room behind, less the margin, is short of length; for example, room 8 gives 7.5 < 9.8,
        // so he burrows.
        bool BurrowAvailable() => look!.Value == Burrow
            || look.Value == EvadeOrBurrow
            || (look.Value == DashOrBurrow && k.RoomBehind() - WallMargin < length!.Value);

        // Picks the wall side to come up at and returns how far that is from where he is headed.
        float SafeBurrow(out float spot)
        {
            // The two walls are measured from his current x: RoomTo(−1) toward negative x and
            // RoomTo(1) toward positive x, each pulled in by WallMargin.
            float at = k.Self.transform.position.x;
            float heroX = at + k.DX;
            float backWall = at - (k.RoomTo(-1) - WallMargin);
            float forwardWall = at + (k.RoomTo(1) - WallMargin);
            bool heroRight = k.DX > 0;
            float backDepth = heroX - backWall;
            float forwardDepth = forwardWall - heroX;
            // The wall farther from heroX wins. When the two depths are within Least, a positive DX
            // picks the negative-x wall. Example: at 10, DX 2, rooms 6 and 4 give walls 4.5 and
            // 13.5 and depths 7.5 and 1.5, so 4.5 is picked and 7.5 is returned.
            spot = Mathf.Abs(backDepth - forwardDepth) < Least ? heroRight ? backWall : forwardWall
                : backDepth > forwardDepth ? backWall : forwardWall;
            return Mathf.Abs(spot - heroX);
        }

        // Kinematic and unsmoothed while he is moved by hand, dynamic again after.
        void Flying(bool on)
        {
            if (k.Body is null) return;
            k.Body.linearVelocity = Vector2.zero;

            // Saving only on the switch into kinematic keeps a second Flying(true) from
            // overwriting the stored interpolation with None.
            if (on && k.Body.bodyType != RigidbodyType2D.Kinematic) smoothing = k.Body.interpolation;
            k.Body.bodyType = on ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
            k.Body.interpolation = on ? RigidbodyInterpolation2D.None : smoothing;

            // Gravity scale 2 matches the doubled gravity the turn jump's arc is computed with.
            if (!on) k.Body.gravityScale = 2;
        }

        void Place(Vector2 to)
        {
            // With a body, MovePosition carries the move through the physics step. Without one,
            // the transform moves and its z is kept.
            if (k.Body is not null) k.Body.MovePosition(to);
            else k.Self.transform.position = new Vector3(to.x, to.y, k.Self.transform.position.z);
        }

        // Both, because a body and a transform are two handles on one rotation.
        void Turn(float z)
        {
            if (k.Body is not null) k.Body.rotation = z;
            k.Self.transform.rotation = Quaternion.Euler(0f, 0f, z);
        }

        /// Turns him around.
        void TurnAround() => k.Self.transform.localScale = k.Self.transform.localScale with { x = -k.Self.transform.localScale.x };

        // Landing sound and dust at his feet.
        void Landed()
        {
            Picks.Play("retreat-land", k.Self.transform.position, 0.7f, "bone_hunter_land",
                k.PitchScale, k.Self);
            if (landDust is not null) { landDust.Play(); landDust.Emit(LandPuffs); }
        }

        // Stops the burrow dust and rock.
        void Settle()
        {
            // StopEmitting lets particles already out finish rather than vanishing.
            if (ambushDust is not null) ambushDust.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            if (ambushRock is not null) ambushRock.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }

        // ---- Which way ----

        // Burrows when the setting allows it and there is a far enough spot to come up at; otherwise goes
        // straight back as far as his retreat length and the wall let him, or not at all.
        FsmState first = k.New(Name, First);
        // This state always leaves through one event: BURROW, FLIP, TURN, DASH, or NONE when no
        // retreat is worth taking.
        first.AddAction(new Do { What = "", Enter = () =>
        {
            k.FaceHero();
            // He faces the hero first, so away always points from the hero: facing right gives −1.
            away = k.FacingRight ? -1f : 1f;
            from = k.Body is not null ? k.Body.position : (Vector2)k.Self.transform.position;

            if (BurrowAvailable())
            {
                // The burrow is dropped unless the spot lies at least |DX| + Least from heroX. For
                // example, DX 2 needs 3.5 or more.
                if (SafeBurrow(out upAt) < Mathf.Abs(k.DX) + Least)
                {
                    k.Fsm.SendEvent("NONE");
                    return;
                }
                // dist is measured from his current x, not from heroX.
                dist = Mathf.Abs(upAt - from.x);
                k.Fsm.SendEvent("BURROW");
                return;
            }

            // Example: length 9.8 and 4 units of room behind give 3.5. With 1.8 units of room, 1.3
            // < Least, so he sends NONE.
            dist = Mathf.Min(length!.Value, k.RoomTo(away) - WallMargin);
            if (dist < Least)
            {
                k.Fsm.SendEvent("NONE");
                return;
            }

            // Every setting other than Backflip and Turn jump that reaches here goes to the dash,
            // including "Dash or burrow" when there is room behind.
            k.Fsm.SendEvent(look!.Value == Backflip ? "FLIP"
                : look.Value == TurnJump ? "TURN"
                : "DASH");
        } });

        // ---- Backflip ----

        FsmState crouch = k.New(Name, "Retreat Flip Crouch");
        crouch.AddAction(new Do { What = "", Enter = () =>
        {
            // Crouches before, the back-flip has no crouch of his own
            k.Play("AnticQ");
            if (k.Body is not null) k.Body.linearVelocity = Vector2.zero;
        } });
        crouch.AddAction(After(() => FlipCrouch));

        FsmState flip = k.New(Name, "Retreat Flip");
        flip.AddAction(new Do
        {
            What = "",
            Enter = () =>
            {
                // Moved by hand, so the curve below is the whole motion
                Flying(true);
                elapsed = 0f;
                // The start point is taken again here, because the arc below is offset from it.
                from = k.Body is not null ? k.Body.position : (Vector2)k.Self.transform.position;

                k.Play("Retreat Tuck");
                Picks.Play("retreat-jump", k.Self.transform.position, 0.8f, "bone_hunter_jump",
                    k.PitchScale, k.Self);
                if (landDust is not null) { landDust.Play(); landDust.Emit(LandPuffs); }
            },
            FixedUpdate = () =>
            {
                // Back along an arc, spinning the whole way. The arc is written against time, not summed
                // step by step, so it does not depend on how many frames this runs for.
                elapsed += Time.fixedDeltaTime;
                // t runs from 0 to 1 over FlipSeconds and holds at 1 afterwards, which ends the
                // flip.
                float t = Mathf.Clamp01(elapsed / FlipSeconds);

                // His tucked middle, moved along the arc
                Vector2 rooted = new Vector3(TuckMiddle.x * k.Self.transform.localScale.x,
                    TuckMiddle.y * size, 0f);
                // The height 4·FlipHeight·t(1−t) is 0 at both ends and peaks at t = 0.5 with
                // 4·2.8·0.25 = 2.8. The sideways motion grows linearly to dist.
                Vector2 stood = from + rooted + new Vector2(away * dist * t, 4f * FlipHeight * t * (1 - t));

                // One eased turn over the flip, upright once he is down.
                float degrees = k.FacingRight ? 360f : -360f;
                // t²(3−2t) eases the spin in and out; at t = 0.5 it gives 0.5, so he is half
                // turned (180°). The sign follows his facing.
                Turn(t >= 1 ? 0 : degrees * (t * t * (3 - 2 * t)));

                // Places him so that his middle, not his pivot, follows the arc.
                Place(stood - (Vector2)k.Self.transform.TransformVector(TuckMiddle));
                if (t >= 1) k.Fsm.SendEvent("FINISHED");
            }
        });

        // Lands at the height he left from.
        FsmState flipLand = k.New(Name, "Retreat Flip Land");
        flipLand.AddAction(new Do { What = "", Enter = () =>
        {
            Turn(0);
            Vector3 position = k.Self.transform.position;
            // Setting both the body and the transform snaps him straight to the take-off height
            // before he turns dynamic again.
            if (k.Body is not null) k.Body.position = new Vector2(position.x, from.y);
            k.Self.transform.position = new Vector3(position.x, from.y, position.z);
            Flying(false);
            k.Play("Recover");
            Landed();
        } });
        // He stays in Recover for 0.25 s before End.
        flipLand.AddAction(After(() => 0.25f));

        // ---- Burrow ----

        // He sinks into the ground, is moved while buried and untouchable, then comes back up.
        FsmState digIn = k.New(Name, "Retreat Dig In");
        digIn.AddAction(new Do { What = "", Enter = () =>
        {
            if (k.Body is not null) k.Body.linearVelocity = Vector2.zero;
            k.Play("Retreat Dig In");
            // Emit adds an immediate burst of 8 on top of the system's own emission.
            if (ambushDust is not null) { ambushDust.Play(true); ambushDust.Emit(8); }
            Picks.Play("retreat-dig", k.Self.transform.position, 0.8f, "hunter_child_emerge",
                0.9f * k.PitchScale, k.Self);
        }, Exit = Settle });
        // The drawing's length over its rate, so the sprite and the state end together.
        digIn.AddAction(After(() => DigIn.Length / DigFps));

        FsmState under = k.New(Name, "Retreat Under");
        under.AddAction(new Do { What = "", Enter = () =>
        {
            // He is made untouchable and moved to upAt, the x that SafeBurrow chose in the entry
            // state.
            Emergence.Untouchable(k, true);
            Emergence.Place(k, upAt);
        } });
        under.AddAction(After(() => UnderSeconds));

        FsmState digOut = k.New(Name, "Retreat Dig Out");
        digOut.AddAction(new Do
        {
            What = "",
            Enter = () =>
            {
                // Untouchable is cleared as the dig-out starts. The interrupt hook clears it too
                // if he is cut off mid-move.
                Emergence.Untouchable(k, false);
                // He faces the hero again, since the resurfacing spot may be on the other side.
                k.FaceHero();
                k.Play("Retreat Dig Out");
                if (ambushDust is not null) { ambushDust.Play(true); ambushDust.Emit(8); }
                if (ambushRock is not null) { ambushRock.Play(true); ambushRock.Emit(6); }
                Picks.Play("retreat-emerge", k.Self.transform.position, 1, "hunter_child_emerge",
                    k.PitchScale, k.Self);
            },
            Exit = Settle
        });
        digOut.AddAction(After(() => DigOut.Length / DigFps));

        // ---- Dash ----

        // Straight back, braking from a fast start. Runs until the speed is gone or the time is up.
        // The start speed is picked so the braking steps add up to his distance.
        FsmState dash = k.New(Name, "Retreat Dash");
        float speed = 0f;
        dash.AddAction(new Do
        {
            What = "",
            Enter = () =>
            {
                elapsed = 0f;
                // Each step first multiplies speed by DashBrake, so the steps sum to
                // speed·dt·b/(1−b), and this solves that for dist. Example: dist 6 with a 0.02 s
                // step gives about 52.9. Stopping below DashStill after 18 steps leaves him near
                // 5.7 rather than 6.
                speed = dist / (Time.fixedDeltaTime * DashBrake / (1f - DashBrake));
                k.Play("Retreat Low");
                if (dashBurst is not null)
                {
                    // A mirrored copy of the dash effect, since he dashes backwards
                    Transform mirror = dashBurst.transform;
                    // The copy is parented to him with local values, so the mirrored x offset and
                    // x scale follow his facing.
                    GameObject fx = Object.Instantiate(dashBurst, k.Self.transform, false);
                    fx.transform.localPosition = new Vector3(-mirror.localPosition.x, mirror.localPosition.y,
                        mirror.localPosition.z);
                    fx.transform.localRotation = mirror.localRotation;
                    fx.transform.localScale = new Vector3(-mirror.localScale.x, mirror.localScale.y,
                        mirror.localScale.z);
                    fx.SetActive(true);
                    // The copy is destroyed after 0.5 s, so copies do not build up over repeated
                    // dashes.
                    Object.Destroy(fx, 0.5f);
                }
                if (dashDust is not null) dashDust.Play();
                Picks.Play("retreat-dash", k.Self.transform.position, 0.8f, "bone_hunter_dive",
                    k.PitchScale, k.Self);
            },
            FixedUpdate = () =>
            {
                if (k.Body is null) return;
                elapsed += Time.fixedDeltaTime;
                speed *= DashBrake;
                // Only x is set, so gravity keeps acting on y during the dash.
                k.Body.linearVelocity = new Vector2(away * speed, k.Body.linearVelocity.y);

                // Whichever comes first ends it: speed under DashStill, or DashMost seconds.
                if (speed < DashStill || elapsed >= DashMost) k.Fsm.SendEvent("FINISHED");
            }
        });

        // Stops and rises out of the low pose.
        FsmState dashRise = k.New(Name, "Retreat Dash Rise");
        dashRise.AddAction(new Do { What = "", Enter = () =>
        {
            // Horizontal speed is zeroed and vertical speed kept, so he stops sliding without
            // hanging in the air.
            if (k.Body is not null) k.Body.linearVelocity = new Vector2(0f, k.Body.linearVelocity.y);
            k.Play("Retreat Low Rise");
            if (dashDust is not null) dashDust.Stop();
        } });
        dashRise.AddAction(After(() => 0.25f));

        // ---- Turn jump ----

        // Turns away on the spot, leaps, lands and turns back toward the hero.
        FsmState turnAway = k.New(Name, "Retreat Turn Away");
        turnAway.AddAction(new Do { What = "", Enter = () =>
        {
            if (k.Body is not null) k.Body.linearVelocity = Vector2.zero;
            k.Play("Retreat Turn");
        }, Exit = TurnAround });
        // This is one frame of the 12 fps turn clip.
        turnAway.AddAction(After(() => 1f / 12f));

        // Up at LeapUp and back down at twice the world's gravity, covering his distance in that time.
        float airFor = 0f, vx = 0f, vy = 0f;
        FsmState leap = k.New(Name, "Retreat Leap");
        leap.AddAction(new Do
        {
            What = "",
            Enter = () =>
            {
                Flying(true);
                elapsed = 0f;
                from = k.Body is not null ? k.Body.position : (Vector2)k.Self.transform.position;
                // With Unity's default gravity this is 19.62. airFor = 30 / 19.62 ≈ 1.53 s. For
                // dist 9.8, vx ≈ 6.4, and the peak is 15² / 39.24 ≈ 5.7 high.
                float gravity = 2 * -Physics2D.gravity.y;
                airFor = 2 * LeapUp / gravity;
                vx = away * dist / airFor;
                vy = LeapUp;

                k.Play("Retreat Leap");
                Picks.Play("retreat-jump", k.Self.transform.position, 0.8f, "bone_hunter_jump",
                    k.PitchScale, k.Self);
                if (landDust is not null) { landDust.Play(); landDust.Emit(LandPuffs); }
            },
            FixedUpdate = () =>
            {
                // The arc is read off time, and the landing frame sits at his floor rather than past it.
                elapsed += Time.fixedDeltaTime;
                // t stops at airFor, so the final frame is placed exactly at the landing point.
                float t = Mathf.Min(elapsed, airFor);
                float gravity = 2 * -Physics2D.gravity.y;
                // The Max keeps him from dropping below the height he left from.
                Place(from + new Vector2(vx * t, Mathf.Max(0f, vy * t - 0.5f * gravity * t * t)));
                if (elapsed >= airFor) k.Fsm.SendEvent("FINISHED");
            }
        });

        FsmState leapLand = k.New(Name, "Retreat Leap Land");
        leapLand.AddAction(new Do { What = "", Enter = () =>
        {
            // This restores the dynamic body, the saved interpolation and gravity scale 2.
            Flying(false);
            k.Play("Retreat Low");
            Landed();
        } });
        leapLand.AddAction(After(() => 1f / 12f));

        // Turns back toward the hero on the ground.
        FsmState turnBack = k.New(Name, "Retreat Turn Back");
        // FaceHero runs on exit, after the one-frame turn drawing.
        turnBack.AddAction(new Do { What = "", Enter = () => k.Play("Retreat Turn"), Exit = k.FaceHero });
        turnBack.AddAction(After(() => 1f / 12f));

        // ---- Done ----

        FsmState end = k.New(Name, End);
        end.AddAction(new Do { What = "", Enter = () =>
        {
            // End clears any leftover rotation and any leftover kinematic body before leaving.
            Turn(0);
            if (k.Body is not null && k.Body.bodyType == RigidbodyType2D.Kinematic) Flying(false);
            // The "TO …" event only works if Then has added a transition for that target. Build
            // adds the decision state's, and any RetreatThen state needs its own Then call.
            k.Fsm.SendEvent("TO " + (k.RetreatThen ?? k.Decide.Name));
        } });

        first.AddTransition("FLIP", crouch.Name);
        first.AddTransition("BURROW", digIn.Name);
        first.AddTransition("DASH", dash.Name);
        first.AddTransition("TURN", turnAway.Name);
        first.AddTransition("NONE", end.Name);
        crouch.AddTransition("FINISHED", flip.Name);
        flip.AddTransition("FINISHED", flipLand.Name);
        flipLand.AddTransition("FINISHED", end.Name);
        digIn.AddTransition("FINISHED", under.Name);
        under.AddTransition("FINISHED", digOut.Name);
        digOut.AddTransition("FINISHED", end.Name);
        dash.AddTransition("FINISHED", dashRise.Name);
        dashRise.AddTransition("FINISHED", end.Name);
        turnAway.AddTransition("FINISHED", leap.Name);
        leap.AddTransition("FINISHED", leapLand.Name);
        leapLand.AddTransition("FINISHED", turnBack.Name);
        turnBack.AddTransition("FINISHED", end.Name);
        // This must come after End exists, because Then looks it up by name.
        Then(k, k.Decide.Name);

        // ---- Interrupts ----

        k.OnInterrupt(() =>
        {
            // The cleanup mirrors End, because an interrupt can leave him mid-flip, kinematic and
            // rotated.
            Turn(0);
            if (k.Body is not null && k.Body.bodyType == RigidbodyType2D.Kinematic) Flying(false);
            // A null active state is read as "". Untouchable is cleared only when the active state
            // maps to this move, so another move's state is left alone.
            if (k.MoveOf.TryGetValue(k.Fsm.ActiveStateName ?? "", out string move) && move == Name)
                Emergence.Untouchable(k, false);
            if (dashDust is not null) dashDust.Stop();
            // Burrow dust and rock are stopped even if no dig was running. Stopping idle systems
            // has no visible effect.
            Settle();
        });
    }

    /// Lets the end of a retreat go on to the given state.
    public void Then(Kit k, string state)
    {
        // MustGetState needs End to exist, so Then works only after Build.
        FsmState end = k.Fsm.MustGetState(End);
        // The check makes repeat calls with the same target harmless; each target gets one
        // transition.
        if (end.GetTransition("TO " + state) is null)
            end.AddTransition("TO " + state, state);
    }
}
