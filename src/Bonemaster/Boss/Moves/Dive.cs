/*
 * Reworks the boss's stock dive states: it shortens the wind-up clip, aims the plunge at the hero,
 * tilts him along it, breaks off when he meets a wall or stalls, and on landing routes either into
 * the stock slash or into a braked plain landing. The aim is held in k.DiveAim, which the wind-up
 * clears on entry, locks after aimLock seconds and uses to pull him back, and which the plunge
 * then consumes and clears again. Prepare must run before Build, because Build looks up the copied
 * plain-landing state. Several states share closure locals: the lock time, the stuck count, the
 * last position and the wall's throw direction.
 */
using BepInEx.Configuration;
using BossKit.Core;
using BossKit.Fight;
using BossKit.World;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Silksong.FsmUtil;
using UnityEngine;
using static Bonemaster.BonemasterPlugin;
using static BossKit.Core.Clips;

namespace Bonemaster.Boss.Moves;

/// <summary>
/// The dive. He aims a plunge down toward the hero and glances off any wall he
/// meets. When the hero is close, he slashes out of the landing. Otherwise he
/// lands plainly.
/// </summary>
internal sealed class Dive : Part<Kit>
{
    const string Section = "Move: Dive";
    public const string First = "Dive Antic";

    const float WallRay = 1.6f;               // how far ahead he looks for a wall, scaled by his size
    const float WallKnock = 6f;               // how hard a wall throws him off it
    const int StuckSteps = 3;                 // in air, made no way along, this many times running
    const string Branch = "Dive Land?";
    const string PlainLand = "Dive Land";
    const float DrawnDegrees = 33f;
    const float LandBrake = 0.6f;
    const int ImpactDust = 12;
    const float ImpactPitch = 0.8f;
    const float PullAfter = 0.12f;            // after the aim locks, before he is pulled back along it
    const float PullSpeed = 13f;
    const float SlashBurstSize = 0.7f;        // the landing slash's bone burst
    const float SlashBurstAhead = 3.97f;
    const float SlashBurstUp = 0.23f;
    const float SlashBurstLead = 67f / 1000f;
    const float RecoverBrake = 0.8f;

    ConfigEntry<bool> turn;
    ConfigEntry<float> slashUnless;              // slash out of the landing only within this far
    ConfigEntry<float> aimMin, aimMax;           // the aim's clamp, degrees below level
    ConfigEntry<float> aimLock;                  // how long into the wind-up the aim locks
    ConfigEntry<float> speed;
    ConfigEntry<int> anticCut;                   // frames cut from the wind-up's tail
    const string AnticClip = "ADash Antic Cut";  // replaces his stock dive wind-up
    static readonly string[] AnticDrawings = { "BH_air_antic0000", "BH_air_antic0001", "BH_air_antic0002", "BH_air_antic0003" };
    static readonly string[] AnticShiver = { "BH_air_antic0001", "BH_air_antic0002", "BH_air_antic0003" };
    public override string Name => "Dive";

    public override void Bind(ConfigFile config)
    {
        turn = config.Bind(Section, "TurnToPath", true, "");
        aimMin = config.Bind(Section, "AimMinBelow", 35f, new ConfigDescription("", new AcceptableValueRange<float>(0f, 60f)));
        aimMax = config.Bind(Section, "AimMaxBelow", 70f, new ConfigDescription("", new AcceptableValueRange<float>(30f, 90f)));
        aimLock = config.Bind(Section, "AimLockSeconds", 0.2f, new ConfigDescription("", new AcceptableValueRange<float>(0f, 0.58f)));
        anticCut = config.Bind(Section, "AnticCut", 2, new ConfigDescription("", new AcceptableValueRange<int>(0, 3)));
        speed = config.Bind(Section, "Speed", 50f, new ConfigDescription("", new AcceptableValueRange<float>(30f, 80f)));
        slashUnless = config.Bind(Section, "SlashUnlessBeyond", 9f, new ConfigDescription("", new AcceptableValueRange<float>(3f, 20f)));
    }

    /// <summary>
    /// Copies the stock "Land" state under the plain-landing name, which Build later adds its brake
    /// and clip to.
    /// </summary>
    public override void Prepare(Kit k) => k.Copy(Name, "Land", PlainLand);

