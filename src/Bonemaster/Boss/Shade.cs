/*
 * Turns a setting string and a flag into a Repaint component on the body, and adds nothing when no
 * look or scale applies.
 */
using BepInEx.Logging;
using BossKit.Core;
using UnityEngine;

namespace Bonemaster.Boss
{
    internal static class Shade
    {
        /// <summary>Repaints the body's sprite: the hero keyword, the scarf
        /// recolour, and/or double scale when "sharp" is set.</summary>
        public static void Apply(GameObject body, string setting, bool sharp)
        {
            // Only the exact strings Hero, Scarf and Hero+Scarf switch anything on; any other
            // setting leaves both false.
            bool hero = setting == "Hero" || setting == "Hero+Scarf";
            bool scarf = setting == "Scarf" || setting == "Hero+Scarf";
            if (!hero && !scarf && !sharp) return;

            Repaint paint = body.AddComponent<Repaint>();
            Scarf.Grade grade = new Scarf.Grade(Settings.ScarfLean.Value, Settings.ScarfSat.Value, Settings.ScarfGain.Value);
            // The grade suffix is added only for scarf looks, trimmed to two decimals: "Scarf"
            // with grade (0.5, 1, 1.25) gives "Bonemaster Scarf (0.5, 1, 1.25)".
            paint.Look = $"Bonemaster {setting}" + (scarf ? $" ({grade.Lean:0.##}, {grade.Sat:0.##}, {grade.Gain:0.##})" : "");

            if (hero) paint.Keywords = new[] { "IS_HERO" };
            if (scarf) paint.Paint = (px, w, h) => Scarf.Paint(px, w, h, grade);
            if (sharp) paint.Scale = 2;

        }
    }
}
