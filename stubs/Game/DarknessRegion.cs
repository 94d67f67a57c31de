/*
 * Stand-in for the game's own types: DarknessRegion — the room's darkness level, held.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>The room's darkness.</summary>
public static class DarknessRegion
{
    private static int level;
    /// <summary>Sets the darkness level.</summary>
    public static void SetDarknessLevel(int level) => DarknessRegion.level = level;
    /// <summary>The darkness level last set.</summary>
    public static int GetDarknessLevel() => level;
}
