/*
 * Stand-in for the game's own types: TeamCherry.Localization.Language.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace TeamCherry.Localization
{
    public static class Language
    {
        public static string Get(string key, string sheetTitle) => default;
    }
}
