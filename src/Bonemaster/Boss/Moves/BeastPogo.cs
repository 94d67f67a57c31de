/*
 * Builds the boss's pogo attack as a chain of PlayMaker states. He crouches, glides up to a hang
 * point, hangs with a drift and an optional shove away from the hero, then is nudged and launched
 * as a spinning ball. He either slams onto the floor, or holds on the hero and recoils, and the
 * recoil may bounce him into another hang. BindMore must run before BuildStates, because
 * BuildStates reads config values while building. The states share local variables that their
 * lambdas capture: position, velocity, per-step brake and gravity. Reach, PullBy and DriftBy
 * replay the same per-fixed-step arithmetic, so the aim, Reaches and WallHang predict the motion
 * the states really produce.
 */
using BepInEx.Configuration;
using BossKit.Core;
using BossKit.World;
using HutongGames.PlayMaker.Actions;
using Silksong.FsmUtil;
using UnityEngine;
using UnityEngine.Events;

namespace Bonemaster.Boss.Moves;

/// <summary>Beast pogo: the crouch, the rise over the hero or up to a wall-hugging hero, the hang, the spinning ball, the landing, and the recoil that may chain into another hang (<c>ChainOnHit</c>).</summary>
internal sealed class BeastPogo : Move
{
    /// <summary>
    /// The two entry states. A floor start begins with the crouch; an air start skips straight to
    /// the hang.
    /// </summary>
    public const string FirstState = "Pogo Antic", AirFirst = "Pogo Air";

    /// <summary>
    /// Used by WallHang. The hero's feet are taken as HeroMiddleBelow under his position, and the
    /// ball's hang height as WallOver above that. The hang height is kept WallUnderRoof below a
    /// known roof. WallReach is the farthest the hang point may lie from the boss's x, and it is
    /// also RecoilBack's default.
    /// </summary>
    private const float WallOver = 0.6f, WallUnderRoof = 3.1f, HeroMiddleBelow = 0.5f, WallReach = 15f;

    private static readonly string[] RiseDrawings = ["BH_jump0000", "BH_up_slash_antic0001"];
    private static readonly string[] CockDrawings = ["BH_up_slash_antic0002", "BH_up_slash_antic0003"];
    private static readonly string[] SwingDrawings = ["BH_up_slash0000"];
    public const string Library = "Hornet CrestWeapon Warrior Anim";
    private static readonly Color Bone = new(1f, 0.95f, 0.86f, 1f);
    /// <summary>
    /// The ball's centre in the boss's local space. The hit box, the rings and all hand motion pin
    /// to this point, so the ball turns about it rather than about his pivot. FallMiddle is the
    /// matching point in the fall pose, used when the recoil swaps the ball for that pose.
    /// </summary>
    private static readonly Vector3 TuckMiddle = new(0.078f, -0.594f, 0f);
    private static readonly Vector3 FallMiddle = new(-0.071f, -0.562f, 0f);

    private const string RingOpen = "SpinBall Effect", RingLoop = "SpinBall Rebound Effect", Grind = "SpinBall Grind Effect";
    private const string Tuck = "Pogo Tuck", TuckDrawing = "BH_jump0002", Rise = "Pogo Rise", Cock = "Pogo Cock", Swing = "Pogo Swing";
    /// <summary>
    /// The values the Look setting accepts. Pulling covers the three "Pull" looks, and Curled adds
    /// "Curl, flip". Curled looks tilt during the hang and carry that tilt into the spin.
    /// </summary>
    private static readonly string[] Looks = ["Cock, flip", "Cock, curl", "Curl, flip", "Cock, slash", "Pull, curl", "Pull, evade, curl", "Pull, wind-up, curl"];
    private const string LookFlip = "Cock, flip", LookCurl = "Cock, curl", LookCurlFlip = "Curl, flip", LookSlash = "Cock, slash";
    private const string LookPullCurl = "Pull, curl", LookPullEvade = "Pull, evade, curl", LookPullCoil = "Pull, wind-up, curl";
    private const string Stretch = "Pogo Stretch", PullEvade = "Pogo Pull Evade", PullCoil = "Pogo Pull Wind-up", RiseCurl = "Pogo Rise Curl";
    private bool Pulling() => look.Value == LookPullCurl || look.Value == LookPullEvade || look.Value == LookPullCoil;
    private bool Curled() => look.Value == LookCurlFlip || Pulling();
    /// <summary>
    /// Ball speeds before scaling by Root(). The nudge starts at (NudgeX, NudgeY), and its vertical
    /// speed is braked each step by NudgeBrake(). The launch then goes across at LaunchX under
    /// LaunchGravity for LaunchSeconds, and under PushGravity after that. LaunchSeconds also serves
    /// as the smallest rise height, and LaunchGravity is the base for the recoil and bounce gravity
    /// multipliers.
    /// </summary>
    private const float NudgeX = 10f, NudgeY = 5f, NudgeBrakeY = 0.9f, LaunchX = 25f, LaunchSeconds = 0.1f, LaunchGravity = 60f;
    private const float PushGravity = 150f;
    private const string CrouchClip = "Antic";
    /// <summary>
    /// The gravity scale Gravity(false) gives the body when it turns dynamic again.
    /// </summary>
    private const float Gravity = 2f;
    /// <summary>
    /// World scales of the outer and grinding rings. Ring() divides them by the boss's scale,
    /// because the rings end up sized against his transform.
    /// </summary>
    private const float RingScale = 1.6315789f, GrindScale = 0.92307687f;
    /// <summary>
    /// Inset from the arena's inner walls. Every x position the move sets is clamped to this
    /// narrowed span.
    /// </summary>
    private const float WallRoom = 1f;
    private const string Thud = "bone_hunter_land";
    private const float ThudPitch = 0.8f;
    private const int LandPuffs = 8;
    private const float SoftLandVolume = 0.6f;
    /// <summary>
    /// Landing burst offsets. Each is multiplied by its effect's size, so the bursts sit in
    /// proportion to how big they are drawn.
    /// </summary>
    private const float ImpactBurstSize = 0.7f, ImpactBurstAhead = 3.97f, ImpactBurstUp = 0.23f, ImpactBurstLead = 0.067f;
    private const float ImpactDustSize = 0.8f, ImpactDustDown = 0.26f;
    private const string HeavyLand = "false_knight_land_1st_time", HeavyLandFile = "sfxstatic_assets_enemyheavy";
    private const string Whoosh = "carmelita_in_air_dress_spin_sharp_ball";
    private const string Buzz = "pogo-buzz";
    private const float BuzzFade = 0.06f;

    /// <summary>
    /// Bound in BindMore. Most entries are read at the moment of use, so a changed value applies on
    /// the next step or the next move. BallRadius and Damage are read only while BuildStates runs.
    /// </summary>
    private ConfigEntry<float> anticBrake, anticSeconds, riseMost, riseHeight, riseGravity, hangSeconds, bounceSeconds, hornetScale, aimSlack, hangDrift, swingSeconds;
    private ConfigEntry<float> flipDegrees, hangTilt, tiltFrom, tiltFor;
    private ConfigEntry<int> tiltSteps;
    private ConfigEntry<bool> tiltWithPull;
    private ConfigEntry<float> pullBack, pullUp, pullBrake, pullLead;
    private ConfigEntry<string> look;
    private ConfigEntry<float> ballRadius, holdSeconds, recoilBack, recoilUp, recoilGravity, landSeconds, spinStep, spinRate, bounceGravity, bounceBrake;
    private ConfigEntry<int> damage, chainOnHit;

    public override string Name => "Beast Pogo";
    protected override string Section => "Move: Beast Pogo";
    public override string Event => "POGO";
    public override string First => FirstState;
    /// <summary>floor and air</summary>
    protected override string DefaultWeights => "1, 1";
    protected override Ranges In => Ranges.Far | Ranges.Above;
    protected override int MaxInARow => 1;
    protected override bool AnswersWall => true;
    /// <summary>
    /// The move answers a wall-hugging hero only when WallHang finds a hang point within WallReach
    /// of him.
    /// </summary>
    protected override bool FitsWall(Kit k) => WallHang(k, out _);

