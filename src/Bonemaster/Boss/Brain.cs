/*
 * Builds the boss's fight from a fixed set of parts. Each part first reads its settings, then
 * makes ready, then rewrites the PlayMaker machine. Bind must run before Build, because Gates
 * stays null until Bind creates it, and both Practice and PhaseWatch read it. Build runs a Prepare
 * pass over every part before any part's Build pass. Only after both passes does it add the
 * practice hooks, the interrupt on death and a per-frame watcher that moves the boss to a new
 * phase as his health falls.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using Bonemaster.Boss.Moves;
using BossKit.Core;
using BossKit.Fight;
using HutongGames.PlayMaker;
using Silksong.FsmUtil;
using UnityEngine;

namespace Bonemaster.Boss;

/// <summary>
/// The Bonemaster's fight. The state he lands back on when a move finishes is
/// <see cref="Idle" />, and the callow's <c>Check Range</c> is where he decides.
/// <para>
/// Each <see cref="IPart{TRig}" /> adds one move, or one thing that is not a
/// move. This file owns only what they share: the list of parts, binding their
/// settings, and building them onto the callow.
/// </para>
/// </summary>
internal static class Brain
{
    /// <summary>State the callow waits in after everything, whichever it picked.</summary>
    public const string Idle = "Idle";

    // The parts. Each owns the state-machine work and the settings behind it;
    // the list at the bottom is the whole of what he does.
    public static readonly Stagger Stagger = new("4. Stagger", new()
    {
        Down = "Stun Air", Air = "Stun Air", Land = "Stun Land", KnockGravity = 2,
        Dazed = "Camp Idle Side", Hit = "Stun Hit", Rise = "Stun Rise",
        RiseSeconds = 0.33f, DazedAt = new Vector3(-0.3f, 1.15f, -0.1f),
        // The stagger clips, spliced from his own drawings at 12 frames a second.
        Make = r =>
        {
            // Down and Air both name Stun Air, so this one spliced clip serves both stagger
            // stages.
            Clips.Splice(r.Self, "Stun Air", 12, false, new[]
            {
                new Clips.Segment
                {
                    Drawings = ["BH_evade0000", "BH_evade0001", "BH_jump0002", "BH_jump0003"], Fps = 12,
                },
            });
            Clips.Splice(r.Self, "Stun Land", 12, false, new[]
            {
                new Clips.Segment { Drawings = ["BH_skid_to_idle0000", "BH_rest_side000"], Fps = 12 },
            });
            // The hit holds its first frame before the rest of the clip.
            var hold = new Clips.Segment { Drawings = ["BH_skid_to_idle0000"], Fps = 12 };
            hold.Holds[0] = 1;
            Clips.Splice(r.Self, "Stun Hit", 12, true, 2, new[]
            {
                hold,
                new Clips.Segment
                {
                    Drawings = ["BH_rest_side000", "BH_rest_side001", "BH_rest_side002", "BH_rest_side003"], Fps = 12,
                },
            });
            Clips.Splice(r.Self, "Stun Rise", 12, false, new[]
            {
                new Clips.Segment
                {
                    Drawings = ["BH_skid_to_idle0000", "BH_skid_to_idle0001", "BH_skid_to_idle0002", "BH_skid_to_idle0003"],
                    Fps = 12,
                },
            });
        },
    })
    {
        // Set in the initializer, so these defaults are already in place before Bind reads any
        // part's settings.
        DefaultHitMax = 18, DefaultKnockBack = 10, DefaultKnockUp = 25,
    };
    public static readonly BossDeath Death = new("7. Ending", new());
    public static readonly BodyScale Scale =
        new("3. Boss", 1.15f)
        {
            KeepRanges = ["Wake Range", "Close Range", "Above Range", "Far Range", "ADash Range"],
        };
    /// <summary>
    /// The first name of each pair is what Spamming reports, and TunedSections turns it into a
    /// "Move: …" section. A Spamming value of Off shows no sections.
    /// </summary>
    public static readonly Practice Practice =
        new("0. Practice",
            ("Triple Slash", "SLASH"), ("Lunge", "GDASH"), ("Jump", "JUMP"), ("Bone Bite", "BITE"),
            ("Bone Homerun", "HOMERUN"), ("Bone Wave", "WAVE"), ("Wall Ride", "RIDE"),
            ("Bone Counter", "COUNTER"), ("Bone Slam", "SLAM"), ("Bone Surf", "SURF"),
            ("Beast Pogo", "POGO"), ("Backstep", "EVADE"));
    public static readonly WallRide Ride = new();
    public static readonly Dive Diving = new();
    public static readonly BeastPogo Pogo = new();
    public static readonly Blind Blinding = new();
    public static readonly Retreat Retreating = new();
    /// <summary>
    /// Sections is handed the method itself, not its result, so the list follows whichever move is
    /// being practised each time it is read.
    /// </summary>
    public static readonly Tuner Tuner =
        new("0. Practice")
        {
            Sections = TunedSections,
        };
    /// <summary>
    /// Null until Bind runs; PhaseWatch.Update dereferences it every frame.
    /// </summary>
    public static PhaseGates Gates =
        null!;

    /// <summary>
    /// Static fields initialize in declaration order, so this array must stay below the fields it
    /// lists or it would hold nulls. Its order is the order in which Bind, Prepare and Build visit
    /// the parts.
    /// </summary>
    private static readonly IPart<Kit>[] Parts =
    [
        Practice, Tuner, Scale, new Entrance(), Retreating, new Stock(), new TripleSlash(), new Lunge(),
        new Jump(), Diving, Pogo, new Block(), new IdleStep(), new BoneBite(), new BoneHomerun(),
        new BoneWave(), Ride, new BoneSurf(), new BoneCounter(), new BoneSlam(), Blinding, new Phases(),
        Stagger, new StaggerDress(), Death, new Voices(),
    ];

    /// <summary>The settings sections to show for the move being practised.</summary>
    private static IEnumerable<string> TunedSections()
    {
        // For example, Triple Slash yields "Move: Triple Slash", "Move: Lunge" and "Move: Wall
        // Ride". Jump yields "Move: Jump" and "Move: Dive".
        var current = Practice.Spamming;
        if (current == "Off") yield break;
        yield return $"Move: {current}";
        // Each current value matches at most one of these checks, so the Dive section is never
        // yielded twice.
        if (current is "Jump" or "Wall Ride") yield return "Move: Dive";
        if (current is "Bone Surf" or "Lunge") yield return "Move: Dive";
        if (current == "Triple Slash")
        {
            yield return "Move: Lunge";
            yield return "Move: Wall Ride";
        }
        if (current == "Bone Counter") yield return "Move: Blind";
    }

    /// <summary>Reads every setting; called once the settings file exists.</summary>
    public static void Bind(ConfigFile config)
    {
        // Created before any part binds, and this one instance is shared with Practice and with
        // every PhaseWatch.
        Gates = new(config, "6. Phases", new[] { 0.4f });
        Practice.Gates = Gates;
        foreach (var part in Parts)
            part.Bind(config);
    }

    /// <summary>
    /// Prepares and then rewrites the callow (<see cref="IPart{TRig}" />): each
    /// part names and records its pieces first, and only then does anything
    /// change, so no part needs to know another or the order they run in.
    /// </summary>
    public static void Build(PlayMakerFSM fsm)
    {
        // A machine that already has a Stun Start state is left exactly as it is.
        if (fsm.Fsm.GetState("Stun Start") != null) return;
        var k = new Kit(fsm);
        // What moves hand back to.
        k.MoveEnd = k.Fsm.Fsm.GetState(Idle) ?? throw new InvalidOperationException(
            $"no state {Idle} in {fsm.gameObject.name}'s {fsm.FsmName}");
        // Where he decides, or Idle if there is no range check.
        k.Decide = k.Fsm.Fsm.GetState("Check Range") ?? k.MoveEnd;
        foreach (var part in Parts)
            part.Prepare(k);
        foreach (var part in Parts)
            part.Build(k);
        // Quieter death, held for a beat.
        Death.Quiet = true;
        Death.QuietFor = 0.5f;
        // Runs after every part has built, so the menus see all the states the parts added.
        k.Menus.Build(k);
        // Practice wraps what vanilla chose, move by move.
        Practice.Hook(k, ["Close Range", "Far Range", "Above Range"]);
        // On death, whatever is running is cut short, and the registered interrupt handlers put
        // the boss back, such as Emergence restoring his collider.
        k.Health.OnDeath += () => k.Interrupt();
        k.Self.AddComponent<PhaseWatch>().Rig = k;
        k.Relink();
        k.TellMoves();
    }

    // Watches his health and moves him to the next phase once a gate is crossed.
    private sealed class PhaseWatch : MonoBehaviour
    {
        /// <summary>
        /// Assigned right after AddComponent, so it is set before Start and Update first run.
        /// </summary>
        public Kit Rig = null!;
        private int maxHp;

        private void Start()
        {
            // Read once, so his health at his first frame counts as full. Max(1, …) keeps it at
            // least 1 even if hp is zero or below.
            maxHp = Mathf.Max(1, Rig.Health.hp);
        }

        private void Update()
        {
            // A practice phase lock keeps the real phase from overwriting it.
            if (Rig.Health == null || Rig.Health.hp <= 0 || Practice.PhaseLock > 0) return;
            // Due returns 0 when no gate has been crossed since Rig.Phase. Any other value becomes
            // the new phase, marks the roar as due and is sent to PhaseCrossed listeners.
            var phase = Gates.Due(Rig.Phase, Rig.Health.hp, maxHp);
            if (phase == 0) return;
            Rig.Phase = phase;
            Rig.RoarDue = phase;
            Rig.PhaseCrossed?.Invoke(phase);
        }
    }
}
