/*
 * Stand-in for the game's own types: TeamCherry.Localization.Language — the game's text lookup,
 * which here has no sheets and gives the key back as the text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
namespace TeamCherry.Localization
{
    /// <summary>The game's text, by sheet and key.</summary>
    public static class Language
    {
        /// <summary>The text under the key in the sheet: no sheets are loaded here, so the key itself.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Get(string key, string sheetTitle) => key;
    }
}