    /// <summary>
    /// Binds every tuning entry under Section. The range and list validators keep the values inside
    /// the bounds the motion maths below assumes. The closing lines name the animation library and
    /// the two borrowed sounds the move uses.
    /// </summary>
    protected override void BindMore(ConfigFile config)
    {
        anticBrake = config.Bind(Section, "AnticBrake", 0.85f, new ConfigDescription("",
            new AcceptableValueRange<float>(0.5f, 1f)));
        anticSeconds = config.Bind(Section, "AnticSeconds", 0.25f, new ConfigDescription("",
            new AcceptableValueRange<float>(0.1f, 1f)));
        // Caps how far across the floor rise may go from where he stands, before the arena clamp
        // is applied.
        riseMost = config.Bind(Section, "RiseMost", 10f, new ConfigDescription("", new AcceptableValueRange<float>(0f, 20f)));
        riseHeight = config.Bind(Section, "RiseHeight", 3.3f, new ConfigDescription("", new AcceptableValueRange<float>(1f, 8f)));
        riseGravity = config.Bind(Section, "RiseGravity", 120f, new ConfigDescription("", new AcceptableValueRange<float>(30f, 240f)));
        // Zero is allowed here, because HangSteps() still gives at least one fixed step.
        hangSeconds = config.Bind(Section, "HangSeconds", 0.24f, new ConfigDescription("", new AcceptableValueRange<float>(0f, 1f)));
        hangDrift = config.Bind(Section, "HangDrift", 0.825f, new ConfigDescription("", new AcceptableValueRange<float>(0f, 0.95f)));
        bounceSeconds = config.Bind(Section, "BounceSeconds", 0.6f, new ConfigDescription("", new AcceptableValueRange<float>(0.2f, 1.2f)));
        bounceGravity = config.Bind(Section, "BounceGravity", 1.1f, new ConfigDescription("", new AcceptableValueRange<float>(0.3f, 3f)));
        bounceBrake = config.Bind(Section, "BounceBrake", 1f, new ConfigDescription("", new AcceptableValueRange<float>(0.7f, 1f)));
        look = config.Bind(Section, "Look", LookPullEvade, new ConfigDescription("", new AcceptableValueList<string>(Looks)));
        flipDegrees = config.Bind(Section, "FlipDegrees", 180f, new ConfigDescription("", new AcceptableValueRange<float>(0f, 360f)));
        hangTilt = config.Bind(Section, "HangTilt", 30f, new ConfigDescription("", new AcceptableValueRange<float>(0f, 90f)));
        tiltFrom = config.Bind(Section, "HangTiltFrom", 0f, new ConfigDescription("", new AcceptableValueRange<float>(0f, 1f)));
        tiltFor = config.Bind(Section, "HangTiltFor", 0.12f, new ConfigDescription("", new AcceptableValueRange<float>(0.02f, 1f)));
        tiltSteps = config.Bind(Section, "HangTiltSteps", 1, new ConfigDescription("",
            new AcceptableValueRange<int>(0, 8)));
        tiltWithPull = config.Bind(Section, "HangTiltWithPull", true, "the stance ramps on the brake's own curve, ending when the shove ends — one clock for it and the drift");
        pullBack = config.Bind(Section, "PullBack", 14f, new ConfigDescription("", new AcceptableValueRange<float>(0f, 40f)));
        pullUp = config.Bind(Section, "PullUp", 0f, new ConfigDescription("", new AcceptableValueRange<float>(0f, 40f)));
        pullBrake = config.Bind(Section, "PullBrake", 0.78f, new ConfigDescription("", new AcceptableValueRange<float>(0.5f, 0.95f)));
        pullLead = config.Bind(Section, "PullLead", 0.14f, new ConfigDescription("", new AcceptableValueRange<float>(0.02f, 0.5f)));
        swingSeconds = config.Bind(Section, "SwingSeconds", 0.06f, new ConfigDescription("", new AcceptableValueRange<float>(0.02f, 0.2f)));
        hornetScale = config.Bind(Section, "HornetScale", 1.15f, new ConfigDescription("",
            new AcceptableValueRange<float>(1f, 2f)));
        aimSlack = config.Bind(Section, "AimSlack", 0.2f, new ConfigDescription("", new AcceptableValueRange<float>(0f, 0.5f)));
        ballRadius = config.Bind(Section, "BallRadius", 2.4f, new ConfigDescription("",
            new AcceptableValueRange<float>(1f, 5f)));
        damage = config.Bind(Section, "Damage", 2, new ConfigDescription("", new AcceptableValueRange<int>(1, 3)));
        chainOnHit = config.Bind(Section, "ChainOnHit", 1, new ConfigDescription("",
            new AcceptableValueRange<int>(0, 3)));
        // Seconds the ball grinds on the hero after a hit, before the recoil.
        holdSeconds = config.Bind(Section, "HoldOnHit", 0.62f, new ConfigDescription("", new AcceptableValueRange<float>(0f, 1f)));
        recoilBack = config.Bind(Section, "RecoilBack", WallReach, new ConfigDescription("", new AcceptableValueRange<float>(0f, 40f)));
        recoilUp = config.Bind(Section, "RecoilUp", 20f, new ConfigDescription("", new AcceptableValueRange<float>(0f, 40f)));
        recoilGravity = config.Bind(Section, "RecoilGravity", 1.6f, new ConfigDescription("", new AcceptableValueRange<float>(0.5f, 5f)));
        landSeconds = config.Bind(Section, "LandSeconds", 0.417f, new ConfigDescription("", new AcceptableValueRange<float>(0.1f, 1.5f)));
        spinStep = config.Bind(Section, "SpinStep", 90f, new ConfigDescription("", new AcceptableValueRange<float>(0f, 180f)));
        spinRate = config.Bind(Section, "SpinPerSecond", 2400f, new ConfigDescription("", new AcceptableValueRange<float>(0f, 6000f)));

        // Qualified in full because inside this class the bare name Library means the string
        // constant above.
        BossKit.Core.Library.Ask(Library);
        Borrow.Ask<AudioClip>(Whoosh, "sfxstatic_assets_areaantareamemory");
        Borrow.Ask<AudioClip>(HeavyLand, HeavyLandFile);
    }

