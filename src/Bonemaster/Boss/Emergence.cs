/*
 * Scripts the boss rising out of the ground as two new states in his machine. A mark state places
 * him at a chosen spot and telegraphs it with dust, a stir sound and a rumble, then hands off to
 * an emerge state. The emerge state plays the dig clip and, once the clip's event frame is
 * reached, makes him touchable again with a shake, an effect, chips and dust. Both states and the
 * interrupt handler share local variables captured by closures, one set per Build call: the spot,
 * the floor height and whether he has surfaced. Place and Untouchable are also used on their own
 * to position the body and to toggle it between buried and surfaced.
 */
using System;
using Bonemaster.Boss.Moves;
using BossKit.Core;
using BossKit.Fight;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Silksong.FsmUtil;
using UnityEngine;
using static BossKit.Core.Steps;

namespace Bonemaster.Boss;

/// <summary>
/// The rise out of the ground. A mark state places him and telegraphs the spot
/// with dust, a stir sound and a rumble; the emerge state plays his dig clip,
/// and on its event frame he becomes touchable again with a shake, an effect,
/// flying chips and dust.
/// </summary>
internal static class Emergence
{
    // The dig's clip and the states and effects the rise borrows from the callow.
    private const string DigOut = "Dig Out";
    private const string AmbushAntic = "Ambush Antic";
    private const string EmergeEffect = "Emerge Effect";
    private const string EmergeShake = "EnemyKillShake";
    private const string EmergeSound = "hunter_child_emerge";
    // Rumble played while the mark telegraphs the spot.
    private const string StirRumble = "SmallRumble";
    // The chips thrown up as he breaks out.
    private static readonly Vector2 HoleChipsSize = new(1.8f, 1.2f);
    private const float HoleChipsCover = 0.6f;
    private const float HoleChipsOut = 9f;
    private const float HoleChipsUp = 11f;
    private const int HoleDust = 24;
    // How far before the rise the mark's dust stirs.
    private const float StirLead = 0.12f;
    /// <summary>
    /// Builds an emergence: a mark state followed by an emerge state that
    /// finishes into <paramref name="then"/> (his decision by default).
    /// </summary>
    /// <returns>The name of the mark state, or null if the callow lacks the pieces.</returns>
    public static string Build(Kit k, string move, string prefix, Func<float> markSeconds,
        Func<float> margin, Func<float> spot, string then = null, float markDensity = 1)
    {
        // With no then given, the rise ends at his decision state, which is Check Range or Idle.
        then ??= k.Decide.Name;
        var dig = k.Anim.GetClipByName(DigOut);
        // Nothing has been added to the machine yet, so a null return leaves it untouched.
        if (dig == null || k.Fsm.Fsm.GetState(then) == null) return null;
        // For example, 12 frames at 12 fps gives 1 second. A clip with fps 0 falls back to
        // HoleChipsCover.
        var digSeconds = dig.fps > 0 ? dig.frames.Length / dig.fps : HoleChipsCover;
        // He surfaces on the clip's event frame, so it stays in step with the animation.
        var popFrame = Array.FindIndex(dig.frames, f => f.triggerEvent);
        // The first frame flagged triggerEvent sets the surfacing time. For example, frame 6 at 12
        // fps gives 0.5 s. With no flagged frame, the time is the whole clip length.
        var popAt = popFrame >= 0 && dig.fps > 0 ? popFrame / dig.fps : digSeconds;
        var dust = Bones.MarkDust(k.Self);
        var effect = k.Child(EmergeEffect);
        var chips = Bones.Chips(k.Self);
        var landDust = k.Child("Pt LandDust")?.GetComponent<ParticleSystem>();
        var rumble = Shake.Profile(StirRumble);
        // Borrowed from the Ambush Antic state's first random clip action; it is null if any link
        // in the chain is missing.
        var stirSound = k.Fsm.Fsm.GetState(AmbushAntic)?.GetFirstActionOfType<PlayRandomAudioClipTable>()
            ?.Table?.Value as RandomAudioClipTable;
        // The voice used for the rise when k.Lines has no WindUp line.
        var yelp = k.Fsm.Fsm.GetState(DigOut)?
            .GetFirstActionOfType<AudioPlayRandomVoiceFromTable>()?.audioClipTable;

        // Shared by both states of this emergence. The mark writes them and the emerge reads them
        // for the chips. floorY stays 18 when there is no arena.
        var at = 0f;
        var floorY = 18f;
        var mark = k.New(move, prefix + " Mark");
        mark.AddAction(new Do
        {
            Enter = () =>
            {
                at = spot();
                // Turned back on when the emerge state exits or when the rise is interrupted.
                k.Shoveable(false);
                if (k.Arena is { } a)
                {
                    // Keeps the spot margin away from the inner walls. For example, InnerLeft 10,
                    // InnerRight 40, margin 2 and spot 5 give 12.
                    at = Mathf.Clamp(at, a.InnerLeft + margin(), a.InnerRight - margin());
                    floorY = a.Floor;
                }
                Place(k, at);
                k.FaceHero();
                // The dust is placed slightly in front on z and sized by the mark's length and
                // density, with StirLead passed as its lead time.
                Bones.Burst(dust, new(at, floorY, 0.002f), markSeconds(), markDensity, StirLead);
                if (stirSound)
                {
                    var stir = stirSound.SelectClip(true);
                    if (stir != null) Picks.Play(prefix.ToLowerInvariant() + "-stir", new(at, floorY, 0), 1,
                        stir.name, stirSound.SelectPitch(), k.Self);
                }
                if (rumble != null) Shake.Do(rumble, k.Self);
            },
            Exit = () => { if (rumble != null) Shake.Stop(rumble); },
        });
        // Ends the mark after markSeconds, and FINISHED then leads into the emerge state.
        mark.AddAction(After(markSeconds));
        // Collider and touch off while he digs out; sprite on when the rise begins.
        var surfaced = true;
        var dugAt = 0f;
        // Looked up once when the states are built, not on each rise.
        var touch = k.Child("Body Damager");
        var box = k.Self.GetComponent<Collider2D>();
        var rise = k.New(move, prefix + " Emerge");
        rise.AddAction(new Do
        {
            Enter = () =>
            {
                var skin = k.Self.GetComponent<MeshRenderer>();
                if (skin != null) skin.enabled = true;
                // Collider and touch damage stay off until the event frame, while the sprite is
                // already showing.
                if (box != null) box.enabled = false;
                if (touch != null) touch.SetActive(false);
                k.FaceHero();
                k.Play(DigOut);
                // Update measures the elapsed time from this stamp against popAt.
                dugAt = Time.time;
                surfaced = false;
                Picks.Play(prefix.ToLowerInvariant() + "-emerge", k.Self.transform.position, 1.0f, EmergeSound, k.PitchScale, k.Self);
                k.Say(k.Lines?.WindUp ?? yelp, 1);
            },
            // Polled: the event frame's particles, shake and chips fire where the clip put them.
            Update = () =>
            {
                // Setting surfaced makes the burst fire only once per rise, however many frames
                // pass after popAt.
                if (surfaced || Time.time - dugAt < popAt) return;
                surfaced = true;
                Untouchable(k, false);
                Shake.Do(EmergeShake, k.Self);
                // Switched off and then on so the effect restarts even if it is still active from
                // an earlier rise.
                if (effect != null) { effect.SetActive(false); effect.SetActive(true); }
                // The chips are centred half their height above the floor. For example, a floor at
                // 18 gives 18.6.
                Bones.Cover(chips, new(at, floorY + HoleChipsSize.y * 0.5f, 0.002f),
                                HoleChipsSize, HoleChipsCover, 0, HoleChipsOut, HoleChipsUp);
                // The dirt under the feet goes with the chips.
                if (landDust != null) { landDust.Play(); landDust.Emit(HoleDust); }
            },
            Exit = () => k.Shoveable(true),
        });
        // The emerge state lasts the whole dig clip, so the clip finishes before the machine moves
        // on.
        rise.AddAction(After(() => digSeconds));

        // Registered once per Build, so every emergence built onto this machine adds its own
        // handler.
        k.OnInterrupt(() =>
        {
            // A rise cut short would leave his collider off; put the callow back
            // the way it began.
            if (!surfaced && k.Self != null) Untouchable(k, false);
            surfaced = true;
            k.Shoveable(true);
        });
        mark.AddTransition("FINISHED", rise.Name);
        rise.AddTransition("FINISHED", then);
        // Callers route a transition to this name to start the rise.
        return mark.Name;
    }

