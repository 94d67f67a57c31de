/*
 * Builds a dust cloud aimed at the hero's view, hands it to LensCloud.Throw, then plays a grit
 * sound at the hero. Bind must run before InHerFace, because InHerFace reads every config entry's
 * Value with no null check. The Look setting chooses the spec. "Dirt" uses the base values from
 * settings, while "Tunnel" and "Clumps" overwrite many of them with fixed constants. Build ties
 * LensCloud.ClearAll to the boss's death.
 */
using BepInEx.Configuration;
using BossKit.World;
using BossKit.Core;
using BossKit.Fight;
using UnityEngine;
namespace Bonemaster.Boss.Moves;

/// <summary>
/// Keeps no per-throw state. Each InHerFace call builds a fresh Spec from the current setting
/// values, so a changed setting takes effect on the next throw.
/// </summary>
internal sealed class Blind : Part<Kit>
{
    private const string Section = "Move: Blind";
    private const string Maggot = "Effect_Vignettes_0002_maggot";
    private const float GritSink = 0.30f;
    private const float VeilOpacity = 0.85f;
    private const float VeilSize = 1.4f;
    private const float SpeckleOpacity = 0.6f;
    private const float MaggotOpacity = 0.85f;
    private const float Flinch = 0.1f;
    private const float FlinchPeak = 0.85f;
    /// <summary>
    /// Serves as the Veil count and as the lowest value CloudPuffs accepts, so the configured puff
    /// count can never drop below the veil count.
    /// </summary>
    private const int VeilPuffs = 10;
    private static readonly Color Umber = new(0.16f, 0.1f, 0.06f, 1f);

    private const string CloudDust = "Particle_Lift_Dust";
    private const float CloudSize = 0.3f;
    /// <summary>
    /// Also the upper bound of the CloudFollow setting, and set to zero for the Tunnel and Clumps
    /// looks.
    /// </summary>
    private const float CloudSwirl = 20f;
    private const float CloudSpreadOut = 0.35f;
    /// <summary>
    /// Also used as the Clumps look's ClearRadius, so changing it moves both values.
    /// </summary>
    private const float CloudSink = 0.12f;
    private const float GritPitch = 0.85f;
    private const float GritVolume = 0.9f;
    private static readonly Color SpeckleUmber = new(0.22f, 0.14f, 0.08f, 1f);
    private static readonly Color MaggotBrown = new(0.42f, 0.27f, 0.13f, 1f);
    /// <summary>
    /// The first entry is the default Look and the only look that keeps the maggot grime; the Look
    /// setting accepts nothing outside this list.
    /// </summary>
    private static readonly string[] Looks = { "Dirt", "Tunnel", "Clumps" };
    public override string Name => "Blind";

    private const float TunnelWindow = 0.2f;
    private const float TunnelDark = 0.85f;
    private const float TunnelSpeckSize = 0.045f;
    private const int TunnelSpecks = 30;

    private const int Clods = 9;
    private const float ClodSize = 0.22f;
    private const float ClodSlide = 0.9f;

    private const float ClodVeil = 0.35f;
    private const float ClodSeeThrough = 0.2f;
    private ConfigEntry<float>? hold, fade, spread, opacity, cloudFollow, falloff;
    private ConfigEntry<int>? puffs;
    private ConfigEntry<string>? look;

