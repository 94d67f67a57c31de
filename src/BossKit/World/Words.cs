/*
 * Gives the game's text lookup lines of the kit's own. Set registers a line under a sheet and a
 * key; a Harmony postfix on the game's reader hands that line back whenever the same sheet and key
 * are asked for, and leaves every other answer as the game gave it. The host patches this class.
 */
using System.Collections.Generic;

namespace BossKit.World;

/// <summary>
/// Lines registered under a sheet and key, answered in place of the game's own text.
/// </summary>
[HarmonyLib.HarmonyPatch]
internal static class Words
{
    /// <summary>
    /// Keyed by sheet and key together; a second Set under the same pair replaces the line.
    /// </summary>
    private static readonly Dictionary<(string Sheet, string Key), string> lines = new();

    /// <summary>Registers a line: the game's reader answers it for this sheet and key.</summary>
    public static void Set(string sheet, string key, string text) => lines[(sheet, key)] = text;

    /// <summary>
    /// The game's reader, Get(key, sheet): a registered pair is answered with its line. The
    /// arguments are taken by position, so the reader's own parameter names don't matter.
    /// </summary>
    [HarmonyLib.HarmonyPostfix,
     HarmonyLib.HarmonyPatch(
        typeof(TeamCherry.Localization.Language),
        nameof(TeamCherry.Localization.Language.Get),
        new System.Type[] { typeof(string), typeof(string) })]
    private static void Get(string __0, string __1, ref string __result)
    {
        if (__0 == null || __1 == null) return;
        if (lines.TryGetValue((__1, __0), out var line)) __result = line;
    }
}
