/*
 * Builds the boss's phase-change sequence on the kit and hooks it into his menu. When a phase is
 * crossed and the scene is due, a global event sends him through Fall, where he is struck, knocked
 * up and away and made invincible, then Down, where he lands, slumps and the scene plays, then
 * Rise, where he gets up and can be hurt again. Otherwise a new first action on Decide sends a
 * pending roar to Roar, then to the stamp plant if there is one, and then to Rest. Both paths end
 * in the opener check, which sends him to Slam's antic or back to Decide. The closures created in
 * Build share local flags and counters, so openerDue carries the number of owed changes from one
 * state to the next after RoarDue is cleared.
 */
using System;
using BepInEx.Configuration;
using BossKit.Core;
using BossKit.Fight;
using BossKit.World;
using Bonemaster.World;
using HutongGames.PlayMaker;
using Silksong.FsmUtil;
using UnityEngine;

namespace Bonemaster.Boss.Moves;

/// <summary>
/// His phase change: when the scene is due he is struck down, lands, stays
/// down while it plays and gets up; otherwise he roars, stamps if he can, and
/// rests before his next move.
/// </summary>
internal sealed class Phases : Part<Kit>
{
    const string Section = "6. Phases";

    const string Roar = "Phase Roar";

    const string Plant = "Phase Plant";

    const string Rest = "Phase Rest";

    const string Fall = "Phase Fall";

    const string Down = "Phase Down";

    const string Rise = "Phase Rise";

    const string FallEvent = "PHASE FALL";

    const string Struck = "Stun Air";

    const string Landed = "Phase Land";

    const string Slump = "Phase Slump";

    const string SlumpDrawing = "BH_rest_front000";

    const string GetUp = "Camp Startle";

    /// <summary>
    /// Horizontal speed, upward speed and gravity scale given to his body when he is struck in
    /// Fall.
    /// </summary>
    const float KnockBack = 10;

    const float KnockUp = 25;

    const float KnockGravity = 2;

    /// <summary>
    /// How long the landing drawings show in Down before he slumps.
    /// </summary>
    const float LandedSeconds = 0.25f;

    /// <summary>
    /// Rise's wait after starting the get-up clip, before it finishes.
    /// </summary>
    const float GetUpSeconds = 0.47f;

    // No landing by then: the fall ends anyway.
    const float AirFailsafe = 2.5f;

    // How long he lies slumped before the scene starts.
    const float DeadSeconds = 2.5f;

    const string FinalHit = "Boss Death FinalHit";

    const string FinalHitSound = "boss_death_pt_1";

    const string Rumble = "SmallRumble";

    const string RoarWaves = "Roar Wave Emitter";

    const string HerRoar = "P2 Roar";

    /// <summary>
    /// Spliced into the Landed clip at 12 frames per second.
    /// </summary>
    static readonly string[] LandedDrawings = ["BH_antic0000", "BH_antic0001", "BH_antic0002"];

    /// <summary>
    /// Length of the roar state, kept between 0.3 and 2 seconds.
    /// </summary>
    ConfigEntry<float> roarFor;

    /// <summary>
    /// Whether a phase change may end in the opener rather than in a normal choice.
    /// </summary>
    ConfigEntry<bool> openers;

    public override string Name => "Phases";

    public override void Bind(ConfigFile config)
    {
        roarFor = config.Bind(Section, "RoarSeconds", 0.9f,
            new ConfigDescription("", new AcceptableValueRange<float>(0.3f, 2)));
        openers = config.Bind(Section, "Openers", true, "");
    }

