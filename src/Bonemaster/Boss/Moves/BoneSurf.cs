/*
 * Builds the bone-surf attack as four chained FSM states: the antic raises a harmless leaning
 * bone, hops him onto its tip and sets him down tilted with it; the ride arms and pushes the bone
 * while it carries him; the drop straightens him, zeroes his gravity and leaves the bone to break
 * later; the wind-up brakes his drift, locks the dive aim and hands over to Air Dive. All states
 * share one set of captured locals (the bone, its axis, tip point and slide, and the hop, land and
 * lock flags), which AnticEnter and WindEnter reset on each use. The bone's Set event ends the
 * ride early, a missing bone or body sends him to Jump Fall, and an interrupt straightens him,
 * breaks the bone and restores his gravity.
 */
using BepInEx.Configuration;
using BossKit.Core;
using BossKit.Fight;
using BossKit.World;
using Silksong.FsmUtil;
using UnityEngine;

namespace Bonemaster.Boss.Moves;

/// <summary>He hops onto a leaning bone raised beside him, rides it as it slides and shoots out, lets go and leaves it standing in the floor, then winds up and dives.</summary>
/// <remarks>The dive's wind-up is played inside this move, so it hands over straight to the Air Dive state once the wind-up has run.</remarks>
internal sealed class BoneSurf : Move
{
    private const string Hop = "Surf Hop";
    private const string Stance = "Surf Stance";
    private const string Wind = "ADash Antic";
    private const string WindCut = "ADash Antic Cut";
    /// <summary>
    /// Lowest allowed PokeOut, and the spec's StandAt and RiseFrom for the surf bone.
    /// </summary>
    private const float BoneStandAt = 0.3f;
    /// <summary>His crouch on the bone, the drawing of the stance clip.</summary>
    private const string StanceDrawing = "BH_jump0000";
    /// <summary>The foot's offset ahead of his pivot, in unscaled local x.</summary>
    private const float FootAhead = 0.171f;
    /// <summary>The foot's offset below his pivot, in unscaled local y.</summary>
    private const float FootBelow = 2.192f;
    private static readonly Vector2 LandChipsSize = new(0.8f, 0.5f);
    private static readonly Vector2 PokeChipsSize = new(1.1f, 0.5f);
    /// <summary>Degrees taken off his tilt on the bone, beyond the bone's own lean.</summary>
    private const float FeetSlope = 31.4f;
    /// <summary>
    /// This is 1/12 s, one frame of the 12-fps hop clip, so the hop starts as the clip reaches its
    /// second drawing.
    /// </summary>
    private const float HopAt = 0.083333336f;
    /// <summary>
    /// How long the bone takes to slide its full slide distance when he hops.
    /// </summary>
    private const float PokeSeconds = 0.12f;
    private const float LandChipsCover = 0.4f;
    private const float LandChipsOut = 5f;
    private const float LandChipsUp = 4f;
    private const int PokeRocks = 12;
    private const int ShootRocks = 7;
    private const float PokeChipsCover = 0.7f;
    private const float PokeChipsOut = 6f;
    private const float PokeChipsUp = 10f;
    private const float PokeDust = 0.15f;
    private const float PokeDustDensity = 2f;
    /// <summary>
    /// Also added to SetAfter to give the ride its fallback length.
    /// </summary>
    private const float PokeDustLead = 0.2f;

    private ConfigEntry<float> windUp;
    /// <summary>
    /// The ranges bound in BindMore keep every value in range, and the range on lean (15° to 70°)
    /// is what keeps axis.y at or above cos 70° ≈ 0.342.
    /// </summary>
    private ConfigEntry<float> poke, size, lean, hopHeight, grow, growBrake, setAfter, windBrake, stands;
    private ConfigEntry<int> damage;

    public override string Name => "Bone Surf";
    protected override string Section => "Move: Bone Surf";
    public override string Event => "SURF";
    public override string First => "Surf Antic";
    protected override string DefaultWeights => "1, 1";
    protected override Ranges In => Ranges.All;

    /// <summary>
    /// Stops the brain from choosing this move twice in a row.
    /// </summary>
    protected override int MaxInARow => 1;

