/*
 * Binds every option of the mod to two BepInEx config files, one for players and one for
 * development. Each entry is kept in a static field that other code reads through its Value. Bind
 * must run before any of those fields is read. Ranges and the shade list are enforced by BepInEx's
 * acceptable-value checks, while the needle scale is free text. The hitch-logging flag is also
 * copied into a clock switch, both at bind time and whenever it changes.
 */
namespace Bonemaster;

using BepInEx.Configuration;

/// <summary>
/// How he fights, and where he stands. Bound once, at load.
/// </summary>
internal static class Settings
{
    /// <summary>
    /// Each entry stays null until Bind assigns it; the null-forgiving initialiser only quiets the
    /// nullable checks, so reading Value any earlier throws.
    /// </summary>
    public static ConfigEntry<bool> Enabled = null!;
    public static ConfigEntry<bool> Sharp = null!;
    public static ConfigEntry<bool> Abandoned = null!;
    public static ConfigEntry<bool> AlwaysHis = null!;
    public static ConfigEntry<float> PlaceAt = null!;
    public static ConfigEntry<float> LeaveAfter = null!;
    public static ConfigEntry<float> StartLineX = null!;
    public static ConfigEntry<float> ScarfLean = null!;
    public static ConfigEntry<float> ScarfSat = null!;
    public static ConfigEntry<float> ScarfGain = null!;
    public static ConfigEntry<int> Health = null!;
    public static ConfigEntry<int> BladeDamage = null!;
    public static ConfigEntry<string> NeedleScale = null!;
    public static ConfigEntry<string> Shade = null!;
    public static ConfigEntry<bool> LiveRecipes = null!;
    public static ConfigEntry<bool> LogNotes = null!;
    public static ConfigEntry<bool> LogHitches = null!;
    public static ConfigEntry<bool> AnyHitStuns = null!;

    /// <summary>
    /// Sections 1 to 3 go to config and section 9 to development, and each entry is saved in the
    /// file it was bound to.
    /// </summary>
    public static void Bind(ConfigFile config, ConfigFile development)
    {
        // The corpse code reads this only when Karmelita's room loads, which is why turning it off
        // takes effect from the next room load.
        Enabled = config.Bind("1. General", "Enabled", true,
            "Once Karmelita is beaten, his corpse lies beside her remains in her room. Play the Elegy beside "
            + "him to enter his version of her memory and fight him; her own memory stays hers. Off: the game "
            + "as it is (from the next room load).");
        // BepInEx clamps values outside the range, so a hand-edited 1.2 is read as 0.9.
        PlaceAt = config.Bind("2. Arena", "PlaceAt", 0.7f,
            new ConfigDescription(
                "Where he stands, as a share of the way across the arena from the side you come in by.",
                new AcceptableValueRange<float>(0.3f, 0.9f)));
        LeaveAfter = config.Bind("2. Arena", "LeaveAfterSeconds", 3f,
            new ConfigDescription(
                "After his death scene, how long until the memory fades and you wake in Karmelita's room.",
                new AcceptableValueRange<float>(1f, 10f)));
        Abandoned = config.Bind("2. Arena", "Abandoned", true,
            "Her theatre abandoned: no Karmelita dancing, no Skarr audience, its lamps and stage dark, and "
            + "his own music. Off: the theatre as the game has it, Karmelita dancing behind the fight to her "
            + "music (from the next room load).");
        Health = config.Bind("3. Boss", "Health", 1800,
            new ConfigDescription(
                "His health (Karmelita has 1500, Lost Lace 1800). His phases begin at shares of it.",
                new AcceptableValueRange<int>(100, 3000)));
        // This is stored as raw text with no value check, so a malformed list is still accepted at
        // bind time. It is meant as five comma-separated factors, one per needle level in order.
        NeedleScale = config.Bind("3. Boss", "NeedleDamageByLevel", "1.50, 1.25, 1.10, 1.00, 1.00",
            "How much of a needle hit he takes at each needle level (5 / 9 / 13 / 17 / 21 damage), as the "
            + "game's bosses scale it (tools by their own upgrade level). The default is Karmelita's, with "
            + "whole hits at the last level.");
        BladeDamage = config.Bind("3. Boss", "BladeDamage", 2,
            new ConfigDescription(
                "Masks each strike of his blade takes (his cuts, his dashes and his dive). His bones always "
                + "take 2, touching him 1.",
                new AcceptableValueRange<int>(1, 3)));
        ScarfLean = config.Bind("3. Boss", "ScarfLean", 75f,
            new ConfigDescription(
                "With a Scarf shade: how far his scarf's olive leans toward green (degrees).",
                new AcceptableValueRange<float>(0f, 90f)));
        ScarfSat = config.Bind("3. Boss", "ScarfSat", 1.4f,
            new ConfigDescription("With a Scarf shade: his scarf's colour strength.",
                new AcceptableValueRange<float>(0.5f, 3f)));
        ScarfGain = config.Bind("3. Boss", "ScarfGain", 0.9f,
            new ConfigDescription("With a Scarf shade: his scarf's lightness (lower is deeper).",
                new AcceptableValueRange<float>(0.5f, 2f)));
        // Only the four listed strings are accepted; BepInEx replaces any other text with the
        // first, Stock, not the default Hero.
        Shade = config.Bind("3. Boss", "Shade", "Hero",
            new ConfigDescription(
                "His colours: Stock (as the game draws him); Hero (deeper, in the shading Karmelita and "
                + "Hornet wear); Scarf (his scarf green); Hero+Scarf. From the next room load.",
                new AcceptableValueList<string>("Stock", "Hero", "Scarf", "Hero+Scarf")));
        Sharp = config.Bind("3. Boss", "SharpDrawings", true,
            "His drawings redrawn at twice the detail for his larger size, as his first fight of a session "
            + "loads (about 128 MB more video memory). Off: his drawings as the game has them, a little soft "
            + "at his size (from the next room load).");
        // These development entries have empty descriptions and are bound to the second file.
        LiveRecipes = development.Bind("9. Development", "LiveRecipes", false, "");
        LogNotes = development.Bind("9. Development", "LogNotes", false, "");
        LogHitches = development.Bind("9. Development", "LogHitches", false, "");
        // This copies the flag into the clock switch now. The handler then re-reads Value on every
        // change, so editing LogHitches at run time switches the clock without a reload.
        BossKit.Core.Clock.On = LogHitches.Value;
        LogHitches.SettingChanged += (_, _) => BossKit.Core.Clock.On = LogHitches.Value;
        AnyHitStuns = development.Bind("9. Development", "AnyHitStuns", false, "");
        AlwaysHis = development.Bind("9. Development", "AlwaysHis", false, "");
        StartLineX = development.Bind("9. Development", "StartLineX", 0f, "");
    }
}
