/*
 * Stand-in for the game's own types: TMProOld.TextAlignmentOptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace TMProOld
{
    public enum TextAlignmentOptions
    {
        Top,
    }
}