    protected override void BindMore(ConfigFile config)
    {
        windUp = config.Bind(Section, "WindUpSeconds", 0.5f, new ConfigDescription(string.Empty, new AcceptableValueRange<float>(0.5f, 1.5f)));
        // The lower bound is BoneStandAt, so the bone is never asked to poke out less than it
        // already stands.
        poke = config.Bind(Section, "PokeOut", 1.1f, new ConfigDescription(string.Empty, new AcceptableValueRange<float>(BoneStandAt, 2f)));
        size = config.Bind(Section, "BoneScale", 2f, new ConfigDescription(string.Empty, new AcceptableValueRange<float>(1.2f, 3f)));
        lean = config.Bind(Section, "BoneLean", 40f, new ConfigDescription(string.Empty, new AcceptableValueRange<float>(15f, 70f)));
        hopHeight = config.Bind(Section, "HopHeight", 1.4f, new ConfigDescription(string.Empty, new AcceptableValueRange<float>(0.5f, 3f)));
        grow = config.Bind(Section, "GrowSpeed", 80f, new ConfigDescription(string.Empty, new AcceptableValueRange<float>(20f, 110f)));
        growBrake = config.Bind(Section, "GrowBrake", 0.825f, new ConfigDescription(string.Empty, new AcceptableValueRange<float>(0.7f, 0.95f)));
        setAfter = config.Bind(Section, "SetAfter", 0.14f, new ConfigDescription(string.Empty, new AcceptableValueRange<float>(0.04f, 0.4f)));
        windBrake = config.Bind(Section, "WindBrake", 0.9f, new ConfigDescription(string.Empty, new AcceptableValueRange<float>(0.6f, 0.98f)));
        stands = config.Bind(Section, "BoneStands", 0.4f, new ConfigDescription(string.Empty, new AcceptableValueRange<float>(0.1f, 1.5f)));
        damage = config.Bind(Section, "Damage", 2, new ConfigDescription(string.Empty, new AcceptableValueRange<int>(1, 3)));
    }

