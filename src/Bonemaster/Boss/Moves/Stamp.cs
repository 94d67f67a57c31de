/*
 * Builds the stamp clips, fires the plant effects and wraps both in a state. Make must run first
 * so that Clip and the spliced clips exist. State plays Clip on entry and calls onPlant once, at
 * PlantAt, which is where callers hook Plant.
 */
using System;
using BossKit.Core;
using HutongGames.PlayMaker;
using Silksong.FsmUtil;
using static BossKit.Core.Clips;

namespace Bonemaster.Boss.Moves;

// The boss plants itself: the crowd stamp with a dust ring and a shake.
// The plant fires partway through the clip, at PlantAt.
internal static class Stamp
{
    public const string Clip = "Crowd Stamp";
    public const string Ready = "Stamp Ready";
    public const string Planted = "Stamp Planted";
    public const string Out = "Stamp Out";
    public const string FromRest = "Stamp From Rest";
    public const string Off = "Stamp Off";
    public const float Seconds = 1f / 3f;
    /// <summary>
    /// Half of Seconds, so the plant lands midway through the state.
    /// </summary>
    public const float PlantAt = 1f / 6f;
    public const float Tick = 1f / 12f;

    // A thicker ring than a plain footfall dust.
    private const int PlantPuffs = 6;
    private const float PuffLead = 0.05f;

    private static readonly string[] Between =
    [
        "BH_rest_sentry0000",
        "BH_rest_sentry0000",
    ];

    public static bool Make(Kit k)
    {
        // Each Splice yields null on failure; &= still runs the rest, so one bad clip does not
        // stop the others being built, but Make then returns false.
        bool ok = Clips.Splice(k.Self, Ready, 12f, true, Between.Length,
            [new Segment { Drawings = Between, Fps = 12f },
                new Segment { Drawings = ["BH_BG_crowd0001", "BH_BG_crowd0002"], Fps = 6f }]) is not null;
        ok &= Clips.Splice(k.Self, Planted, 6f, true,
            [new Segment { Drawings = ["BH_BG_crowd0003", "BH_BG_crowd0000"], Fps = 6f }]) is not null;
        ok &= Clips.Splice(k.Self, Out, 12f, false,
            [new Segment { Drawings = ["BH_BG_crowd0000", "BH_BG_crowd0000", "BH_rest_sentry0000", "BH_rest_sentry0000"], Fps = 12f }]) is not null;
        // && skips the FromRest splice when Clip is absent, since FromRest appends Clip after one
        // rest frame.
        ok &= k.Anim.GetClipByName(Clip) is not null
            && Clips.Splice(k.Self, FromRest, 12f, false, [new Segment { Drawings = [Between[0]], Fps = 12f },
                new Segment { Clip = Clip }]) is not null;
        ok &= Clips.Splice(k.Self, Off, 12f, false, [new Segment { Drawings = [Between[0]], Fps = 12f }]) is not null;
        return ok;
    }

    // The plant moment: ring first, shake right after.
    public static void Plant(Kit k, string shake)
    {
        // Position and dust child are read at call time, so the effects follow wherever the boss
        // plants.
        var at = k.Self.transform.position;
        Picks.Play("stamp", at, 1f, "bone_hunter_land", k.PitchScale, k.Self);
        var dust = k.Child("Pt LandDust")?.GetComponent<UnityEngine.ParticleSystem>();
        if (dust is not null)
        {
            dust.Emit(PlantPuffs);
            // Advances the fresh puffs by PuffLead so the ring appears already spreading; restart
            // false keeps the emitted particles.
            dust.Simulate(PuffLead, true, false);
            dust.Play();
        }
        Shake.Do(shake, k.Self);
    }

    // A clip state with the plant fired at PlantAt, timed by Do, ending after Seconds.
    public static FsmState State(Kit k, string move, string name, [DevText] string what, Action onPlant)
    {
        var s = k.New(move, name);
        // t and planted are captured by the Do callbacks and reset in Enter, so each entry fires
        // the plant again.
        float t = 0;
        bool planted = false;
        s.AddAction(new Do
        {
            What = what,
            Enter = () => { t = 0; planted = false; k.Play(Clip); },
            Update = () =>
            {
                t += UnityEngine.Time.deltaTime;
                // planted limits onPlant to one call per entry; at 60 fps, t passes 1/6 on about
                // the tenth frame.
                if (!planted && t >= PlantAt)
                {
                    planted = true;
                    onPlant();
                }
            },
        });
        s.AddAction(Steps.After(() => Seconds));
        return s;
    }
}
