/*
 * One entry on his move menus, and the ranges the menus answer. A move hands the kit's menus an
 * Offer: its name, the event that starts it, the state that event leads to, the ranges it is
 * offered in and its weight for a phase, which the menus read each time he picks.
 */
using System;

namespace Bonemaster.Boss;

/// <summary>
/// Where the hero is when he picks: close, far, above him, or on a wall.
/// </summary>
[Flags]
internal enum Ranges
{
    Close = 1,
    Far = 2,
    Above = 4,
    Wall = 8,
    All = Close | Far | Above | Wall,
}

/// <summary>
/// A move on his menus: picked by <see cref="Event"/>, which leads to <see cref="To"/>, in the
/// given ranges, with a weight per phase, at most <see cref="MaxInARow"/> times running, and forced
/// once it has been passed over <see cref="ForcedAfter"/> times.
/// </summary>
internal sealed class Offer(string name, string evt, string to, Ranges ranges, Func<int, float> weight,
                            int maxInARow = 2, int forcedAfter = 14, Func<float> from = null)
{
    /// <summary>The move; misses are counted under it.</summary>
    public readonly string Name = name;
    public readonly string Event = evt;
    public readonly string To = to;
    public readonly Ranges Ranges = ranges;
    /// <summary>The weight in a phase, read at each pick.</summary>
    public readonly Func<int, float> Weight = weight;
    public readonly int MaxInARow = maxInARow;
    public readonly int ForcedAfter = forcedAfter;
    /// <summary>The distance the move backs off to before it starts; null for none.</summary>
    public readonly Func<float> From = from;
}