    /// <summary>
    /// Returns false, leaving the move off, when any ring clip, spliced clip or the crouch clip is
    /// missing. Otherwise it builds the hit box and the states, wires the transitions and registers
    /// cleanup for interrupts.
    /// </summary>
    protected override bool BuildStates(Kit k)
    {
        // The outer ring and the grinding ring come from the same library, each drawn against his
        // renderer. Their clips are cut from named effects.
        var ring = TkFx.FromLibrary(Library, k.Self.transform, 2, "Pogo Ring", k.Self.GetComponent<Renderer>());
        var inner = TkFx.FromLibrary(Library, k.Self.transform, 1, "Pogo Grind Ring", k.Self.GetComponent<Renderer>());
        var open = ring.Clip(RingOpen, 0, 1);
        var close = ring.Clip(RingOpen, 4, 4);
        var loop = Looped(ring.Clip(RingLoop, 0, 2));
        var grinding = Looped(inner.Clip(Grind, 0, 1));
        // Plays the ring's opening frames once and then loops the loop frames. When either part is
        // missing this is null, and Launch falls back to the opening alone.
        var opening = IntoLoop(open, loop);

        // Each splice counts as present only when it returns a clip. The five rise-related clips
        // are folded into risen with &=, so a single missing one disables the move.
        var tuckSpliced = Clips.Splice(k.Self, Tuck, 12f, true, new Clips.Segment { Drawings = [TuckDrawing], Fps = 12f }) != null;
        var cocked = Clips.Splice(k.Self, Cock, 12f, true, 4, new Clips.Segment { Drawings = CockDrawings, Fps = 12f, Holds = { [0] = 1, [1] = 2 } }) != null;
        var risen = Clips.Splice(k.Self, Rise, 12f, true, 4, new Clips.Segment { Drawings = RiseDrawings, Fps = 12f, Holds = { [0] = 3 } }) != null;
        risen &= Clips.Splice(k.Self, RiseCurl, 12f, true, 4, new Clips.Segment { Drawings = [RiseDrawings[0], TuckDrawing], Fps = 12f, Holds = { [0] = 3 } }) != null;
        risen &= Clips.Splice(k.Self, Stretch, 12f, true, new Clips.Segment { Drawings = [RiseDrawings[0]], Fps = 12f }) != null;
        risen &= Clips.Splice(k.Self, PullEvade, 12f, true, new Clips.Segment { Drawings = ["BH_evade0000"], Fps = 12f }) != null;
        risen &= Clips.Splice(k.Self, PullCoil, 12f, true, new Clips.Segment { Drawings = ["BH_air_antic0001"], Fps = 12f }) != null;
        var swung = Clips.Splice(k.Self, Swing, 18f, true, SwingDrawings.Length - 1, new Clips.Segment { Drawings = SwingDrawings, Fps = 18f }) != null;
        var fell = Clips.Splice(k.Self, "Pogo Fall", 12f, false, new Clips.Segment { Drawings = ["BH_jump0005", "BH_jump0006", "BH_jump0007"], Fps = 12f }) != null;
        var stopped = Clips.Splice(k.Self, "Pogo Stop", 12f, false, new Clips.Segment { Drawings = ["BH_antic0002", "BH_antic0001", "BH_antic0000"], Fps = 12f, Holds = { [0] = 3 } }) != null;
        if (!ring.Ready || !inner.Ready || open == null || close == null || loop == null || grinding == null ||
            !tuckSpliced || !cocked || !swung || !risen || !fell || !stopped ||
            k.Anim.GetClipByName(CrouchClip) == null)
        { BonemasterPlugin.Log.LogWarning("beast pogo: Hornet's crest library or his jump drawings are missing; the move is off"); return false; }
        // His vertical scale. It turns world sizes into local ones and scales his standing height.
        var size = Mathf.Abs(k.Self.transform.localScale.y);
        var slashAntic = k.Fsm.Fsm.GetState(TripleSlash.FirstState);
        // Voice table taken from an existing slash state's first random-voice action. The
        // null-conditional chain leaves it null if that state or action is absent.
        var yelp = slashAntic?.GetFirstActionOfType<AudioPlayRandomVoiceFromTable>()?.audioClipTable;
        var landDust = k.Child("Pt LandDust")?.GetComponent<ParticleSystem>();
        var impactBurst = Bones.Hers(k.Self, "Kick Slam");
        var impactDust = Bones.Hers(k.Self, "Pt Kick Slam");
        var drawn = k.Self.GetComponent<MeshRenderer>();
        var touch = k.Child("Body Damager");
        // hisSlash only decides whether the warning further down is logged.
        var ballHit = Bones.HerHitbox(k.Self, "BallSlash", "Pogo Ball Hit");
        bool hisSlash = ballHit != null;
        if (ballHit == null)
        {                                                                // the fallback: a copy of his own dive hit box
            var dive = k.Child("AirDiveStab Hit");
            if (dive is not null)
            {
                ballHit = GameObject.Instantiate(dive, dive.transform.parent);
                ballHit.name = "Pogo Ball Hit";
                ballHit.SetActive(false);
                // Removed at once, so the circle added below is the clone's only collider.
                foreach (var col in ballHit.GetComponents<Collider2D>()) GameObject.DestroyImmediate(col);
                var hit = ballHit.GetComponent<DamageHero>();
                if (hit is not null) hit.damageDealt = damage.Value;
            }
        }
        var struck = false;
        if (ballHit != null)
        {
            // The hit box sits at the ball's centre with unit local scale. This is why the radius
            // below is divided by the boss's scale.
            ballHit.transform.localPosition = TuckMiddle;
            ballHit.transform.localRotation = Quaternion.identity;
            ballHit.transform.localScale = Vector3.one;
            var col = ballHit.AddComponent<CircleCollider2D>();
            col.isTrigger = true;
            // Local radius that gives a BallRadius world radius when only the boss's own scale
            // applies. Example: 2.4 / 1.2 = 2.0.
            col.radius = ballRadius.Value / size;
            var hit = ballHit.GetComponent<DamageHero>();
            if (hit is not null)
            {
                // The hit listener only raises the struck flag. The spin's Update polls that flag
                // and sends STRUCK, and each spin entry clears it.
                hit.canClashTink = true;
                hit.OnDamagedHero ??= new UnityEvent();
                hit.OnDamagedHero.AddListener(() => struck = true);
            }
        }
        else BonemasterPlugin.Log.LogWarning("beast pogo: neither Karmelita's BallSlash nor his AirDiveStab Hit to hand; the ball has no hurt box of its own");
        if (!hisSlash) BonemasterPlugin.Log.LogWarning("beast pogo: Karmelita's BallSlash is not in the room; the ball takes its Damage in one");
        // Ring state shared by all the states. outerShown and innerShown are the current ring
        // animators. ringFrame is the last ring frame SpinFrame counted, with -1 meaning none
        // counted yet. chained counts the bounces made in this use of the move.
        tk2dSpriteAnimator outerShown = null, innerShown = null;
        var ringFrame = -1;
        var chained = 0;
        float spun = 0f, drop = 0f;
        // When there is no arena, these defaults give no side walls and a floor at 18.
        float left = -1e9f, right = 1e9f, floor = 18f;
        // Hand-integrated motion. at is his pivot during the rise, the hang and the recoil, and
        // middle is the ball's centre during the spin. Drop advances either of them with vel,
        // brake and drop.
        Vector2 at = Vector2.zero, vel = Vector2.zero, brake = Vector2.one, middle = Vector2.zero;
        // Pivot height above the floor when upright, and the ball centre's height at that moment.
        // Example: with scale 1, these are 2.36 and 2.36 − 0.594 = 1.766.
        var standing = 2.36f * size;
        var standingMiddle = standing + TuckMiddle.y * size;
        // Remembers the body's interpolation while it is kinematic, so Gravity(false) can put it
        // back.
        var smoothing = RigidbodyInterpolation2D.None;
        // Glide plan for the rise. across is the horizontal speed handed on to the hang, so the
        // drift continues the rise without a jerk.
        Vector2 from = Vector2.zero, to = Vector2.zero;
        var glided = 0f;
        var glideFor = 1f;
        var across = 0f;
        var launched = false;

        // Braking x by AnticBrake on entry and on every fixed step slows any run to a near stop.
        // Example: 0.85 over 12 steps leaves about 0.14 of the speed.
        var antic = k.New(Name, FirstState);                             // crouch on the floor, facing the hero
        antic.AddAction(new Do
        {
            What = "",
            Enter = () =>
            {
                k.FaceHero();
                k.Play(CrouchClip);
                // Uses the boss's large voice line when one is set, and otherwise the table
                // borrowed above.
                k.Say(k.Lines?.Large ?? yelp, 1f);
                chained = 0;
                if (k.Arena is { } arena)
                {
                    left = arena.InnerLeft + WallRoom;
                    right = arena.InnerRight - WallRoom;
                    floor = arena.Floor;
                }
                if (k.Body != null)
                    k.Body.linearVelocity = new Vector2(k.Body.linearVelocity.x * anticBrake.Value, k.Body.linearVelocity.y);
            },
            FixedUpdate = () =>
            {
                if (k.Body != null)
                    k.Body.linearVelocity = new Vector2(k.Body.linearVelocity.x * anticBrake.Value, k.Body.linearVelocity.y);
            },
        });
        antic.AddAction(Steps.After(() => anticSeconds.Value));

        // crossed marks a rise to the hero's far side, so the hang must turn him round. walled
        // marks a rise to a wall-hugging hero, so the spin skips the aim clamp.
        var crossed = false;
        var walled = false;
        // Take plans the glide. Each fixed step then moves him along it, and the state finishes
        // once the planned time has passed.
        var jump = k.New(Name, "Pogo Jump");                             // the rise to the hang
        jump.AddAction(new Do
        {
            What = "",
            Enter = Take,
            FixedUpdate = () => { Glided(); if (Arrived()) k.Fsm.SendEvent("FINISHED"); },
        });

        // Hang state. hung counts seconds; pulled and tucked mark that the shove has happened and
        // the tuck pose has been played. bounced means the hang was entered from a chained recoil,
        // aired that it was entered from the air start, and carried holds the body velocity from
        // that air start.
        var hung = 0f;
        var tilted = 0f;
        var pulled = false;
        var tucked = false;
        var bounced = false;
        var aired = false;
        var carried = Vector2.zero;
        var hanging = k.New(Name, "Pogo Hang");
        hanging.AddAction(new Do
        {
            What = "",
            Enter = () =>
            {
                // An air start keeps the body's velocity and brakes both axes by HangDrift. After
                // the rise, only x drifts on: with no vertical speed, a y brake of 1 and no
                // gravity, the height stays put.
                vel = aired ? carried : new Vector2(across, 0f);
                brake = aired ? new Vector2(hangDrift.Value, hangDrift.Value) : new Vector2(hangDrift.Value, 1f);
                aired = false;
                drop = 0f;
                hung = tilted = 0f;
                pulled = false;
                tucked = false;
                if (crossed) { k.FaceHero(); crossed = false; }
                // After a bounce the hang begins at PullStep()−1 steps, so the shove lands on the
                // first fixed step. Example: PullStep 5 starts hung at 4 steps, and the first
                // update reaches step 5. The bounce's own travel has replaced the drift.
                if (bounced) hung = (PullStep() - 1) * Time.fixedDeltaTime;
                bounced = false;
                // Non-pulling looks take their pose now. The hang sound plays now too, unless a
                // shove will play it later.
                if (!Pulling()) k.Play(look.Value == LookCurlFlip ? Tuck : Cock);
                if (!Pulling() || !Pulls()) HangSound();
            },
            FixedUpdate = () =>
            {
                hung += Time.fixedDeltaTime;
                // Counting steps from hung/dt with rounding keeps the step count exact, even
                // though the summed seconds drift in floating point.
                var step = Mathf.RoundToInt(hung / Time.fixedDeltaTime);
                // The shove happens once, on the PullStep-th step. Its velocity points away from
                // the hero, and from then on both axes are braked by PullBrake.
                if (!pulled && Pulls() && step >= PullStep())
                {                                                        // one shove away from the hero
                    pulled = true;
                    vel = new Vector2(-ToTheHero() * pullBack.Value, pullUp.Value);
                    brake = new Vector2(pullBrake.Value, pullBrake.Value);
                    if (Pulling()) { k.Play(look.Value == LookPullEvade ? PullEvade : look.Value == LookPullCoil ? PullCoil : Tuck); HangSound(); }
                }
                // Non-curled looks just move by Step, with the floor clamp. Curled looks move at
                // without the floor clamp, then tilt, then pin the ball centre.
                if (!Curled())
                {
                    Step();
                    HangStep(step);
                    return;
                }
                // at keeps the untilted pivot's path. mid is where the untilted ball centre would
                // be, and Pin places the tilted body so its ball centre stays there.
                at = Drop(at);
                at.x = Mathf.Clamp(at.x, left, right);
                float ramp;
                // The tilt follows the share of the shove's travel already covered:
                // (1−b^n)/(1−b^N). Example: b 0.78 and N 8 give 0.22/0.863 ≈ 0.25 after the first
                // step and 1 on the last. Before the shove the exponent is 0, so the ramp is 0.
                // Otherwise the ramp runs linearly from HangTiltFrom over HangTiltFor seconds.
                if (tiltWithPull.Value && Pulls())
                    ramp = Mathf.Clamp01((1f - Mathf.Pow(pullBrake.Value, pulled ? step - PullStep() + 1 : 0)) / (1f - Mathf.Pow(pullBrake.Value, PullSteps())));
                else ramp = Mathf.Clamp01((hung - tiltFrom.Value) / tiltFor.Value);
                // Snaps the ramp to whole steps, and the 1e-4 stops a value a hair under a step
                // from dropping a level. With one step, the tilt stays at 0 until the ramp
                // completes and then jumps to the full angle.
                if (tiltSteps.Value > 0) ramp = Mathf.Floor(ramp * tiltSteps.Value + 1e-4f) / tiltSteps.Value;
                var localScale = k.Self.transform.localScale;
                var mid = at + new Vector2(TuckMiddle.x * localScale.x, TuckMiddle.y * Mathf.Abs(localScale.y));
                tilted = hangTilt.Value * ramp;
                Spin(ToTheHero() * tilted);
                // The evade and wind-up looks hold their pull pose until the tilt is complete,
                // then tuck.
                if (!tucked && ramp >= 1f && (look.Value == LookPullEvade || look.Value == LookPullCoil))
                {
                    tucked = true;
                    k.Play(Tuck);
                }
                Set(Pin(mid));
                HangStep(step);
            },
        });

        // buzz is the sound started at launch. It follows the boss and is faded by StopBuzz.
        // stepped counts the spin's fixed steps, and aim scales its horizontal speeds.
        Sound.Playing buzz = null;
        var stepped = 0;
        var aim = 1f;
        var spin = k.New(Name, "Pogo Spin");                             // the nudge, then the launch as a spinning ball
        spin.AddAction(new Do
        {
            What = "",
            Enter = () =>
            {
                k.FaceHero();
                struck = false;
                launched = false;
                stepped = 0;
                // Curled looks begin the spin at the hang's tilt. Spin(ToTheHero·tilted) repeats
                // the hang's last rotation, so the body does not snap.
                spun = Curled() ? -tilted : 0f;
                Spin(-ToTheHero() * spun);
                // The ball's world centre after the rotation. From here on the motion moves this
                // point, not his pivot.
                middle = k.Self.transform.TransformPoint(TuckMiddle);
                // Aim is the distance to the hero divided by the predicted reach from this height
                // down to the standing ball height, held within 1±AimSlack. Example: reach 8,
                // distance 9 and slack 0.2 give 1.125; a distance of 12 gives 1.2.
                var reach = Reach(middle.y - (floor + standingMiddle));
                var far = (HeroSide() - middle.x) * ToTheHero();
                // A wall hang point was already set one Reach from the hero, so the aim stays 1.
                aim = walled ? 1f : Mathf.Clamp(far / reach, 1f - aimSlack.Value, 1f + aimSlack.Value);
                walled = false;
                // Speeds scale by the square root of HornetScale. The same Root() scales Reach, so
                // the prediction and the motion agree.
                vel = new Vector2(ToTheHero() * NudgeX * Root() * aim, NudgeY * Root());
                brake = new Vector2(1f, NudgeBrake());
                drop = 0f;
                k.Play(look.Value == LookSlash ? Swing : Tuck);
            },
            FixedUpdate = () =>
            {
                // Flip and curled looks spread FlipDegrees evenly over the nudge steps. Example:
                // 180° over 3 steps turns 60° per step.
                if (stepped < NudgeSteps() && (look.Value == LookFlip || Curled()))
                {
                    spun += flipDegrees.Value / NudgeSteps();
                    Spin(-ToTheHero() * spun);
                }
                // Same schedule as the loop in Reach: the nudge steps, then launch gravity for
                // LaunchSteps(), then PushGravity. Each step also follows Reach's order of brake,
                // then gravity, then move.
                if (stepped == NudgeSteps()) Launch();
                if (stepped == NudgeSteps() + LaunchSteps()) drop = PushGravity;
                stepped++;
                BallStep();
            },
            Update = () =>
            {
                // Runs per frame, but only after the launch.
                if (!launched) return;
                RatedSpin();
                FollowBuzz();
                // The hit is checked before the landing, so a hit on the landing frame still leads
                // to the hold.
                if (struck) { k.Fsm.SendEvent("STRUCK"); return; }
                // BallStep clamps the centre at the standing ball height, so reaching that height
                // means he is on the floor.
                if (middle.y <= floor + standingMiddle + 0.01f) { k.Fsm.SendEvent("LAND"); return; }
                // Once the opening ring has stopped playing, or none is shown, the plain loop
                // takes over and the frame counting restarts.
                if (outerShown == null || !outerShown.Playing)
                {
                    ShowRings(loop);
                    ringFrame = -1;
                }
            },
        });

        // The landing: the ball is put away, he stands at the ball's x, and the thuds, dust,
        // mirrored bursts and shake play.
        var slam = k.New(Name, "Pogo Slam");                             // the landing's impact
        slam.AddAction(new Do
        {
            What = "",
            Enter = () =>
            {
                StopBuzz();
                StandUp(true);
                var p = k.Self.transform.position;
                Picks.Play("pogo-land", p, 1f, Thud, ThudPitch * k.PitchScale, k.Self);
                Picks.Play("pogo-heavy-land", p, 1f, HeavyLand, k.PitchScale, k.Self);
                if (landDust != null) { landDust.Play(true); landDust.Emit(LandPuffs); }
                // One burst ahead of him and one behind, each ImpactBurstAhead×size out at floor
                // height, flipped by the ahead flag. The bursts sit just in front of him in z.
                foreach (var ahead in new[] { true, false })
                    Bones.Play(impactBurst, new Vector3(p.x + (ahead ? 1f : -1f) * ImpactBurstAhead * ImpactBurstSize, floor + ImpactBurstUp * ImpactBurstSize, p.z - 0.01f), ahead, ImpactBurstSize, 1f, 0, 1f, 0f, ImpactBurstLead);
                Bones.Play(impactDust, new Vector3(p.x, floor - ImpactDustDown * ImpactDustSize, p.z - 0.01f), k.FacingRight, ImpactDustSize, 2.5f, 0, 1f, 0f, 0f);
                Shake.Do("EnemyKillShake", k.Self);
            },
        });
        slam.AddAction(Steps.After(() => 0f));

        var land = k.New(Name, "Pogo Land");
        land.AddAction(new Do
        {
            What = "",
            Enter = () =>
            {
                // Holds him still. Any upward speed is cut, but falling is left alone, so the
                // dynamic body can settle under its restored gravity.
                if (k.Body != null) k.Body.linearVelocity = Vector2.zero;
                k.Play("Pogo Stop");
            },
            FixedUpdate = () =>
            {
                if (k.Body != null) k.Body.linearVelocity = new Vector2(0f, Mathf.Min(0f, k.Body.linearVelocity.y));
            },
        });
        land.AddAction(Steps.After(() => landSeconds.Value));

        // The ball stops on the hero and grinds. The outer ring uses the grind frames from its own
        // library when they exist, and otherwise keeps the loop.
        var multihit = k.New(Name, "Pogo Multihit");                     // the ball holds on the hero, grinding
        multihit.AddAction(new Do
        {
            What = "",
            Enter = () =>
            {
                vel = Vector2.zero;
                drop = 0f;
                ShowRings(Looped(ring.Clip(Grind, 0, 1)) ?? loop, grinding);
                ringFrame = -1;
                if (touch != null) touch.SetActive(true);
                Shake.Do("SmallShake", k.Self);
            },
            FixedUpdate = () =>
            {
                // Keeps the ball centre pinned to where it met the hero. The rotation comes from
                // ring frames, or from RatedSpin every frame.
                SpinFrame();
                Set(Pin(middle));
                FollowBuzz();
            },
            Update = RatedSpin,
        });
        multihit.AddAction(Steps.After(() => holdSeconds.Value));

        // Set when the spin ends in PARRIED. The recoil reads it, so a parried ball never chains,
        // and then clears it.
        var clashed = false;
        var parried = k.New(Name, "Pogo Clashed");
        parried.AddAction(new Do
        {
            What = "",
            Enter = () =>
            {
                clashed = true;
                k.Fsm.SendEvent("FINISHED");
            },
        });

        // chaining decides the recoil's mode. bounceSteps is the planned length of a bounce, and
        // bouncing counts its steps.
        var chaining = false;
        var bounceSteps = 0;
        var bouncing = 0;
        var recoil = k.New(Name, "Pogo Recoil");                         // knocked back, or bounced into another hang
        recoil.AddAction(new Do
        {
            What = "",
            Enter = () =>
            {
                StopBuzz();
                ShowRings(close);
                SetBall(false);
                Spin(0f);
                k.FaceHero();
                k.Play("Pogo Fall");
                // Places him so that the fall pose's FallMiddle sits on the ball's last centre,
                // with no jump between the ball and the body.
                at = middle - (Vector2)k.Self.transform.TransformVector(FallMiddle);
                at.x = Mathf.Clamp(at.x, left, right);
                k.Self.transform.position = new Vector3(at.x, at.y, k.Self.transform.position.z);
                if (k.Body != null) k.Body.position = at;
                // ChainOnHit caps the bounces within one use of the move, and 0 turns chaining
                // off.
                chaining = !clashed && chained < chainOnHit.Value;
                clashed = false;
                brake = Vector2.one;
                // A plain recoil: no brake, RecoilGravity times LaunchGravity as gravity, and a
                // push back and up. Step stops it at the floor.
                drop = recoilGravity.Value * LaunchGravity;
                vel = new Vector2(-ToTheHero() * recoilBack.Value, recoilUp.Value);
                if (!chaining) return;
                var dt = Time.fixedDeltaTime;
                var keep = bounceBrake.Value;
                var total = 0f;
                var speed = 1f;
                // A bounce instead: x is braked by BounceBrake, and BounceGravity scales the
                // gravity.
                drop = bounceGravity.Value * LaunchGravity;
                brake = new Vector2(keep, 1f);
                var pull = PullBy();
                // Target: one Reach from the hero on his own side, at RiseHeight above standing,
                // less the shove the next hang will add. The shove then leaves him where the spin
                // reaches the hero.
                var target = new Vector2(Mathf.Clamp(HeroSide() - ToTheHero() * (Reach(riseHeight.Value) - pull.x), left, right), floor + standing + riseHeight.Value - pull.y);
                // At least two fixed steps. Example: 0.6 s at 0.02 s steps gives 30.
                bounceSteps = Mathf.Max(2, Mathf.RoundToInt(bounceSeconds.Value / dt));
                // total is the sum of keep^i for i = 1…N, which is the braked x travel per unit of
                // starting speed per step.
                for (var i = 0; i < bounceSteps; i++) { speed *= keep; total += speed; }
                bouncing = 0;
                // Solves the starting velocity that lands exactly on the target after N steps. x:
                // dx = v·dt·total. y, unbraked under gravity g: dy = N·v·dt − g·dt²·N(N+1)/2. With
                // keep 1, total is simply N.
                vel = new Vector2((target.x - at.x) / (total * dt), (target.y - at.y + drop * dt * dt * bounceSteps * (bounceSteps + 1) / 2f) / (bounceSteps * dt));
            },
            FixedUpdate = () =>
            {
                Step();
                if (chaining)
                {
                    // After exactly bounceSteps steps: count the chain, mark the hang as bounced
                    // and send CHAIN.
                    if (++bouncing < bounceSteps) return;
                    chained++;
                    bounced = true;
                    k.Fsm.SendEvent("CHAIN");
                    return;
                }
                // Lands only when moving down or level and at standing height, so he never lands
                // on the way up.
                if (vel.y > 0f || at.y > floor + standing + 0.01f) return;
                StandUp(false);
                Picks.Play("pogo-soft-land", k.Self.transform.position, SoftLandVolume, Thud, k.PitchScale, k.Self);
                k.Fsm.SendEvent("LAND");
            },
        });

        // Begun in the air: bounds, the body's current velocity and kinematic control are set up,
        // then the state goes straight to the hang.
        var air = k.New(Name, AirFirst);                                 // begun in the air: straight into the hang
        air.AddAction(new Do
        {
            What = "",
            Enter = () =>
            {
                k.FaceHero();
                chained = 0;
                walled = false;
                if (k.Arena is { } arena)
                {
                    left = arena.InnerLeft + WallRoom;
                    right = arena.InnerRight - WallRoom;
                    floor = arena.Floor;
                }
                // Read before Gravity(true) zeroes the body's velocity.
                carried = k.Body != null ? k.Body.linearVelocity : Vector2.zero;
                Gravity(true);
                at = k.Body != null ? k.Body.position : (Vector2)k.Self.transform.position;
                aired = true;
                k.Fsm.SendEvent("FINISHED");
            },
        });

        // Crouch → jump → hang → spin. The spin ends in a slam then a land, in a hold then a
        // recoil, or in a parry then a recoil. A recoil ends in a land or chains back to the hang,
        // and the land ends the move.
        antic.AddTransition("FINISHED", jump.Name);
        jump.AddTransition("FINISHED", hanging.Name);
        air.AddTransition("FINISHED", hanging.Name);
        hanging.AddTransition("FINISHED", spin.Name);
        spin.AddTransition("STRUCK", multihit.Name);
        spin.AddTransition("MULTI HIT CONNECT", multihit.Name);
        spin.AddTransition("PARRIED", parried.Name);
        parried.AddTransition("FINISHED", recoil.Name);
        spin.AddTransition("LAND", slam.Name);
        slam.AddTransition("FINISHED", land.Name);
        multihit.AddTransition("FINISHED", recoil.Name);
        recoil.AddTransition("LAND", land.Name);
        recoil.AddTransition("CHAIN", hanging.Name);
        land.AddTransition("FINISHED", k.MoveEnd.Name);
        k.MarkBegin(Name, FirstState, false);
        k.MarkBegin(Name, AirFirst, false);
        // An interrupt anywhere in the move stops the buzz, hides the rings and ball, sets him
        // upright and makes the body dynamic again.
        k.OnInterrupt(() => { StopBuzz(); ShowTuck(); });
        return true;

        // Switches between the ball's hit box and his body damager.
        void SetBall(bool on)
        {                                                                // the ball's hurt box and his body's never on at once
            if (touch != null) touch.SetActive(!on);
            if (ballHit != null) ballHit.SetActive(on);
        }
        void ShowRings(tk2dSpriteAnimationClip outerClip, tk2dSpriteAnimationClip innerClip = null)
        {
            // Plays a clip on a ring, reusing that ring's previous animator. The ring sits at the
            // ball centre, slightly in front of him, tinted bone and sorted just above his
            // renderer. The inner ring is mirrored by a negative x scale.
            tk2dSpriteAnimator Ring(TkFx fx, tk2dSpriteAnimationClip clip, float scale, bool against, int above, tk2dSpriteAnimator was)
            {
                var shown = fx.Play(clip, k.Self.transform.position, Vector2.one, false, 0f, was);
                if (shown == null) return null;
                shown.transform.localPosition = new Vector3(TuckMiddle.x, TuckMiddle.y, -0.01f);
                shown.transform.localRotation = Quaternion.identity;
                // Dividing by his scale gives a world scale of RingScale or GrindScale, since the
                // ring's position and size end up tied to his transform.
                shown.transform.localScale = new Vector3((against ? -1f : 1f) * scale / size, scale / size, 1f);
                if (shown.Sprite != null) shown.Sprite.color = Bone;
                if (shown.GetComponent<MeshRenderer>() is { } r && drawn != null) r.sortingOrder = drawn.sortingOrder + above;
                // Keeps the ring sprite's visual centre on the ball centre, whatever its pivot.
                var pinned = shown.GetComponent<Centred>() ?? shown.gameObject.AddComponent<Centred>();
                pinned.On = k.Self.transform;
                pinned.At = TuckMiddle;
                return shown;
            }
            outerShown = Ring(ring, outerClip, RingScale, against: false, 2, outerShown);
            if (innerClip != null)
            {
                innerShown = Ring(inner, innerClip, GrindScale, against: true, 1, innerShown);
            }
            else if (innerShown != null)
            {
                innerShown.gameObject.SetActive(false);
                innerShown = null;
            }
        }
        void Spin(float z)
        {
            // Sets both the body and the transform, so physics and the drawn sprite agree between
            // steps. The rings are then reset to no world rotation, so they never turn with him.
            if (k.Body != null) k.Body.rotation = z;
            k.Self.transform.rotation = Quaternion.Euler(0f, 0f, z);
            foreach (var pic in new tk2dSpriteAnimator[] { outerShown, innerShown })
                if (pic != null) pic.transform.rotation = Quaternion.identity;
        }
        float ToTheHero() => k.FacingRight ? 1f : -1f;
        // The pivot position that puts his rotated and scaled TuckMiddle on mid.
        Vector2 Pin(Vector2 mid) => mid - (Vector2)k.Self.transform.TransformVector(TuckMiddle);
        void Set(Vector2 p)
        {
            p.x = Mathf.Clamp(p.x, left, right);
            // MovePosition carries the kinematic body there during the physics step. Only x is
            // clamped; each caller handles the floor.
            if (k.Body != null) k.Body.MovePosition(p);
            else k.Self.transform.position = new Vector3(p.x, p.y, k.Self.transform.position.z);
        }
        void Gravity(bool on)
        {                                                                // kinematic while moved by hand, back to dynamic after
            if (k.Body == null) return;
            k.Body.linearVelocity = Vector2.zero;
            // The interpolation is stored only when leaving a non-kinematic body. A second
            // Gravity(true) therefore cannot overwrite the saved value with None.
            if (on && k.Body.bodyType != RigidbodyType2D.Kinematic) smoothing = k.Body.interpolation;
            k.Body.bodyType = on ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
            k.Body.interpolation = on ? RigidbodyInterpolation2D.None : smoothing;
            if (!on) k.Body.gravityScale = BeastPogo.Gravity;
        }
        // Brakes, then applies gravity, then moves. Example: vel (10, 5), brake (1, 0.9) and drop
        // 0 become (10, 4.5), and p moves by that times dt.
        Vector2 Drop(Vector2 p)                                          // one fixed step of braked, falling motion
        {
            vel = new Vector2(vel.x * brake.x, vel.y * brake.y - drop * Time.fixedDeltaTime);
            return p + vel * Time.fixedDeltaTime;
        }
        void Step()
        {
            at = Drop(at);
            at.x = Mathf.Clamp(at.x, left, right);
            // Keeps his pivot at or above the standing height.
            at.y = Mathf.Max(at.y, floor + standing);
            Set(at);
        }
        void Glide(Vector2 end, float seconds)
        {
            from = at;
            end = new Vector2(Mathf.Clamp(end.x, left, right), Mathf.Max(end.y, floor + standing));
            // The glide time is rounded to whole fixed steps, with at least two.
            glideFor = Mathf.Max(2f, Mathf.Round(seconds / Time.fixedDeltaTime)) * Time.fixedDeltaTime;
            // the hang's drift carries him on afterwards, so the glide stops short of it
            var driftHops = Pulls() ? PullStep() - 1 : HangSteps();
            var total = 0f; var speed = 1f;
            for (var i = 0; i < driftHops; i++) { speed *= hangDrift.Value; total += speed; }
            // Chooses one horizontal speed so that the glide plus the hang's later drift cover the
            // whole distance. Example: dx 6, a 0.2 s glide and 4 drift steps at 0.825 (sum 2.53)
            // give across ≈ 23.9. The glide covers 4.8 and the drift the remaining 1.2.
            across = (end.x - from.x) / (glideFor + total * Time.fixedDeltaTime);
            to = new Vector2(from.x + across * glideFor, end.y);
            glided = 0f;
        }
        void Glided()
        {
            glided += Time.fixedDeltaTime;
            var t = Mathf.Min(1f, glided / glideFor);
            // t(2−t) has zero slope at t = 1, so the rise arrives at the hang with no vertical
            // speed, like a ballistic top.
            at = new Vector2(Mathf.LerpUnclamped(from.x, to.x, t), Mathf.LerpUnclamped(from.y, to.y, t * (2f - t)));   // straight across, easing out vertically
            Set(at);
        }
        // The half-step tolerance absorbs rounding in the summed step times.
        bool Arrived() => glided >= glideFor - 0.5f * Time.fixedDeltaTime;
        void BallStep()
        {
            middle = Drop(middle);
            middle.x = Mathf.Clamp(middle.x, left, right);
            // The floor clamp here sets up the LAND check in the spin's Update.
            middle.y = Mathf.Max(middle.y, floor + standingMiddle);
            SpinFrame();
            Set(Pin(middle));
        }
        void SpinFrame()
        {                                                                // steps the spin with the ring's frames when no rate is set
            // When SpinPerSecond is 0, each new outer ring frame adds SpinStep degrees. The first
            // frame seen is only recorded.
            if (!launched || spinRate.Value > 0f || outerShown == null || outerShown.CurrentFrame == ringFrame) return;
            // Before the launch, the flip turns him in the spin's FixedUpdate; here ringFrame is
            // -1 until the first ring frame is recorded.
            if (ringFrame >= 0) { spun += spinStep.Value; Spin(-ToTheHero() * spun); }
            ringFrame = outerShown.CurrentFrame;
        }
        void RatedSpin()
        {
            if (!launched || spinRate.Value <= 0f) return;
            spun += spinRate.Value * Time.deltaTime;
            Spin(-ToTheHero() * spun);
            var pinned = Pin(middle);
            // Re-pins him every frame, so the ball centre stays put while the rotation changes
            // between physics steps.
            k.Self.transform.position = new Vector3(pinned.x, pinned.y, k.Self.transform.position.z);
        }
        void ShowTuck()
        {
            ring.Quiet();
            inner.Quiet();
            outerShown = innerShown = null;
            SetBall(false);
            Spin(0f);
            Gravity(false);
        }
        void StandUp(bool fromBall)
        {                                                                // the ball away, him upright on the floor
            ring.Quiet();
            inner.Quiet();
            outerShown = innerShown = null;
            SetBall(false);
            Spin(0f);
            var p = k.Self.transform.position;
            // Coming out of the ball, he stands under the ball's centre rather than at his tilted
            // pivot.
            if (fromBall) p.x = Mathf.Clamp(Pin(middle).x, left, right);
            p.y = floor + standing + 0.02f;
            k.Self.transform.position = p;
            if (k.Body != null) k.Body.position = p;
            Gravity(false);
        }
        // With no hero, his own x is used, which makes the aim distance zero.
        float HeroSide() => HeroController.instance != null ? HeroController.instance.transform.position.x : k.Self.transform.position.x;
        void Take()
        {
            Gravity(true);
            at = k.Body != null ? k.Body.position : (Vector2)k.Self.transform.position;
            vel = Vector2.zero;
            var hang = Vector2.zero;
            // The wall rise is used only when the hero is on a wall and a hang point is found.
            walled = k.HeroOnWall && WallHang(k, out hang);
            if (walled)                                                  // straight up toward the hero on the wall
            {
                var above = PullBy();
                // The glide rises just enough that the shove's upward travel finishes at the hang
                // height, and never less than LaunchSeconds.
                var lift = Mathf.Max(LaunchSeconds, hang.y - at.y - above.y);
                var side = HeroSide() >= hang.x ? 1f : -1f;
                Glide(new Vector2(hang.x + side * above.x, at.y + lift), Mathf.Sqrt(2f * lift / riseGravity.Value));
                k.Play(Pulling() ? Stretch : look.Value == LookCurlFlip ? RiseCurl : Rise);
                Picks.Play("pogo-jump", k.Self.transform.position, 0.8f, "bone_hunter_jump", k.PitchScale, k.Self);
                if (landDust != null) { landDust.Play(true); landDust.Emit(6); }
                return;
            }
            var reach = Reach(riseHeight.Value);
            var heroX = HeroSide();
            // A point one Reach from the hero on the given side, held within RiseMost of his start
            // and inside the arena.
            float Way(float way) => Mathf.Clamp(Mathf.Clamp(heroX - way * reach, at.x - riseMost.Value, at.x + riseMost.Value), left, right);
            var over = Way(ToTheHero());
            var around = Way(-ToTheHero());
            // He crosses only when his own side, once clamped, falls short of Reach·(1−AimSlack)
            // and the far side gets farther. Example: with a wall 2 to his left, the hero 3 to his
            // right and reach 8, his own side gives 5 < 6.4. The far side clamps at 10, which is 7
            // away.
            crossed = Mathf.Abs(over - heroX) < reach * (1f - aimSlack.Value) && Mathf.Abs(around - heroX) > Mathf.Abs(over - heroX);
            var headFor = crossed ? around : over;                       // the other side when his own side can't reach the hero
            var pull = PullBy();
            var rise = Mathf.Max(LaunchSeconds, riseHeight.Value - pull.y);
            // The glide overshoots toward the hero by the shove's back travel, so the shove away
            // brings him back to the chosen point.
            var towardHero = heroX >= headFor ? 1f : -1f;
            Glide(new Vector2(headFor + towardHero * pull.x, at.y + rise), Mathf.Sqrt(2f * rise / riseGravity.Value));
            k.Play(Pulling() ? Stretch : look.Value == LookCurlFlip ? RiseCurl : Rise);
            Picks.Play("pogo-jump", k.Self.transform.position, 0.8f, "bone_hunter_jump", k.PitchScale, k.Self);
            if (landDust != null) { landDust.Play(true); landDust.Emit(6); }
        }
        // Ends the hang after HangSteps() fixed steps. A bounced hang has its head start counted
        // here.
        void HangStep(int step)
        {
            if (step >= HangSteps()) k.Fsm.SendEvent("FINISHED");
        }
        void HangSound()
        {
            Picks.Play("pogo-hang", k.Self.transform.position, 0.7f, "bone_hunter_throw_sword_antic", 0.9f * k.PitchScale, k.Self);
        }
        void FollowBuzz()
        {
            if (buzz?.Player != null) buzz.Player.transform.position = k.Self.transform.position;
        }
        void StopBuzz()
        {
            buzz?.FadeOut(BuzzFade);
            buzz = null;
        }
        void Launch()
        {                                                                // the ball goes: rings on, hurt box on, the whoosh and the buzz
            // Velocity, gravity, rings, the hit box and the sounds all change on the same step, so
            // the hit box is live from the first launched step.
            launched = true;
            vel = new Vector2(ToTheHero() * LaunchX * Root() * aim, 0f);
            brake = Vector2.one;
            drop = LaunchGravity;
            k.Play(Tuck);
            ShowRings(opening ?? open);
            ringFrame = -1;
            SetBall(true);
            Picks.Play("pogo-whoosh", k.Self.transform.position, 1f, Whoosh, 1f, k.Self);
            StopBuzz();
            buzz = Picks.Start(Buzz, k.Self.transform.position, 1f, null, 1f, 0f);
        }
    }