    /// <summary>How long into the wind-up the aim locks.</summary>
    public float LockSeconds => aimLock.Value;

    /// <summary>Locks the dive's aim on the hero as he stands now.</summary>
    public void Lock(Kit k)
    {
        // Measures degrees below level from him to a point 0.25 above the hero, then clamps them
        // to the configured range. For example DX 10 and DY -10 give about 45.7°; a hero above him
        // gives a negative angle, which clamps up to aimMin.
        float angle = Mathf.Clamp(
            -Mathf.Atan2(k.DY - 0.25f, Mathf.Abs(k.DX)) * Mathf.Rad2Deg,
            aimMin.Value, aimMax.Value);
        // Facing right the aim lies between 270 and 360 (45.7° becomes 314.3), facing left between
        // 180 and 270 (225.7).
        k.DiveAim = k.DX >= 0f ? 360f - angle : 180f + angle;
    }

    public override void Build(Kit k)
    {
        Stock.Adopt(k, Name, First, "Air Dive", "Dive Slash 1", "Dive Slash 2", "Dive Slash Recover");
        k.MarkBegin(Name, First);

        // The wind-up, with its tail cut short
        if (anticCut.Value > 0)
        {
            // Drops the first anticCut shiver drawings; at the default of 2 only the last one is
            // left, so the clip is the four wind-up drawings plus one.
            var shiver = new string[AnticShiver.Length - anticCut.Value];
            System.Array.Copy(AnticShiver, anticCut.Value, shiver, 0, shiver.Length);
            var spliced = Clips.Splice(k.Self, AnticClip, 12f, false,
                new Segment { Drawings = AnticDrawings, Fps = 12f },
                new Segment { Drawings = shiver, Fps = 12f });
            var playAnim = spliced != null ? k.Fsm.MustGetState(First).GetFirstActionOfType<Tk2dPlayAnimationWithEvents>() : null;
            if (playAnim != null) playAnim.clipName = AnticClip;
            else Log.LogWarning("dive: no cut wind-up clip; his stock 0.583 s wind-up");
        }

        var angle = k.Fsm.FsmVariables.FindFsmFloat("Angle");

        void SetAngle(float z)
        {
            // Turns both the body and the transform, so the tilt shows even without a body.
            if (k.Body != null) k.Body.rotation = z;
            k.Self.transform.rotation = Quaternion.Euler(0f, 0f, z);
        }

        var plunge = k.Fsm.MustGetState("Air Dive");

        // His own angle clamp is off; the aim sets the angle
        foreach (var clamp in plunge.GetActionsOfType<ClampAngleByScale>()) clamp.Enabled = false;

        // Every launch in the plunge uses the configured speed, from 30 to 80.
        foreach (var launch in plunge.GetActionsOfType<SetVelocityAsAngle>()) launch.speed.Value = speed.Value;

        FsmState windUp = k.Fsm.MustGetState(First);
        float lockAt = 0f;
        bool pulled = false;
        windUp.AddAction(new Do
        {
            What = "",
            Enter = delegate
            {
                k.DiveAim = null;
                lockAt = Time.time + aimLock.Value; // restarted per wind-up
                pulled = false;
            },
            Update = delegate
            {
                // Locks the aim once the lock time has passed, unless something has already set
                // it.
                if (k.DiveAim == null && Time.time >= lockAt) Lock(k);
                if (pulled || k.DiveAim is not float a || Time.time < lockAt + PullAfter || k.Body == null) return;
                pulled = true;
                float rad = a * Mathf.Deg2Rad;
                // Once, PullAfter seconds after the lock, he is pushed back opposite the aim at
                // PullSpeed; an aim of 314.3 gives about (-9.1, 9.3), which is up and away from
                // the hero.
                k.Body.linearVelocity = -new Vector2(Mathf.Cos(rad), Mathf.Sin(rad)) * PullSpeed;
            }
        });

        // Inserted first, so the Angle variable and his facing are set ahead of the state's own
        // actions.
        plunge.InsertAction(0, new Do
        {
            What = "",
            Enter = delegate
            {
                if (angle == null) return;
                // Locks now if the wind-up ended before its lock time.
                if (k.DiveAim == null) Lock(k);
                float aim = k.DiveAim ?? angle.Value;
                k.DiveAim = null;
                // A right-facing aim is above 270; an aim of exactly 270 counts as left.
                bool right = aim > 270f;

                // Face the way he is diving
                if (right != k.FacingRight)
                {
                    var scale = k.Self.transform.localScale;
                    k.Self.transform.localScale = new Vector3(-scale.x, scale.y, scale.z);
                }
                angle.Value = aim;

                if (!turn.Value) return;

                // TurnToPath: tilt him toward the path he is diving along
                float baseline = right ? 327f : 213f;
                // The tilt is the aim's offset from a fixed baseline, clamped to ±33°; 314.3
                // against 327 gives -12.7°.
                SetAngle(Mathf.Clamp(Mathf.DeltaAngle(baseline, aim), -DrawnDegrees, DrawnDegrees));
            }
        });

        int stuck = 0;
        Vector2 lastAt = Vector2.zero;
        float off = 0f; // the way the wall throws him

        FsmState wall = k.New(Name, "Dive Wall");

        plunge.AddAction(new Do
        {
            What = "",
            Enter = delegate { stuck = 0; if (k.Body != null) lastAt = k.Body.position; },
            FixedUpdate = delegate
            {
                // Skips the check when he is almost still, as there is no direction to look along.
                if (k.Body == null || k.Body.linearVelocity.sqrMagnitude < 1f) return;
                Vector2 dir = k.Body.linearVelocity.normalized;

                // Terrain ahead whose face is mostly vertical is a wall
                var found = Physics2D.Raycast(k.Self.transform.position, dir, WallRay * Mathf.Abs(k.Self.transform.localScale.y), 256);
                // A hit counts as a wall only when its normal is at least 0.7 horizontal; the
                // throw then follows the normal's side, away from the face.
                if (found.collider != null && Mathf.Abs(found.normal.x) >= 0.7f)
                {
                    off = Mathf.Sign(found.normal.x);
                    k.Fsm.SendEvent("DIVE WALL");
                    return;
                }

                Vector2 at = k.Body.position;
                float moved = (at - lastAt).magnitude;
                float asked = k.Body.linearVelocity.magnitude * Time.fixedDeltaTime;
                lastAt = at;
                // A step counts as stuck when he moved under a fifth of what his speed asked; at
                // speed 50 and a 0.02 s step, under 0.2 of the 1.0 asked. Any free step resets the
                // count.
                stuck = asked > 0.2f && moved < 0.2f * asked ? stuck + 1 : 0;
                if (stuck < StuckSteps) return;

                off = -Mathf.Sign(k.Body.linearVelocity.x); // stuck against something, he is thrown back off it
                k.Fsm.SendEvent("DIVE WALL");
            }
        });
        plunge.AddTransition("DIVE WALL", wall.Name);

        wall.AddAction(new Do
        {
            What = "",
            Enter = delegate
            {
                SetAngle(0f);
                Picks.Play("dive-wall", k.Self.transform.position, 1f, "bone_hunter_land", k.PitchScale, k.Self);
                // With gravity set to 2 and a sideways push of 6 he drops off the wall, then goes
                // straight on to the stock fall.
                if (k.Body != null) { k.Body.gravityScale = 2f; k.Body.linearVelocity = new Vector2(off * WallKnock, 0f); }
                k.Fsm.SendEvent("FINISHED");
            }
        });
        wall.AddTransition("FINISHED", "Jump Fall");

        // For example a scale of 1 gives a height of 3.12, so he slashes only while the hero is
        // less than 4.68 above him.
        float bodyHeight = 3.12f * Mathf.Abs(k.Self.transform.localScale.y);

        // On landing he slashes when the hero is close, else lands plainly
        var route = Route.After(k, Name, Branch, "Air Dive", "LAND")
            .When("SLASH", "Dive Slash 1", () => Mathf.Abs(k.DX) <= slashUnless.Value && k.DY < bodyHeight * 1.5f, "")
            .Continue(PlainLand, () => 1f);
        route.Build().Forced = Brain.Practice.RouteOutcome;

        // Both the branch and the slash level him out on entry.
        foreach (var name in new[] { Branch, "Dive Slash 1" })
        {
            var state = k.Fsm.MustGetState(name);
            state.InsertAction(0, new Do { What = "", Enter = delegate { SetAngle(0f); } });
        }
        var slashDust = k.Child("Pt LandDust")?.GetComponent<ParticleSystem>();
        var slashBurst = Bones.Hers(k.Self, "Kick Slam");
        k.Fsm.MustGetState("Dive Slash 1").InsertAction(0, new Do
        {
            What = "",
            Enter = delegate
            {
                k.FaceHero();
                if (slashDust != null) { slashDust.Play(true); slashDust.Emit(ImpactDust); }
                if (k.Arena is { } arena)
                {
                    bool right = k.FacingRight;
                    var at = k.Self.transform.position;
                    // The burst starts 2.779 ahead of him and 0.161 above the arena floor, just in
                    // front of him in depth; it is skipped when there is no arena.
                    Bones.Play(slashBurst,
                        new Vector3(at.x + (right ? 1 : -1) * SlashBurstAhead * SlashBurstSize, arena.Floor + SlashBurstUp * SlashBurstSize, at.z - 0.01f),
                        right, SlashBurstSize, 1f, 0, 1f, 0f, SlashBurstLead);
                }
                Shake.Do("EnemyKillShake", k.Self);
            }
        });
        var brake = k.Fsm.MustGetState("Dive Slash Recover");
        brake.AddAction(new Do
        {
            What = "",
            FixedUpdate = delegate
            {
                if (k.Body == null) return;
                float v = k.Body.linearVelocity.x * RecoverBrake;
                // The same snap-to-zero brake as the dive's landing, at 0.8 per step.
                k.Body.linearVelocity = new Vector2(Mathf.Abs(v) < 0.3f ? 0f : v, k.Body.linearVelocity.y);
            }
        });
        // Any interrupt levels him out so a tilt never outlasts the move.
        k.OnInterrupt(() => SetAngle(0f));

        var land = k.Fsm.MustGetState(PlainLand);
        // The copied landing's stock velocity actions are switched off, so only the brake below
        // sets his horizontal speed.
        foreach (var setVelocity in land.GetActionsOfType<SetVelocity2d>()) setVelocity.Enabled = false;
        var landDust = k.Child("Pt LandDust")?.GetComponent<ParticleSystem>();
        bool down = false;
        land.AddAction(new Do
        {
            What = "",
            Enter = delegate { down = false; },
            FixedUpdate = delegate
            {
                if (k.Body == null) return;
                k.Body.linearVelocity = new Vector2(k.Body.linearVelocity.x * LandBrake, k.Body.linearVelocity.y);
                // Fires the landing shake, dust and sound once, on the first physics step whose
                // fall has slowed past -0.5; the flag is reset on every entry.
                if (!down && k.Body.linearVelocity.y > -0.5f)
                {
                    down = true;
                    Shake.Do("EnemyKillShake", k.Self);
                    if (landDust != null) { landDust.Play(true); landDust.Emit(ImpactDust); }
                    Picks.Play("dive-land", k.Self.transform.position, 1f, "bone_hunter_land", ImpactPitch * k.PitchScale, k.Self);
                }
            }
        });

        // The plain landing's own clip
        var landing = new Segment { Drawings = new[] { "BH_jump0001", "BH_antic0002", "BH_antic0001", "BH_antic0000" }, Fps = 12f };
        // Sets a hold on the second drawing of the landing clip.
        landing.Holds[1] = 2;
        var landAnim = Clips.Splice(k.Self, PlainLand, 12f, false, landing) != null
            ? k.Fsm.MustGetState(PlainLand).GetFirstActionOfType<Tk2dPlayAnimationWithEvents>()
            : null;
        if (landAnim != null)
        {
            landAnim.clipName = PlainLand;
        }
        else
        {
            Log.LogWarning("dive: no plain landing clip; it keeps his stock Recover");
        }
    }
}
