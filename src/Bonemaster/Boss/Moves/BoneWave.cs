/*
 * Adds the boss's bone-wave move as three new states chained in order: a draw where he eases back,
 * a timed charge hold that pings once, and a forward cut that ends at the kit's move end. The
 * states share locals captured by their delegates: the facing sign fixed at the draw, the charge
 * timer and ping flag, and the glint and whine handles that every later state and the interrupt
 * hook stop. The spears are raised from a frame event on the cut's clip rather than from a state.
 * BuildStates returns false, leaving the move off, when any of its three clips cannot be spliced.
 */
using BepInEx.Configuration;
using BossKit.Core;
using BossKit.Fight;
using BossKit.World;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Silksong.FsmUtil;
using UnityEngine;
using static BossKit.Core.Clips;

namespace Bonemaster.Boss.Moves;

/// <summary>
/// A wave of bones. He draws and holds a charge. The charge pings once it has
/// been held for the configured time. Then he cuts forward, and a set of bone
/// spears rises just ahead of where his sword comes down.
/// </summary>
internal sealed class BoneWave : Move
{
    protected override string Section => "Move: Bone Wave";
    public override string Event => "WAVE";
    public override string First => "Wave Draw";

    const float ReachSlack = 1f;

    // His wave's animation clips and the cut's hit child
    const string Draw = "Wave Draw Clip";
    const string Hold = "Wave Hold";
    const string Release = "Wave Release";
    const string Cut = "BH_triple_slash0008";
    const string CutHit = "TripleSlashHit 2";

    // How far back he eases during the wind-up, and how fast that brakes
    const float StepBack = 7f;
    const float StepBrake = 0.8f;

    const float AfterPing = 0.1f; // how long past the end of the charge he holds

    // The cut's forward lunge, its brake, and how far ahead of him the spears rise
    const float CutStep = 30f;
    const float CutBrake = 0.7f;
    const float CutStepLength = 1.4f;

    // The spear set's shake and sound
    const string SetShake = "SmallShake";
    const string SetSound = "carmelita_spin_land";
    const float SetPitch = 0.87f;

    ConfigEntry<float> charge;
    public override string Name => "Bone Wave";

    protected override string DefaultWeights => "1, 1";

    protected override Ranges In => Ranges.Close | Ranges.Far;
    protected override int MaxInARow => 1;

    /// <summary>
    /// Only picked when the hero is within 20.4 units horizontally, on either side.
    /// </summary>
    protected override bool Fits(Kit k)
        => Mathf.Abs(k.DX) <= 20.4f;

    /// <summary>
    /// Runs before BuildStates has to play the spear sound, so the clip is requested from its bank
    /// here at bind time.
    /// </summary>
    protected override void BindMore(ConfigFile config)
    {
        // The spear set's sound is borrowed from the memory area's sound bank
        Borrow.Ask<AudioClip>(SetSound, "sfxstatic_assets_areaantareamemory");

        // The hold before the ping, from 0 to 1.2 s, defaulting to the same 0.1 s as AfterPing.
        charge = config.Bind(Section, "ChargeSeconds", AfterPing, new ConfigDescription("", new AcceptableValueRange<float>(0f, 1.2f)));
    }