    /// <summary>
    /// Square root of HornetScale. It scales the ball speeds and the launch time, and through
    /// NudgeBrake it softens the nudge's vertical brake. Example: 1.15 gives 1.072 and a brake of
    /// about 0.906 instead of 0.9.
    /// </summary>
    private float Root() => Mathf.Sqrt(hornetScale.Value);
    /// <summary>
    /// At least one step each, so the nudge and the launch never vanish at any setting.
    /// </summary>
    private int NudgeSteps() => Mathf.Max(1, Mathf.RoundToInt(swingSeconds.Value / Time.fixedDeltaTime));
    private int LaunchSteps() => Mathf.Max(1, Mathf.RoundToInt(LaunchSeconds * Root() / Time.fixedDeltaTime));
    private float NudgeBrake() => Mathf.Pow(NudgeBrakeY, 1f / Root());

    /// <summary>How far across the nudge and the launch carry him before he has fallen the given height.</summary>
    private float Reach(float height)
    {
        var root = Root();
        var dt = Time.fixedDeltaTime;
        var across = 0f;
        var above = height;
        var speedX = NudgeX * root;
        var speedY = NudgeY * root;
        var nudge = NudgeSteps();
        var launch = LaunchSteps();
        // Simulates the ball's steps until it has fallen the given height, with at most 1000
        // steps. A height of zero or below returns 0.
        for (var i = 0; above > 0f && i < 1000; i++)
        {
            if (i == nudge)
            {
                speedX = LaunchX * root;
                speedY = 0f;
            }
            // During the nudge the vertical speed is braked and has no gravity. At the launch step
            // it resets to 0, then falls under launch gravity and later push gravity, as the
            // spin's FixedUpdate does.
            speedY = (i < nudge ? speedY * NudgeBrake() : speedY) - (i < nudge ? 0f : i < nudge + launch ? LaunchGravity : PushGravity) * dt;
            across += speedX * dt;
            above += speedY * dt;
        }
        return across;
    }

