/*
 * Holds one configurable health-share threshold per phase from phase 2 and turns them into phase
 * decisions and health bands. Due finds the furthest later phase the health has reached, and Band
 * gives the health range a phase covers. Both multiply maxHp by a gate and round the result. The
 * config keeps each share between 0.01 and 0.99.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace BossKit.Fight;

/// <summary>
/// The fight's configurable phase gates: for each phase from phase 2, the share of the
/// boss's maximum health at or below which that phase begins ("Phase2At", "Phase3At",
/// ...). A phase beyond the configured ones is never due.
/// </summary>
internal sealed class PhaseGates
{
    private readonly ConfigEntry<float>[] gates;

    /// <summary>One config gate per phase from phase 2: shares[i] is the default for the
    /// phase i+2 gate.</summary>
    public PhaseGates(ConfigFile config, string section, params float[] shares)
    {
        // Without at least one gate the fight would have a single phase, so construction refuses
        // that case.
        if (shares == null || shares.Length == 0) throw new System.ArgumentException("at least one gate", nameof(shares));
        gates = new ConfigEntry<float>[shares.Length];
        for (var i = 0; i < shares.Length; i++)
        {
            var n = i + 2;
            gates[i] = config.Bind(section, $"Phase{n}At", shares[i],
                new ConfigDescription("", new AcceptableValueRange<float>(.01f, .99f)));
        }
    }

    /// <summary>The phase count: 1 plus the configured gates.</summary>
    public int Count => gates.Length + 1;

    /// <summary>The health share at which <paramref name="phase"/> begins (from phase 2);
    /// 1 for phase 1 and for phases beyond the configured count.</summary>
    public float At(int phase) => (phase >= 2 && phase - 2 < gates.Length) ? gates[phase - 2].Value : 1f;

    /// <summary>The highest phase above <paramref name="current"/> whose gate the health
    /// has reached (0: none).</summary>
    public int Due(int current, int hp, int maxHp)
    {
        // Scanning from the last phase down lets a big hit skip phases. With gates 0.66 and 0.33,
        // maxHp 300 and hp 90 in phase 1, phase 3's line of 99 is checked first, so 3 is returned.
        for (var p = Count; p > current; p--)
            if (hp <= Mathf.RoundToInt(maxHp * At(p)))
                return p;
        return 0;
    }

    /// <summary>The phase's health band [min..max] in health points for a maxHp fight:
    /// from its own gate down to just above the next phase's gate (1 for the last).</summary>
    public (int min, int max) Band(int phase, int maxHp)
    {
        var max = phase <= 1 ? maxHp : Mathf.RoundToInt(maxHp * At(phase));
        // With gates 0.66 and 0.33 and maxHp 300, phase 1 spans 199..300, phase 2 spans 100..198
        // and phase 3 spans 1..99.
        var min = phase >= Count ? 1 : Mathf.RoundToInt(maxHp * At(phase + 1)) + 1;
        return (min, max);
    }
}
