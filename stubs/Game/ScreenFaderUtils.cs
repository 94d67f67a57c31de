/*
 * Stand-in for the game's own types: ScreenFaderUtils.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public static class ScreenFaderUtils
{
    public static void Fade(Color startColour, Color endColour, float duration) {  }
}