    private bool WallHang(Kit k, out Vector2 hang)
    {
        hang = Vector2.zero;
        // Reports no hang when the move is off, there is no arena or there is no hero.
        if (!Enabled || k.Arena is not { } arena || HeroController.instance == null) return false;
        var size = Mathf.Abs(k.Self.transform.localScale.y);
        var ownX = k.Self.transform.position.x;
        var hero = HeroController.instance.transform.position;
        var innerLeft = arena.InnerLeft + WallRoom;
        var innerRight = arena.InnerRight - WallRoom;
        var floor = hero.y - HeroMiddleBelow;
        // A NaN roof means none is known, so only the height above the hero applies.
        var apex = float.IsNaN(arena.Roof) ? floor + WallOver : Mathf.Min(floor + WallOver, arena.Roof - WallUnderRoof);
        var heroX = Mathf.Clamp(hero.x, innerLeft, innerRight);
        // The hang goes to the side of the hero facing the arena's middle, one Reach away for the
        // small drop from the hang to the hero.
        var sign = hero.x >= (arena.InnerLeft + arena.InnerRight) / 2f ? 1f : -1f;
        var x = Mathf.Clamp(heroX - sign * Reach(Mathf.Max(LaunchSeconds, apex - floor)), innerLeft, innerRight);
        // A pivot height that puts the ball centre at the hang height.
        hang = new Vector2(x, apex - TuckMiddle.y * size);
        // Usable only when the hang point is within WallReach of his own x.
        return Mathf.Abs(x - ownX) <= WallReach;
    }