    protected override bool BuildStates(Kit k)
    {
        // Each clip is spliced from named drawings at 12 fps; the draw plays once and the hold
        // loops.
        tk2dSpriteAnimationClip draw = Clips.Splice(k.Self, Draw, 12f, false, new Segment { Drawings = new[] { "BH_attack_ground0000", "BH_attack_ground0001", "BH_attack_ground0002", "BH_attack_ground0003", "BH_attack_ground0004" }, Fps = 12f });
        tk2dSpriteAnimationClip hold = Clips.Splice(k.Self, Hold, 12f, true, new Segment { Drawings = new[] { "BH_attack_ground0003", "BH_attack_ground0004" }, Fps = 12f });
        Segment release = new()
        {
            Drawings = new[] { Cut, "BH_triple_slash0009", "BH_triple_slash0010" },
            Fps = 12f
        };
        // Tags the first frame of the release segment with RELEASE, which the frame watch below
        // turns into the spear raise.
        release.Events[0] = "RELEASE";
        tk2dSpriteAnimationClip cut = Clips.Splice(k.Self, Release, 12f, false, release, new Segment { Drawings = new[] { "BH_up_slash_antic0002", "BH_up_slash_antic0001", "BH_up_slash_antic0000" }, Fps = 12f });
        if (draw == null || hold == null || cut == null)
        {
            BonemasterPlugin.Log.LogWarning("bone wave: his draw or cut drawings are missing; the move is off");
            return false;
        }

        // The frames his cut hurts over
        GameObject hitChild = k.Child(CutHit);
        if (hitChild != null)
        {
            // Finds the first and last frame of the cut clip whose drawing is the cut drawing, so
            // the hit child is live only over those frames; if none match, no window is set.
            int from = -1, to = -1;
            for (int i = 0; i < cut.frames.Length; i++)
            {
                if (cut.frames[i].spriteCollection.spriteDefinitions[cut.frames[i].spriteId].name != Cut) continue;
                if (from < 0) from = i;
                to = i;
            }
            if (from >= 0) FrameWatch.On(k.Self).Window(Release, from, to, hitChild);
        }
        else BonemasterPlugin.Log.LogWarning("bone wave: no TripleSlashHit 2 on him; his cut itself won't hurt");
        // A fallback voice taken from the stock "T Slash Antic" state, used when the kit has no
        // large line of its own.
        RandomAudioClipTable yelp = k.Fsm.Fsm.GetState(TripleSlash.FirstState)?.GetFirstActionOfType<AudioPlayRandomVoiceFromTable>()?.audioClipTable;
        // These locals are shared by all three states and the interrupt hook, so each state must
        // clear what it stops to keep later Stop calls harmless.
        float forward = 1f;
        float held = 0f;
        bool pinged = false;
        Recipe.Player glint = null;
        Sound.Playing whine = null;

        FsmState warn = k.New(Name, First);
        warn.AddAction(new Do
        {
            What = "",
            Enter = delegate
            {
                k.FaceHero();
                // The facing sign is fixed once here and is reused by the lunge and the spear
                // position, even if he turns later.
                forward = k.FacingRight ? 1f : -1f;
                k.Play(Draw);
                k.Say(k.Lines?.Large ?? yelp);
                whine = Sound.Start(Sound.Pick("hero_nail_art_charge_initiate", "hero_nail_art_charge_initiate"), k.Self.transform.position, 1f, 0.9f, 0f);

                // He eases back, away from the way he faces
                if (k.Body != null) k.Body.linearVelocity = new Vector2(-forward * StepBack, 0f);
            },
            FixedUpdate = delegate
            {
                if (k.Body == null) return;
                // Brakes the step-back each physics step: 7, then 5.6, then 4.48 and so on, never
                // quite reaching zero.
                k.Body.linearVelocity = new Vector2(k.Body.linearVelocity.x * StepBrake, k.Body.linearVelocity.y);
            }
        });
        // The draw lasts its clip's length; for example five frames at 12 fps hold it about 0.42
        // s.
        warn.AddAction(Steps.After(() => draw.frames.Length / draw.fps));

        FsmState chargeState = k.New(Name, "Wave Charge");
        chargeState.AddAction(new Do
        {
            What = "",
            Enter = delegate
            {
                held = 0f;
                pinged = false;
                if (k.Body != null) k.Body.linearVelocity = Vector2.zero;
                k.Play(Hold);

                glint = Recipe.Play("bonemaster.wave.charge", k.Self.transform, k.FacingRight);
            },
            Update = delegate
            {
                held += Time.deltaTime;
                // The ping fires at most once per charge, on the first frame the held time reaches
                // the configured charge.
                if (pinged || held < charge.Value) return;

                pinged = true;
                whine?.Stop();
                whine = null;
                if (glint != null) glint.Stop();
                glint = Recipe.Play("bonemaster.wave.charged", k.Self.transform, k.FacingRight);
                Picks.Play("wave-charged", k.Self.transform.position, 1f, "hero_nail_art_charge_complete", 1f, k.Self);
            },
            Exit = delegate
            {
                whine?.Stop();
                whine = null;
            }
        });
        // The state outlasts the ping by AfterPing, so with the default 0.1 s charge he moves on
        // after 0.2 s.
        chargeState.AddAction(Steps.After(() => charge.Value + AfterPing));

        FsmState fire = k.New(Name, Release);
        fire.AddAction(new Do
        {
            What = "",
            Enter = delegate
            {
                // Clears the glint and whine here as well, since a zero-length charge can end
                // before its ping has stopped them.
                if (glint != null) glint.Stop();
                glint = null;
                whine?.Stop();
                whine = null;
                k.Play(Release);
                Picks.Play("wave-release", k.Self.transform.position, 1f, "bone_hunter_sword_2", k.PitchScale, k.Self);

                // He lunges forward with the cut and brakes out of it
                if (k.Body != null) k.Body.linearVelocity = new Vector2(forward * CutStep, k.Body.linearVelocity.y);
            },
            FixedUpdate = delegate
            {
                if (k.Body == null) return;
                float vx = k.Body.linearVelocity.x * CutBrake;
                // Snaps to zero once under 0.3; from the 30 lunge at 0.7 per step that takes 13
                // steps.
                k.Body.linearVelocity = new Vector2(Mathf.Abs(vx) < 0.3f ? 0f : vx, k.Body.linearVelocity.y);
            }
        });
        // The cut state lasts its clip's length plus AfterPing before finishing to the move end.
        fire.AddAction(Steps.After(() => cut.frames.Length / cut.fps + AfterPing));

        // The spears rise on the cut's RELEASE frame
        FrameWatch.On(k.Self).Event(Release, _ => Raise(k, forward), "RELEASE");

        warn.AddTransition("FINISHED", chargeState.Name);
        chargeState.AddTransition("FINISHED", fire.Name);
        fire.AddTransition("FINISHED", k.MoveEnd.Name);
        // On interrupt the effects are stopped and the cut's hit child is switched off, so it
        // cannot stay live if he is cut off mid-window.
        k.OnInterrupt(delegate
        {
            if (glint != null) glint.Stop();
            glint = null;
            whine?.Stop();
            whine = null;
            if (hitChild != null) hitChild.SetActive(false);
        });
        k.MarkBegin(Name, First);
        return true;
    }

    // Raises the spear set ahead of him, with its sounds and a shake
    static void Raise(Kit k, float forward)
    {
        // The spears rise 1.4 units ahead of him along the saved facing.
        float x = k.Self.transform.position.x + forward * CutStepLength;
        GameObject made = Bones.SpearSet(x, k.Self.transform.localScale.x);
        // If no spear set is made, no sounds or shake play either.
        if (made == null) return;

        // Both sounds play at his x but at a fixed height rather than at his own position.
        var at = new Vector3(x, 18.9f, 0f);
        Picks.Play("wave-set", at, 1f, SetSound, SetPitch, k.Self);

        Picks.Play("wave-rise", at, 1f, "carmelita_large_spikes_kkck_up", 1f, k.Self);

        Shake.Do(SetShake, k.Self);
    }
}