    /// <summary>
    /// Puts the callow where he rises. The body's position is written too, so
    /// the physics step doesn't move him back.
    /// </summary>
    internal static void Place(Kit k, float x)
    {
        var at = k.Self.transform.position;
        k.Self.transform.position = new(x, at.y, at.z);
        // Only x changes; y and z keep the current position.
        if (k.Body != null) k.Body.position = new(x, at.y);
    }

    /// <summary>
    /// The one toggle for the buried callow: his collider and touch damage off
    /// while he is under (<paramref name="under" />), and back on when he
    /// surfaces. Kinematic under the ground, dynamic again afterwards.
    /// </summary>
    internal static void Untouchable(Kit k, bool under)
    {
        var box = k.Self.GetComponent<Collider2D>();
        if (box != null) box.enabled = !under;
        var touch = k.Child("Body Damager");
        if (touch != null) touch.SetActive(!under);
        // Surfacing always shows him again.
        if (!under)
        {
            var skin = k.Self.GetComponent<MeshRenderer>();
            if (skin != null) skin.enabled = true;
        }
        if (k.Body == null) return;
        // Kinematic while buried, so physics does not move him underground.
        k.Body.bodyType = under ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
        if (under)
        {
            // Zeroed so no leftover speed carries him while he is kinematic.
            k.Body.linearVelocity = Vector2.zero;
        }
        else
        {
            // His gravity restored.
            k.Body.gravityScale = 2;
        }
    }
}