    private bool Pulls() => pullBack.Value > 0f || pullUp.Value > 0f;
    private int HangSteps() => Mathf.Max(1, Mathf.RoundToInt(hangSeconds.Value / Time.fixedDeltaTime));
    /// <summary>
    /// The step of the shove, PullLead seconds before the hang ends, clamped to 1…HangSteps.
    /// Example: 0.24 s and 0.14 s at 0.02 s steps give HangSteps 12, PullStep 5 and PullSteps 8.
    /// </summary>
    private int PullStep() => Mathf.Clamp(Mathf.CeilToInt((hangSeconds.Value - pullLead.Value) / Time.fixedDeltaTime - 0.001f), 1, HangSteps());
    private int PullSteps() => HangSteps() - PullStep() + 1;

    private Vector2 PullBy()
    {
        var total = 0f; var speed = 1f;
        // The shove's travel: each step brakes first and then moves, as Drop does. Example: 14
        // back, brake 0.78 and 8 steps give a sum of about 3.06, so about 0.86 units back.
        for (var i = 0; i < PullSteps(); i++) { speed *= pullBrake.Value; total += speed; }
        return new Vector2(pullBack.Value, pullUp.Value) * (total * Time.fixedDeltaTime);
    }

    private Vector2 DriftBy(Vector2 speed)
    {
        // The drift before the shove, or over the whole hang when there is no shove, with both
        // axes braked by HangDrift as in an air-started hang.
        var drifts = Pulls() ? PullStep() - 1 : HangSteps();
        var total = 0f; var share = 1f;
        for (var i = 0; i < drifts; i++) { share *= hangDrift.Value; total += share; }
        return speed * (total * Time.fixedDeltaTime);
    }

