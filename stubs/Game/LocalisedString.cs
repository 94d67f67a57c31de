/*
 * Stand-in for the game's own types: TeamCherry.Localization.LocalisedString.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace TeamCherry.Localization
{
    public struct LocalisedString
    {
        public string Key;
    }
}