    public override void Build(Kit k)
    {
        // When stamp is false, Decide never routes to Roar and Roar has no plant state after it,
        // so a pending roar goes straight to the opener check.
        var stamp = Stamp.Make(k);
        if (!stamp) BonemasterPlugin.Log.LogWarning(
            "phases: his crowd drawings are missing; outside the abandoned theatre the phase change has no roar");
        // Only a null result counts as failure; without the slump clip he stays on the landing
        // drawings in Down.
        bool slump = Clips.Splice(k.Self, Slump, 12, true, new Clips.Segment
        {
            Drawings = [SlumpDrawing],
            Fps = 12,
        }) is not null,
            landed = Clips.Splice(k.Self, Landed, 12, false, new Clips.Segment
            {
                Drawings = LandedDrawings,
                Fps = 12,
            }) is not null;
        if (!slump || !landed || k.Anim.GetClipByName(GetUp) is null)
            BonemasterPlugin.Log.LogWarning(
                "phases: his sitting or startle drawings are missing; the mini death shows what it can");
        var rumble = Shake.Profile(Rumble);
        int roaring = 0;
        // Looked up once here; every roar reuses this emitter and moves it to where he stands.
        var waves = GameManager.instance != null && GameManager.instance.gameCams != null
            ? GameManager.instance.gameCams.transform.Find(RoarWaves)?.gameObject
            : null;
        if (waves == null)
            BonemasterPlugin.Log.LogWarning(
                "phases: no Roar Wave Emitter on the game's cameras; the roar shows no waves");
        AudioClip roarSound = null;
        // Takes the clip of the first PlayAudioEvent in the P2 Roar state of any Control FSM on
        // that object; if several match, the last one wins.
        var her = Room.Her();
        if (her is not null)
            foreach (var fsm in her.GetComponents<PlayMakerFSM>())
                if (fsm.FsmName == "Control" && fsm.Fsm.GetState(HerRoar) is { } roarState)
                    if (roarState.GetFirstActionOfType<PlayAudioEvent>()?.audioClip?.Value is AudioClip clip)
                        roarSound = clip;
        if (roarSound == null)
            BonemasterPlugin.Log.LogWarning(
                "phases: Karmelita's P2 Roar sound is not in the room; the roar is his call alone");
        bool wavesOn = false;
        // While he is staggered, no event is sent here, and the change is left to the Decide
        // check, which sends the fall only when RoarDue is at least two.
        k.PhaseCrossed = phase =>
        {
            // The fall waits while he is staggered.
            if (Spotlight.Due && !Staggered()) k.Fsm.SendEvent(FallEvent);
        };
        // His menu's first state: a due phase change is handled before any move.
        int openerDue = 0;
        var decide = k.Decide;
        // Inserted at index 0 so it runs before Decide's own actions; each branch returns after
        // sending, so only one event goes out per entry.
        decide.InsertAction(0, new Do
        {
            What = "",
            Enter = () =>
            {
                // The order matters: a due scene comes first, then a roar if the stamp exists, and
                // otherwise the owed count moves to openerDue and goes straight to the opener
                // check.
                if (k.RoarDue >= 2 && Spotlight.Due)
                {
                    k.Fsm.SendEvent(FallEvent);
                    return;
                }

                if (k.RoarDue > 0 && stamp)
                {
                    k.Fsm.SendEvent("PHASE ROAR");
                    return;
                }

                if (k.RoarDue > 0)
                {
                    openerDue = k.RoarDue;
                    k.RoarDue = 0;
                    k.Fsm.SendEvent("PHASE OPEN");
                    return;
                }

                // If openerDue is still set, a change was owed but the opener check was not
                // reached, so Decide sends him there now.
                if (openerDue > 0) k.Fsm.SendEvent("PHASE OPEN");
            },
        });
        decide.AddTransition("PHASE ROAR", Roar);
        // The active state is mapped to its move, and a null or unknown state counts as not
        // staggered.
        bool Staggered() => k.MoveOf.TryGetValue(k.Fsm.ActiveStateName ?? "", out var move)
                            && move == Brain.Stagger.Name;
        bool fell = false;
        bool slumped = false, staged = false, revealed = false;
        float airTime = 0, downFor = 0;

        // Turning it on also clears InvincibleFromDirection, while turning it off only clears
        // IsInvincible.
        void Invincible(bool on)
        {
            if (k.Health == null) return;
            k.Health.IsInvincible = on;
            if (on) k.Health.InvincibleFromDirection = 0;
        }

        // Without a body or collider he counts as landed.
        bool OnGround()
        {
            // The ray starts 0.1 above the bottom of his collider and reaches 0.3 down, so it hits
            // ground at most 0.2 below his feet; it counts only while he rises no faster than 0.1.
            if (k.Body == null || k.Self.GetComponent<Collider2D>() is not { } body) return true;
            var bounds = body.bounds;
            return k.Body.linearVelocity.y <= 0.1f
                   && Physics2D.Raycast(new Vector2(bounds.center.x, bounds.min.y + 0.1f),
                       Vector2.down, 0.3f, 256).collider != null;
        }

        var fall = k.New(Name, Fall);
        fall.AddAction(new Do
        {
            What = "",
            Enter = () =>
            {
                // The flags are shared by the closures, so they are reset at the start of every
                // fall.
                openerDue = k.RoarDue;
                k.RoarDue = 0;
                fell = slumped = staged = revealed = false;
                airTime = downFor = 0;
                // Stops whatever he was doing, and clears his props and shots, before the
                // knockback.
                k.Interrupt();
                Prop.ClearAll(k.Self);
                Shot.ClearAll(k.Self);
                Invincible(true);
                var pos = k.Self.transform.position;
                var vfx = Pool.Spawn(FinalHit, pos);
                if (vfx == null && Borrow.Get<GameObject>(FinalHit) is { } prefab)
                    vfx = UnityEngine.Object.Instantiate(prefab, pos, Quaternion.identity);
                // Without the effect, the game's freeze stands in for it.
                if (vfx == null && GameManager.instance != null)
                    GameManager.instance.FreezeMoment(GlobalEnums.FreezeMomentTypes.rageCocoon, null);
                Shake.Do(GlobalSettings.Camera.BigShake, k.Self);
                Sound.Play(Borrow.Get<AudioClip>(FinalHitSound), pos);
                k.Self.GetComponent<SpriteFlash>()?.FlashBossFinalHit();
                Recording.Stop();
                var hero = HeroController.instance;
                if (hero != null && !hero.controlReqlinquished) hero.RelinquishControl();
                if (GameCameras.instance != null) GameCameras.instance.HUDOut();
                // His collider back on, so he lands on the ground.
                var col = k.Self.GetComponent<Collider2D>();
                if (col != null) col.enabled = true;
                // Knocked up and away from the side he faces.
                if (k.Body != null)
                {
                    // Away is opposite to DX: a DX of 3 gives -1, so his velocity becomes (-10,
                    // 25).
                    float away = k.DX >= 0 ? -1 : 1;
                    k.Body.bodyType = RigidbodyType2D.Dynamic;
                    k.Body.gravityScale = KnockGravity;
                    k.Body.linearVelocity = new Vector2(away * KnockBack, KnockUp);
                }

                k.Play(Struck);
            },
            Update = () =>
            {
                // airTime is zero only on the first Update, so this cancels the repeating flash
                // once.
                if (airTime <= 0) k.Self.GetComponent<SpriteFlash>()?.CancelRepeatingFlash();
                airTime += Time.deltaTime;
                if (k.Body != null && k.Body.linearVelocity.y < -1) fell = true;
                // && binds tighter than ||: he lands once he has been seen falling, or 0.3 s have
                // passed, and ground is found; after 2.5 s the fall ends whatever happens.
                if ((fell || airTime > 0.3f) && OnGround() || airTime > AirFailsafe)
                    k.Fsm.SendEvent("FINISHED");
            },
        });
        var down = k.New(Name, Down);
        down.AddAction(new Do
        {
            What = "",
            Enter = () =>
            {
                k.Play(Landed);
                Picks.Play("phase-down", k.Self.transform.position,
                    1, "bone_hunter_land", 0.85f * k.PitchScale, k.Self);
                k.Child("Pt LandDust")?.GetComponent<ParticleSystem>()?.Play(true);
            },
            Update = () =>
            {
                // The slide is damped by a factor of 0.8 per 1/50 s regardless of frame rate;
                // after 0.25 s only 0.8^12.5 ≈ 6% of the speed is left, and at the slump it is set
                // to zero.
                if (k.Body != null)
                    k.Body.linearVelocity = new Vector2(
                        k.Body.linearVelocity.x * Mathf.Pow(0.8f, Time.deltaTime * 50),
                        k.Body.linearVelocity.y);
                downFor += Time.deltaTime;
                // Timeline: he slumps at 0.25 s, the scene starts at 2.75 s, and Down finishes
                // only once the scene's completion callback has set staged.
                if (!slumped && downFor >= LandedSeconds)
                {
                    slumped = true;
                    if (k.Body != null) k.Body.linearVelocity = new Vector2(0, k.Body.linearVelocity.y);
                    if (slump) k.Play(Slump);
                }
                if (slumped && !revealed && downFor >= DeadSeconds + LandedSeconds)
                {
                    revealed = true;
                    // revealed makes sure the scene starts only once; its text callback does
                    // nothing, and its completion callback sets staged.
                    Runner.Run(Spotlight.Play(
                        text => { }, () => staged = true));
                }
                if (staged) k.Fsm.SendEvent("FINISHED");
            },
        });
        var rise = k.New(Name, Rise);
        rise.AddAction(new Do
        {
            What = "",
            Enter = () =>
            {
                // Invincibility from Fall lasts until this state's Exit.
                k.FaceHero();
                k.Play(GetUp);
            },
            Exit = () => Invincible(false),
        });
        rise.AddAction(Steps.After(() => GetUpSeconds));
        var roar = k.New(Name, Roar);
        roar.AddAction(new Do
        {
            What = "",
            Enter = () =>
            {
                // The owed count moves to openerDue and RoarDue is cleared, so Decide won't send
                // him to Roar again.
                roaring = openerDue = k.RoarDue;
                k.RoarDue = 0;
                k.FaceHero();
                if (k.Body != null) k.Body.linearVelocity = Vector2.zero;
                k.Play(Stamp.Ready);
                var pos = k.Self.transform.position;
                Picks.Say("roar-call", k.Voice(), pos, 1,
                    "bone_hunter_call_04", 0.9f * k.PitchScale, k.Self);
                if (waves != null)
                {
                    // The waves start where he stands.
                    waves.transform.position = new Vector3(pos.x, pos.y, 0);
                    FSMUtility.SendEventToGameObject(waves, "START");
                    wavesOn = true;
                }

                if (roarSound != null)
                {
                    Picks.Play("phase-roar", pos, 1, roarSound.name, 1, k.Self);
                }
                if (rumble != null) Shake.Do(rumble, k.Self);
            },
            Exit = () =>
            {
                if (rumble != null) Shake.Stop(rumble);
                if (wavesOn && waves != null)
                {
                    wavesOn = false;
                    FSMUtility.SendEventToGameObject(waves, "END");
                }
            },
        });
        // The duration is read from cfg on each entry, so an edit applies at the next roar.
        roar.AddAction(Steps.After(() => roarFor.Value));
        // The plant state exists only with the stamp; it is null otherwise and the transitions
        // below skip it.
        FsmState plant = stamp ? Stamp.State(k, Name, Plant, "", () => Stamp.Plant(k, "AverageShakeQuick")) : null;
        var rest = k.New(Name, Rest);
        rest.AddAction(new Do
        {
            What = "",
            Enter = () => { if (stamp) k.Play(Stamp.Off); },
        });
        // Without the stamp, Rest plays nothing and waits zero seconds.
        rest.AddAction(Steps.After(() => stamp ? Stamp.Tick : 0));
        var open = k.New(Name, "Phase Opener?");
        // His opener after a phase change: Slam's antic, where the fight has it.
        string opener = k.Fsm.Fsm.GetState(BoneSlam.FirstState) is not null ? BoneSlam.FirstState : null;
        open.AddAction(new Do
        {
            What = "",
            Enter = () =>
            {
                var owed = openerDue;
                openerDue = 0;
                // OPEN needs the setting on, at least two owed changes and an opener: an owed
                // count of 1, for example, gives CHOOSE.
                var event_ = openers.Value && owed >= 2 && opener != null ? "OPEN" : "CHOOSE";
                k.Fsm.SendEvent(event_);
            },
        });
        // As a global event, the fall can be entered from any state, so PhaseCrossed can cut into
        // a move.
        k.Global(FallEvent, fall);
        decide.AddTransition("PHASE OPEN", open.Name);
        fall.AddTransition("FINISHED", down.Name);
        down.AddTransition("FINISHED", rise.Name);
        rise.AddTransition("FINISHED", open.Name);
        if (plant != null)
        {
            roar.AddTransition("FINISHED", plant.Name);
            plant.AddTransition("FINISHED", rest.Name);
        }
        else roar.AddTransition("FINISHED", rest.Name);
        rest.AddTransition("FINISHED", open.Name);
        // The OPEN transition exists only with an opener, which matches the check that is the only
        // place OPEN is sent.
        if (opener != null) open.AddTransition("OPEN", opener);
        open.AddTransition("CHOOSE", decide.Name);

        k.MarkBegin(Name, Roar, true);

        k.MarkBegin(Name, Fall, true);
        // Mirrors Roar's Exit, so the rumble and waves stop when the roar is cut short; wavesOn
        // keeps END from being sent twice.
        k.OnInterrupt(() =>
        {
            if (rumble != null) Shake.Stop(rumble);
            if (wavesOn && waves != null)
            {
                wavesOn = false;
                FSMUtility.SendEventToGameObject(waves, "END");
            }
        });
    }
}
