// The jaw trap: an antic where he comes down, a tap that opens a jaw on the floor near her,
// and a recover.
using BepInEx.Configuration;
using BossKit.Core;
using BossKit.World;
using BossKit.Fight;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Silksong.FsmUtil;
using UnityEngine;
namespace Bonemaster.Boss.Moves;

/// <summary>
/// BuildStates chains Bite Antic, Bite Tap, Bite Planted and Bite Recover on FINISHED and ends at
/// MoveEnd. The maw local is shared between the tap's Preview and the interrupt handler.
/// </summary>
internal sealed class BoneBite : Move
{
    /// <summary>
    /// Multiplied by the boss's size to place the tap burst ahead of him.
    /// </summary>
    private const float SpearAhead = 1.15f;

    private const float TapBurst = 0.6f, BurstUp = 0.23f;
    private const float BurstLead = 0.067f;

    /// <summary>
    /// Puffs emitted from his feet dust at the tap.
    /// </summary>
    private const int TapPuffs = 14;
    private ConfigEntry<float>? antic, tell, recover, margin, toward;
    private ConfigEntry<int>? damage;
    public override string Name => "Bone Bite";
    protected override string Section => "Move: Bone Bite";

    public override string Event => "BITE";
    public override string First => "Bite Antic";
    protected override string DefaultWeights => "1, 1";
    protected override Ranges In => Ranges.Close | Ranges.Far;
    protected override int MaxInARow => 1;
    protected override float BandDefault => 6f;

    protected override void BindMore(ConfigFile config)
    {
        antic = config.Bind(Section, "AnticSeconds", 0.3f, new ConfigDescription("",
            new AcceptableValueRange<float>(0.15f, 1f)));
        // Used in two places: it goes to Jaws.Open for the trap, and, less 1/6 s, it sets the Bite
        // Planted wait.
        tell = config.Bind(Section, "TellSeconds", 0.38f, new ConfigDescription("",
            new AcceptableValueRange<float>(0.3f, 1.5f)));
        recover = config.Bind(Section, "RecoverSeconds", 0.45f, new ConfigDescription("",
            new AcceptableValueRange<float>(0.1f, 1.2f)));
        // The trap is kept at least this many units inside either wall.
        margin = config.Bind(Section, "WallMargin", 5.5f, new ConfigDescription("",
            new AcceptableValueRange<float>(3f, 8f)));
        // How far from her, on his side, the trap opens.
        toward = config.Bind(Section, "GapTowardHim", 1.2f, new ConfigDescription("",
            new AcceptableValueRange<float>(0f, 3f)));
        damage = config.Bind(Section, "Damage", 2, new ConfigDescription("",
            new AcceptableValueRange<int>(1, 3)));
    }

    protected override bool BuildStates(Kit k)
    {
        // If Stamp.Make fails, the method returns false before any state is created.
        if (!Stamp.Make(k))
        {
            BonemasterPlugin.Log.LogWarning("bone bite: his crowd drawings or Crowd Stamp are missing; the move is off");
            return false;
        }
        var dust = Bones.MarkDust(k.Self);
        var burst = Bones.Hers(k.Self, "Kick Slam");
        var feetDust = k.Child("Pt LandDust")?.GetComponent<ParticleSystem>();
        Jaws.Maw maw = null;
        // Takes the absolute value so a mirrored scale does not flip the sign of the burst offset.
        float size = Mathf.Abs(k.Self.transform.localScale.y);
        var start = k.New(Name, First);
        FsmUtil.AddAction(start, new Do { What = "", Enter = () =>
        {
            k.FaceHero();
            if (k.Body != null) k.Body.linearVelocity = Vector2.zero;
            k.Play(Stamp.Ready);
            Picks.Say("bite-call", k.Voice(),
                k.Self.transform.position, 1f, "bone_hunter_call_04", k.PitchScale, k.Self);
        } });
        FsmUtil.AddAction(start, Steps.After(() => antic.Value));
        // The tap shakes, bursts and opens the trap, in that order.
        var tap = Stamp.State(k, Name, "Bite Tap", "", () => {
            Stamp.Plant(k, "SmallShake");
            SpearBurst();
            Preview();
        });
        var planted = k.New(Name, "Bite Planted");
        FsmUtil.AddAction(planted, new Do { What = "", Enter = () => k.Play(Stamp.Planted) });
        // Waits tell minus 1/6 s and never less than zero. With the default 0.38 that is about
        // 0.213 s.
        FsmUtil.AddAction(planted, Steps.After(() => Mathf.Max(0f, tell.Value - 1f / 6f)));
        var recovery = k.New(Name, "Bite Recover");
        FsmUtil.AddAction(recovery, new Do { What = "", Enter = () => k.Play(Stamp.Out) });
        FsmUtil.AddAction(recovery, Steps.After(() => recover.Value));
        FsmUtil.AddTransition(start, "FINISHED", tap.Name);
        FsmUtil.AddTransition(tap, "FINISHED", planted.Name);
        FsmUtil.AddTransition(planted, "FINISHED", recovery.Name);
        FsmUtil.AddTransition(recovery, "FINISHED", k.MoveEnd.Name);
        k.MarkBegin(Name, First, false);
        // An interrupted bite closes a trap that is still open and forgets it.
        k.OnInterrupt(() => { if (maw != null && !maw.Done) maw.Close(); maw = null; });
        return true;

        void SpearBurst()
        {
            var arena = k.Arena;
            if (arena == null) return;
            // Example: facing right at x 10 with size 1, the burst lands at x 11.15, 0.138 above
            // the floor, with a z 0.01 below his.
            float sign = k.FacingRight ? 1f : -1f;
            float bx = k.Self.transform.position.x + sign * SpearAhead * size;
            Bones.Play(burst, new Vector3(bx, arena.Floor + 0.138f, k.Self.transform.position.z - 0.01f),
                k.FacingRight, TapBurst, 1f, 0, 1f, 0f, BurstLead);
            // The feet dust is optional. Without that child particle system, only the burst plays.
            if (feetDust != null)
            {
                feetDust.Emit(TapPuffs);
                feetDust.Play(true);
            }
        }

        void Preview()
        {
            var arena = k.Arena;
            // Without a hero or an arena no trap opens, and maw keeps its previous value.
            if (HeroController.instance == null || arena == null) return;
            float hx = HeroController.instance.transform.position.x, bx = k.Self.transform.position.x;
            // The trap opens GapTowardHim from her on his side, then is clamped inside the walls.
            // Example: hero at 20, boss at 25 and gap 1.2 give 21.2, which is pulled back to 20 if
            // InnerRight minus WallMargin is 20. A boss at her exact x counts as the left side.
            float gx = Mathf.Clamp(hx + (bx > hx ? 1f : -1f) * toward.Value,
                arena.InnerLeft + margin.Value, arena.InnerRight - margin.Value);
            // The floor height comes from Prop.FloorUnder, given the x and a height 3 above the
            // arena floor. It falls back to the arena floor when that returns null.
            maw = Jaws.Open(k, gx, Prop.FloorUnder(gx, arena.Floor + 3f) ?? arena.Floor, tell.Value, damage.Value, dust);
        }
    }
}