    public bool Reaches(Kit k)
    {
        if (!Enabled || k.Arena is not { } arena || HeroController.instance == null) return false;
        var size = Mathf.Abs(k.Self.transform.localScale.y);
        Vector2 centre = k.Self.transform.position +
                        new Vector3(TuckMiddle.x * k.Self.transform.localScale.x, TuckMiddle.y * size, 0f);
        var hero = HeroController.instance.transform.position.x;
        var facing = Mathf.Sign(hero - centre.x);
        // Predicts, from the current body velocity, whether an air start would put the ball on the
        // hero.
        var drift = DriftBy(k.Body != null ? k.Body.linearVelocity : Vector2.zero);
        var pull = PullBy();
        // measured from where the drift and the shove leave him
        var centreEnd = centre + drift + new Vector2(-facing * pull.x, pull.y);
        // The ball centre must end at least 1 unit above its standing height.
        var above = centreEnd.y - (arena.Floor + (2.36f + TuckMiddle.y) * size);
        if (above < 1f) return false;
        var reach = Reach(above);
        var far = (hero - centreEnd.x) * facing;
        // Uses the same window as the spin's aim clamp, so a true result means the aim needs no
        // clamping.
        return far >= reach * (1f - aimSlack.Value) && far <= reach * (1f + aimSlack.Value);
    }

