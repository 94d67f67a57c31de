/*
 * Stand-in for the game's own types: DarknessRegion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public static class DarknessRegion
{
    public static void SetDarknessLevel(int level) {  }
    public static int GetDarknessLevel() => default;
}