    protected override bool BuildStates(Kit k)
    {
        // His hop and crouch are spliced from his own drawings; the wind-up is the dive's clip, its cut variant where he has one.
        var hop = new Clips.Segment { Drawings = new[] { "BH_antic0000", StanceDrawing }, Fps = 12 };
        // The non-short-circuit & makes both splices run even when the first one fails.
        var live = Clips.Splice(k.Self, Hop, 12, false, hop) != null
            & Clips.Splice(k.Self, Stance, 12, true, new Clips.Segment { Drawings = new[] { StanceDrawing }, Fps = 12 }) != null;
        // The cut variant wins when both clips exist.
        tk2dSpriteAnimationClip wind = k.Anim.GetClipByName(WindCut) ?? k.Anim.GetClipByName(Wind);
        if (!live || wind == null)
        {
            BonemasterPlugin.Log.LogWarning("bone surf: his crouch, jump or dive wind-up drawings are missing; the move is off");
            return false;
        }
        // Length of the wind-up clip in seconds, and the wind state's duration; for example, 12
        // frames at 24 fps gives 0.5 s.
        float windFor = wind.frames.Length / wind.fps;

        SharpDrawing.Prepare(Bones.Drawings, size.Value, size.Value);
        var streak = k.Child("ADash Effect");
        var landChips = Bones.Chips(k.Self);
        var pokeChips = Bones.Chips(k.Self);
        var rocks = Bones.Hers(k.Self, "Pt Grind/Pt SlamRock (1)");
        var mark = Bones.MarkDust(k.Self);
        // These locals belong to the closures below and persist between uses of the move, so every
        // state that reads them depends on the antic having set them first.
        Prop bone = null;
        Vector3 axis = Vector3.up;
        Vector2 point = Vector2.zero;
        float slide = 0f;
        float since = 0f;
        float windAge = 0f;
        bool hopped, landed, locked;
        hopped = landed = locked = false;

        var antic = k.New(Name, First);
        antic.AddAction(new Do { What = "", Enter = AnticEnter, Update = AnticUpdate });
        antic.AddAction(Steps.After(AnticSeconds));

        var ride = k.New(Name, "Surf Ride");
        ride.AddAction(new Do { What = "", Enter = RideEnter });
        ride.AddAction(Steps.After(RideSeconds));

        var drop = k.New(Name, "Surf Off");
        drop.AddAction(new Do { What = "", Enter = OffEnter });

        var windState = k.New(Name, "Surf Wind");
        windState.AddAction(new Do { What = "", Enter = WindEnter, FixedUpdate = WindFixedUpdate });
        windState.AddAction(Steps.After(WindSeconds));

        // SET comes from the bone's own Set event and can end the ride before its timer does. NO
        // BONE sends him to the ordinary Jump Fall.
        antic.AddTransition("FINISHED", ride.Name);
        ride.AddTransition("SET", drop.Name);
        ride.AddTransition("FINISHED", drop.Name);
        ride.AddTransition("NO BONE", "Jump Fall");
        drop.AddTransition("FINISHED", windState.Name);
        windState.AddTransition("FINISHED", "Air Dive");

        // Where he has a pogo reaction, a second route runs from the ride's end into the wind-up.
        if (k.Fsm.Fsm.GetState(BeastPogo.AirFirst) != null)
        {
            Route.After(k, Name, "Surf Down?", drop.Name, new[] { "FINISHED" })
                .When("POGO", BeastPogo.AirFirst, PogoReaches, "")
                .Continue(windState.Name, () => 1f, 99, 99)
                .Build()
                .Forced = Brain.Practice.RouteOutcome;
        }
        // The local functions after this return still run, because the states and the interrupt
        // handler hold them as delegates.
        k.MarkBegin(Name, First, false);
        k.OnInterrupt(Interrupted);
        return true;

        float Facing() => k.FacingRight ? 1f : -1f;

        // Body and transform are both turned, so physics and drawing stay at the same angle.
        void Tilt(float z)
        {
            if (k.Body != null)
            {
                k.Body.rotation = z;
            }
            k.Self.transform.rotation = Quaternion.Euler(0f, 0f, z);
        }

        // Turns him to the given angle about his foot, so the foot stays where it stands.
        void TiltAboutFoot(float z)
        {
            // The foot offset is mirrored by facing and scaled, then turned by his current
            // rotation to find the world point to keep fixed.
            var foot = new Vector3(Facing() * FootAhead * Scale(), -FootBelow * Scale(), 0f);
            Vector3 pivot = k.Self.transform.position + k.Self.transform.rotation * foot;
            Tilt(z);
            // The pivot is placed back from that point by the turned offset. Going from the ride
            // angle to 0°, his pivot moves, but his foot stays on the bone's tip.
            Vector3 at = pivot - Quaternion.Euler(0f, 0f, z) * foot;
            k.Self.transform.position = at;
            if (k.Body != null)
            {
                k.Body.position = at;
            }
        }

        // Where the bone meets the arena floor.
        Vector3 Mouth()
        {
            var arena = k.Arena;
            if (arena == null)
            {
                return k.Self.transform.position;
            }
            // point sits slide units up the axis from the floor, so stepping back along the axis
            // gives the floor crossing. At 40° lean and 1.1 poke, slide ≈ 1.436, and the mouth is
            // about 0.923 behind the tip in facing x.
            return new Vector3(point.x - axis.x * slide, arena.Floor, k.Self.transform.position.z + 0.02f);
        }

        // The absolute value keeps a negative y scale from flipping the foot offset.
        float Scale() => Mathf.Abs(k.Self.transform.localScale.y);

        void SetHurt(bool on)
        {
            if (bone != null)
            {
                // Passing true also finds a DamageHero on an inactive child.
                var hurt = bone.GetComponentInChildren<DamageHero>(true);
                if (hurt != null)
                {
                    hurt.enabled = on;
                }
            }
        }

        // Raises the leaning bone ahead of him, harmless until the ride, and listens for it being set.
        void RaiseBone()
        {
            var arena = k.Arena;
            if (arena == null)
            {
                return;
            }
            float scale = size.Value;
            float facing = Facing();
            float angle = lean.Value * Mathf.Deg2Rad;
            // A unit vector along the bone, leaning toward his facing. At 40° it is about (±0.643,
            // 0.766).
            axis = new Vector3(facing * Mathf.Sin(angle), Mathf.Cos(angle), 0f);
            // The tip's final place: straight over his foot, poke units above the floor.
            point = new Vector2(k.Self.transform.position.x + facing * FootAhead * Scale(), arena.Floor + poke.Value);
            // The distance along the axis that lifts the tip by poke. With lean capped at 70°, the
            // 0.2 floor never takes effect.
            slide = poke.Value / Mathf.Max(0.2f, axis.y);
            // The bone is raised this far back along its axis, so the later Slide of slide units
            // brings its point up to point.
            Vector2 from = point - Bones.PointFrom(lean.Value, k.FacingRight, scale) - (Vector2)axis * slide;
            var spec = Bones.Spear.With(b =>
            {
                b.Name = "Surf Bone";
                b.Scale = scale;
                b.Lean = lean.Value;
                b.Damage = damage.Value;
                b.StandAt = BoneStandAt;
                b.RiseFrom = BoneStandAt;
                b.Sharp = true;
                b.KeepShakes = false;
            });
            bone = Prop.Raise(spec, from.x, from.y, k.Self, k.FacingRight, arena.Floor - from.y);
            if (bone == null)
            {
                return;
            }
            // Harmless until RideEnter arms it, so the hop onto it can't hurt the hero.
            SetHurt(false);
            // Only the ride state has a SET transition, so there this ends the ride early.
            bone.Set += _ => k.Fsm.SendEvent("SET");
        }

        // Facing-signed tilt for riding. At the default 40° lean it is 90 − 40 − 31.4 = 18.6°; at
        // 70° it goes to −11.4°.
        float RideAngle() => Facing() * (90f - lean.Value - FeetSlope);

        // Where his pivot stands while his foot is on the bone's tip.
        Vector2 Feet() => point - (Vector2)(Quaternion.Euler(0f, 0f, RideAngle()) * new Vector3(Facing() * FootAhead * Scale(), -FootBelow * Scale(), 0f));

        // Throws him in an arc onto the bone's tip and pokes the bone out of the floor.
        void HopOn()
        {
            hopped = true;
            if (k.Body != null)
            {
                // He falls at twice the world gravity while hopping. Interrupted sets the same
                // scale back.
                k.Body.gravityScale = 2f;
                float gravity = 2f * -Physics2D.gravity.y;
                // The launch speed that tops out at HopHeight. If world gravity is −9.81, the
                // default 1.4 gives about 7.41.
                float up = Mathf.Sqrt(2f * gravity * hopHeight.Value);
                Vector2 feet = Feet();
                Vector2 from = k.Body.position;
                float reach = up * up - 2f * gravity * (feet.y - from.y);
                // The later root of the height equation is when he comes back down to the feet
                // height. A target above the apex clamps reach to 0, which gives the apex time.
                // With no height change it is 2·up/g ≈ 0.755 s.
                float airborne = (up + Mathf.Sqrt(Mathf.Max(0f, reach))) / gravity;
                // The horizontal speed to arrive over Feet() in that time, with the time held at
                // 0.05 s or more.
                k.Body.linearVelocity = new Vector2((feet.x - from.x) / Mathf.Max(0.05f, airborne), up);
            }
            Picks.Play("surf-hop", k.Self.transform.position, 0.7f, "bone_hunter_jump", k.PitchScale, k.Self);
            if (bone == null)
            {
                return;
            }
            bone.Slide(slide, PokeSeconds, 3f);
            Picks.Play("surf-poke", k.Self.transform.position, 1f, "carmelita_large_spikes_kkck_up", 1f, k.Self);
            Vector3 mouth = Mouth();
            Bones.Play(rocks, mouth, k.FacingRight, 1f, 2f, PokeRocks, 1f, 0f, 0f);
            // The chip box is centred half its height above the mouth, so it sits on the floor.
            Bones.Cover(pokeChips, mouth + new Vector3(0f, PokeChipsSize.y * 0.5f, -0.02f), PokeChipsSize, PokeChipsCover, 0f, PokeChipsOut, PokeChipsUp);
            Bones.Burst(mark, new Vector3(mouth.x, mouth.y, 0.002f), PokeDust, PokeDustDensity, PokeDustLead);
        }

        // Sets him down on the bone, tilted with it, and lets it carry him.
        void Land()
        {
            // This is set even when nothing follows, so AnticUpdate stops trying to land.
            // RideEnter then finds no bone or body and sends NO BONE.
            landed = true;
            if (bone == null || k.Body == null)
            {
                return;
            }
            Tilt(RideAngle());
            Vector2 feet = Feet();
            k.Body.linearVelocity = Vector2.zero;
            // Body and transform are moved together, so the physics step doesn't pull him back.
            k.Body.position = feet;
            k.Self.transform.position = new Vector3(feet.x, feet.y, k.Self.transform.position.z);
            bone.Carry(k.Body);
            k.Play(Stance);
            Picks.Play("surf-land", k.Self.transform.position, 0.8f, "bone_hunter_land", k.PitchScale, k.Self);
            Bones.Cover(landChips, point, LandChipsSize, LandChipsCover, 0f, LandChipsOut, LandChipsUp);
        }

        // Faces the hero, calls out and raises the bone he will ride.
        void AnticEnter()
        {
            k.FaceHero();
            if (k.Body != null)
            {
                k.Body.linearVelocity = Vector2.zero;
            }
            k.Play(Hop);
            Picks.Say("surf-call", k.Voice(), k.Self.transform.position, 1f, "bone_hunter_call_04", k.PitchScale, k.Self);
            // The last use's bone was already handed off in OffEnter or Interrupted, so this only
            // clears the reference.
            bone = null;
            hopped = landed = false;
            since = 0f;
            RaiseBone();
        }

        // Hops once HopAt has passed, and lands as soon as he falls to his place on the bone.
        void AnticUpdate()
        {
            since += Time.deltaTime;
            if (!hopped && since >= HopAt)
            {
                HopOn();
            }
            // He lands only while falling and once his pivot is at or below the riding height. If
            // that never happens before the antic times out, the ride sends NO BONE.
            if (hopped && !landed && k.Body != null && k.Body.linearVelocity.y < 0f && k.Self.transform.position.y <= Feet().y)
            {
                Land();
            }
        }

        // WindUpSeconds sets how long the antic lasts, not the dive wind-up clip, which runs for
        // windFor.
        float AnticSeconds() => windUp.Value;

        // Arms the bone and shoots it out with him on it; without a bone under him he falls instead.
        void RideEnter()
        {
            // Any gap left by the hop (no bone raised, no body, or no landing in time) makes him
            // drop into Jump Fall instead of riding.
            if (bone == null || !landed || k.Body == null)
            {
                k.Fsm.SendEvent("NO BONE");
                return;
            }
            SetHurt(true);
            bone.Push(grow.Value, 0f, growBrake.Value, true, setAfter.Value, true);
            Picks.Play("surf-shoot", k.Self.transform.position, 1f, "carmelita_large_spikes_kkck_up", 1f, k.Self);
            Shake.Do("SmallShake", k.Self);
            Bones.Play(rocks, Mouth(), k.FacingRight, 0.8f, 2f, ShootRocks, 1f, 0f, 0f);
        }

        // The fallback end of the ride if the bone's Set never comes; by default it is 0.14 + 0.2
        // = 0.34 s.
        float RideSeconds() => setAfter.Value + PokeDustLead;

        // Straightens him off the bone, drops his gravity for the dive and leaves the bone standing for a while.
        void OffEnter()
        {
            // He is straightened about his foot, so he doesn't jump off the bone's tip.
            TiltAboutFoot(0f);
            Picks.Play("surf-fling", k.Self.transform.position, 1f, "bone_hunter_jump", k.PitchScale, k.Self);
            if (k.Body != null)
            {
                // Zero gravity holds him in the air for the wind-up, and WindFixedUpdate brakes
                // whatever speed the ride left him.
                k.Body.gravityScale = 0f;
                k.StreakAlong(streak, k.Body.linearVelocity, 2.36f);
            }
            bone?.BreakIn(stands.Value, "its surf ended");
            // Clearing it hands the bone over to its own timed break, so an interrupt later can't
            // break it a second time.
            bone = null;
            // The state finishes from its own enter, so it lasts no longer than that call.
            k.Fsm.SendEvent("FINISHED");
        }

        void WindEnter()
        {
            k.Play(wind.name);
            windAge = 0f;
            locked = false;
            // Clearing the aim makes the lock below set a fresh one for this dive.
            k.DiveAim = null;
        }

        // Brakes his drift each physics step and locks the dive's aim once its lock time has passed.
        void WindFixedUpdate()
        {
            windAge += Time.fixedDeltaTime;
            if (k.Body != null)
            {
                // This is applied once per physics step. At 0.9 with a 0.02 s step, 25 steps (0.5
                // s) leave about 7% of his speed.
                k.Body.linearVelocity *= windBrake.Value;
            }
            // The locked flag makes the aim lock only once per wind-up.
            if (!locked && windAge >= Brain.Diving.LockSeconds)
            {
                locked = true;
                Brain.Diving.Lock(k);
            }
        }

        float WindSeconds() => windFor;

        bool PogoReaches() => Brain.Pogo.Reaches(k);

        void Interrupted()
        {
            // This clears any ride tilt at once, without keeping his foot in place.
            Tilt(0f);
            bone?.Drop();
            bone?.Break("his surf was cut short");
            bone = null;
            if (k.Body != null)
            {
                // His gravity is set back to the hop's value of 2, because the drop state zeroes
                // it.
                k.Body.gravityScale = 2f;
            }
        }
    }
}