    private static tk2dSpriteAnimationClip IntoLoop(tk2dSpriteAnimationClip open, tk2dSpriteAnimationClip loop)
    {
        // Builds one clip of the opening frames followed by the loop frames. LoopSection plays the
        // opening once and then repeats from loopStart, all at the loop's frame rate.
        if (open == null || loop == null) return null;
        var frames = new tk2dSpriteAnimationFrame[open.frames.Length + loop.frames.Length];
        open.frames.CopyTo(frames, 0);
        loop.frames.CopyTo(frames, open.frames.Length);
        return new tk2dSpriteAnimationClip
        {
            name = open.name + " (into loop)",
            fps = loop.fps,
            frames = frames,
            wrapMode = tk2dSpriteAnimationClip.WrapMode.LoopSection,
            loopStart = open.frames.Length,
        };
    }

    private static tk2dSpriteAnimationClip Looped(tk2dSpriteAnimationClip clip)
    {
        if (clip == null) return null;
        // Shares the source clip's frame array and changes only the wrap mode.
        return new tk2dSpriteAnimationClip
        {
            name = clip.name + " (loop)",
            fps = clip.fps,
            frames = clip.frames,
            wrapMode = tk2dSpriteAnimationClip.WrapMode.Loop,
        };
    }

    /// <summary>Keeps a ring's sprite centred on a point of the holder, whatever the sprite's own pivot.</summary>
    private sealed class Centred : MonoBehaviour
    {
        public Transform On;
        public Vector3 At;
        private tk2dBaseSprite sprite;

        /// <summary>
        /// Runs after the animators have updated, so the sprite definition is the frame about to be
        /// drawn. It subtracts that frame's bounds centre, in the ring's own scaled and flipped
        /// space, from the holder's point. The ring's z is left as it was.
        /// </summary>
        private void LateUpdate()
        {
            if (On == null) return;
            if (sprite == null) sprite = GetComponent<tk2dBaseSprite>();
            if (sprite == null || sprite.GetCurrentSpriteDef() is not { } def) return;
            var centre = def.GetBounds().center;
            var p = On.TransformPoint(At) - transform.TransformVector(new Vector3(centre.x, centre.y, 0f));
            transform.position = new Vector3(p.x, p.y, transform.position.z);
        }
    }
}