    public override void Bind(ConfigFile config)
    {
        look = config.Bind(Section, "Look", Looks[0], new ConfigDescription("",
            new AcceptableValueList<string>(Looks)));
        hold = config.Bind(Section, "CloudSeconds", 0.45f, new ConfigDescription("",
            new AcceptableValueRange<float>(0f, 2f)));
        fade = config.Bind(Section, "CloudFade", 1.4f, new ConfigDescription("",
            new AcceptableValueRange<float>(0.3f, 3f)));
        spread = config.Bind(Section, "CloudSpread", 0.22f, new ConfigDescription("",
            new AcceptableValueRange<float>(0.08f, 0.5f)));
        cloudFollow = config.Bind(Section, "CloudFollow", 2.5f, new ConfigDescription("",
            new AcceptableValueRange<float>(0.5f, CloudSwirl)));
        falloff = config.Bind(Section, "CloudFalloff", 0.65f, new ConfigDescription("",
            new AcceptableValueRange<float>(0.1f, 1f)));
        opacity = config.Bind(Section, "CloudOpacity", 0.9f, new ConfigDescription("",
            new AcceptableValueRange<float>(0.2f, 1f)));
        puffs = config.Bind(Section, "CloudPuffs", 78, new ConfigDescription("",
            new AcceptableValueRange<int>(VeilPuffs, 150)));
    }

    /// <summary>
    /// Each call adds another subscription, so ClearAll would run once per Build made on the same
    /// Kit.
    /// </summary>
    public override void Build(Kit k) =>
        k.Health.OnDeath += LensCloud.ClearAll;

    // One targeted puff, aimed at her and her only.
    public void InHerFace(Kit k)
    {
        // Without a hero there is no Centre for the cloud, so neither the throw nor the sound
        // happens.
        if (HeroController.instance == null) return;
        var spec = new LensCloud.Spec
        {
            Tint = Umber,
            Material = CloudDust,
            Centre = HeroController.instance.transform,
            CentreFollow = cloudFollow.Value,
            Grime = Maggot,
            GrimeTint = MaggotBrown,
            GrimeOpacity = MaggotOpacity,
            Puffs = puffs.Value,
            Spread = spread.Value,
            Size = CloudSize,
            Opacity = opacity.Value,
            Falloff = falloff.Value,
            Veil = VeilPuffs,
            VeilOpacity = VeilOpacity,
            VeilSize = VeilSize,
            Swirl = CloudSwirl,
            SpreadOut = CloudSpreadOut,
            Sink = CloudSink,
            Blink = Flinch,
            BlinkPeak = FlinchPeak,
            Hold = hold.Value,
            Out = fade.Value,
        };
        // Any look other than Dirt replaces the maggot vignette with the speckle grime at a lower
        // opacity.
        if (look.Value != Looks[0])
        {
            spec.Grime = "lens speckle";
            spec.GrimeTint = SpeckleUmber;
            spec.GrimeOpacity = SpeckleOpacity;
        }
        switch (look.Value)
        {
            // Tunnel ignores CloudPuffs, CloudSpread and the swirl and always throws 30 specks of
            // size 0.045 at spread 0.4. Hold, fade, follow, falloff and opacity still come from
            // settings.
            case "Tunnel":
                spec.Material = "lens grit";
                spec.Swirl = spec.SpreadOut = 0f;
                spec.Sink = GritSink;
                spec.Tunnel = TunnelWindow;
                spec.VeilOpacity = TunnelDark;
                spec.ClearRadius = 0.24f;
                spec.Puffs = TunnelSpecks;
                spec.Size = TunnelSpeckSize;
                spec.Spread = 0.4f;
                break;
            // Clumps throws 9 clods of size 0.22 and replaces the configured falloff with 0.85, so
            // only hold, fade, follow and opacity still come from settings.
            case "Clumps":
                spec.Material = "lens grit";
                spec.Swirl = spec.SpreadOut = 0f;
                spec.Puffs = Clods;
                spec.Size = ClodSize;
                spec.Spread = 0.3f;
                spec.Falloff = 0.85f;
                spec.PopFrom = 0.9f;
                spec.Sink = ClodSlide;
                spec.VeilOpacity = ClodVeil;
                spec.SeeThrough = ClodSeeThrough;
                spec.ClearRadius = CloudSink;
                break;
        }
        LensCloud.Throw(spec, k.Self);
        // The sound plays at the hero's position, after the cloud has been thrown.
        Picks.Play("blind-grit", HeroController.instance.transform.position,
            GritVolume, "rock_roller_wall_disturbed", pitch: GritPitch, who: k.Self);
    }
}
