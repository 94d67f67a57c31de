/*
 * Builds the wall ride as three chained states: the antic, where he grips the air ahead of him and
 * a bone of the spear set rises under his hand (Bones.RideBone) to stand with its point in it; the
 * ride, where the bone slides up out of the floor and carries him, clinging to it as to a wall; and
 * the let-go, where the bone is dropped to break a little later and he goes into the dive. The
 * states share the bone through a captured local. No bone, no body or no arena sends him back to
 * the move's end; an interrupt lets go of the bone, breaks it and gives back his gravity. The ride
 * is offered only while his hand is clear of both walls by WallClear, and TripleSlash's CLING
 * gate and rolls ask the same.
 */
using BepInEx.Configuration;
using BossKit.Core;
using BossKit.Fight;
using Silksong.FsmUtil;
using UnityEngine;

namespace Bonemaster.Boss.Moves;

/// <summary>
/// A bone comes up out of the floor under his hand and he rides it up like a wall, then lets go and
/// dives at her.
/// </summary>
internal sealed class WallRide : Move
{
    private const string Grip = "Ride Grip";
    private const string Cling = "Ride Cling";
    /// <summary>Where his hand grips, ahead of and above his pivot, in unscaled local units.</summary>
    private const float HandAhead = 1f;
    private const float HandUp = 0.5f;
    /// <summary>The ride bone's size against the spear set's.</summary>
    private const float BoneScale = 1.6f;
    /// <summary>His bones always take two masks.</summary>
    private const int BoneDamage = 2;
    /// <summary>The clock time in the spear's clip at which it stands; it rises over all of it.</summary>
    private const float StandAt = 0.3f;
    /// <summary>Seconds the bone stands after he lets go, before it breaks.</summary>
    private const float BoneStands = 0.4f;

    private ConfigEntry<float> antic, height, rideSeconds, clear;

    public override string Name => "Wall Ride";
    protected override string Section => "Move: Wall Ride";
    public override string Event => "RIDE";
    public override string First => "Ride Antic";
    protected override string DefaultWeights => "1, 1";
    protected override Ranges In => Ranges.Close | Ranges.Above;
    protected override int MaxInARow => 1;

    /// <summary>Off the menu while a wall is too close for the bone.</summary>
    protected override bool Fits(Kit k) => ClearOfWalls(k);

    protected override void BindMore(ConfigFile config)
    {
        // The bone rises over StandAt, so the antic is never shorter than that.
        antic = config.Bind(Section, "AnticSeconds", 0.35f,
            new ConfigDescription("", new AcceptableValueRange<float>(StandAt, 0.8f)));
        height = config.Bind(Section, "RideHeight", 4f,
            new ConfigDescription("", new AcceptableValueRange<float>(2f, 6f)));
        rideSeconds = config.Bind(Section, "RideSeconds", 0.3f,
            new ConfigDescription("", new AcceptableValueRange<float>(0.15f, 0.8f)));
        clear = config.Bind(Section, "WallClear", 4f,
            new ConfigDescription("", new AcceptableValueRange<float>(2f, 8f)));
    }

    /// <summary>
    /// Whether his hand is at least WallClear inside both of the arena's walls; with no arena, it
    /// is not. Read only once Bind has run.
    /// </summary>
    public bool ClearOfWalls(Kit k)
    {
        if (k.Arena is not { } arena) return false;
        var x = Hand(k).x;
        return x >= arena.InnerLeft + clear.Value && x <= arena.InnerRight - clear.Value;
    }

    /// <summary>Where his hand grips, in the world: ahead of him by his facing, scaled with him.</summary>
    private static Vector2 Hand(Kit k)
    {
        var size = Mathf.Abs(k.Self.transform.localScale.y);
        Vector2 at = k.Self.transform.position;
        return at + new Vector2((k.FacingRight ? 1f : -1f) * HandAhead * size, HandUp * size);
    }

    protected override bool BuildStates(Kit k)
    {
        // His grip and cling are spliced from his wall-grab drawings.
        var live = Clips.Splice(k.Self, Grip, 12f, false,
                       new Clips.Segment { Drawings = new[] { "BH_antic0000", "BH_wall_grab0001" }, Fps = 12f }) != null
                   & Clips.Splice(k.Self, Cling, 12f, true,
                       new Clips.Segment { Drawings = new[] { "BH_wall_grab0000" }, Fps = 12f }) != null;
        if (!live)
        {
            BonemasterPlugin.Log.LogWarning("wall ride: his wall-grab drawings are missing; the move is off");
            return false;
        }
        SharpDrawing.Prepare(Bones.Drawings, BoneScale, BoneScale);
        // Set by the antic, handed to its own break by the let-go or the interrupt.
        Prop bone = null;

        var start = k.New(Name, First);
        start.AddAction(new Do { What = "", Enter = AnticEnter });
        start.AddAction(Steps.After(() => antic.Value));

        var ride = k.New(Name, "Ride Up");
        ride.AddAction(new Do { What = "", Enter = RideEnter });
        ride.AddAction(Steps.After(() => rideSeconds.Value));

        var off = k.New(Name, "Ride Off");
        off.AddAction(new Do { What = "", Enter = OffEnter });

        start.AddTransition("FINISHED", ride.Name);
        ride.AddTransition("FINISHED", off.Name);
        ride.AddTransition("NO BONE", k.MoveEnd.Name);
        off.AddTransition("FINISHED", Dive.First);

        // The antic faces her itself.
        k.MarkBegin(Name, First, false);
        k.OnInterrupt(Interrupted);
        return true;

        // Faces her, grips and calls, and raises the bone to his hand.
        void AnticEnter()
        {
            k.FaceHero();
            if (k.Body != null) k.Body.linearVelocity = Vector2.zero;
            k.Play(Grip);
            Picks.Say("ride-call", k.Voice(), k.Self.transform.position, 1f, Bones.Call, k.PitchScale, k.Self);
            bone = k.Arena is { } arena
                ? Bones.RideBone(k.Self, Hand(k), k.FacingRight, arena.Floor, BoneScale, BoneDamage, StandAt, StandAt,
                    "Ride Bone", "ride-rise")
                : null;
        }

        // The bone takes him and slides up out of the floor, he clinging to it.
        void RideEnter()
        {
            if (bone == null || k.Body == null)
            {
                k.Fsm.SendEvent("NO BONE");
                return;
            }
            k.Play(Cling);
            bone.Carry(k.Body);
            bone.Slide(height.Value, rideSeconds.Value);
            Picks.Play("ride-up", k.Self.transform.position, 1f, Bones.RiseSound, 1f, k.Self);
        }

        // Lets go: his gravity is his again, and the bone stands a moment, then breaks.
        void OffEnter()
        {
            bone?.Drop();
            bone?.BreakIn(BoneStands, "its ride ended");
            bone = null;
            k.Fsm.SendEvent("FINISHED");
        }

        void Interrupted()
        {
            // Dropping gives his gravity back; Carry had taken it.
            bone?.Drop();
            bone?.Break("his ride was cut short");
            bone = null;
        }
    }
}
