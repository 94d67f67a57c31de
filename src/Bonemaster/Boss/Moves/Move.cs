/*
 * Base for each boss move. Bind reads the move's Enabled, Weights and optional RangeFrom entries
 * from its own cfg section, Prepare lets the band prebuild before the move's own extras, and Build
 * adds the move's states to the kit and registers one or two Offers on the kit's menus. Each
 * Offer's weight is a closure that calls WeightIn for the phase it is given, and it yields zero
 * while Fits fails. Bind must run before Build, since Build reads On and the weights entry.
 */
using System;
using System.Linq;
using BepInEx.Configuration;
using BossKit.Fight;

namespace Bonemaster.Boss.Moves;

/// <summary>
/// One move of his: a part that builds its states on the kit and enters the
/// menu with an Offer. Enabled, Weights and RangeFrom are the settings every
/// move has.
/// </summary>
internal abstract class Move : Part<Kit>
{
    /// <summary>
    /// Most picks in a row for the wall entry, used there in place of MaxInARow.
    /// </summary>
    private const int WallMostRunning = 2;

    /// <summary>
    /// Whether he uses this move at all: yes, by default.
    /// </summary>
    protected ConfigEntry<bool> On;
    /// <summary>
    /// Comma-separated weights, one per phase starting with phase one, parsed by WeightIn.
    /// </summary>
    ConfigEntry<string> weights;

    /// <summary>
    /// The distance from which this move answers; only bound when the move
    /// has a band default above zero.
    /// </summary>
    ConfigEntry<float> band;

    /// <summary>
    /// The move's own cfg section.
    /// </summary>
    protected abstract string Section { get; }

    /// <summary>
    /// The menu event handed to the kit.
    /// </summary>
    public abstract string Event { get; }

    /// <summary>
    /// The first state of the sequence.
    /// </summary>
    public abstract string First { get; }

    /// <summary>
    /// Default text of the Weights entry, in the comma-separated form WeightIn parses.
    /// </summary>
    protected abstract string DefaultWeights { get; }

    /// <summary>
    /// Builds the move's states. False: what it needs isn't there, and the
    /// move is left out of the menu.
    /// </summary>
    protected abstract bool BuildStates(Kit k);

    /// <summary>
    /// The ranges the move is offered in: close and far by default.
    /// </summary>
    protected virtual Ranges In => Ranges.Close | Ranges.Far;

    /// <summary>
    /// How often in a row the move may be picked.
    /// </summary>
    protected virtual int MaxInARow => 2;

    /// <summary>
    /// After how many other picks the move is forced.
    /// </summary>
    protected virtual int ForcedAfter => 14;

    /// <summary>
    /// Zero: no RangeFrom setting. A move carrying a band defaults it here.
    /// </summary>
    protected virtual float BandDefault => 0;

    /// <summary>
    /// Whether the move fits where he is now. Default true.
    /// </summary>
    protected virtual bool Fits(Kit k) => true;

    /// <summary>
    /// True to also carry an entry on the Wall range: weight one whenever the
    /// phase's weight is above zero and FitsWall holds.
    /// </summary>
    protected virtual bool AnswersWall => false;

    /// <summary>
    /// Whether it fits while he is against a wall. False drops the entry.
    /// </summary>
    protected virtual bool FitsWall(Kit k) => true;

    /// <summary>
    /// False before Bind has run, because On is still null then.
    /// </summary>
    public bool Enabled => On is not null && On.Value;

    public sealed override void Bind(ConfigFile config)
    {
        On = config.Bind(Section, "Enabled", true, "");
        weights = config.Bind(Section, "Weights", DefaultWeights, "");
        // A zero BandDefault binds no RangeFrom entry, so band stays null and Build offers the
        // move without a band state; the entry is kept between 0 and 20.
        if (BandDefault > 0)
            band = config.Bind(Section, "RangeFrom", BandDefault,
                new ConfigDescription("", new AcceptableValueRange<float>(0, 20)));
        BindMore(config);
    }

    /// <summary>
    /// The cfg a move carries beyond the three.
    /// </summary>
    protected virtual void BindMore(ConfigFile config)
    {
    }

    public sealed override void Prepare(Kit k)
    {
        // Same test as Bind, so the band is prepared exactly when its entry exists.
        if (BandDefault > 0) Band.Prepare(k, Name);
        PrepareStates(k);
    }

    /// <summary>
    /// What a move prebuilds beyond its sequence.
    /// </summary>
    protected virtual void PrepareStates(Kit k)
    {
    }

    public sealed override void Build(Kit k)
    {
        if (!On.Value) return;
        // A disabled move, or one whose states could not be built, adds no Offer and so never
        // appears on the menu.
        if (!BuildStates(k)) return;
        // With a RangeFrom setting, the band's state leads into the move.
        var event_ = band is null ? First : Band.Build(k, Name, First, () => band.Value);
        // Handed over as a closure rather than a value, so each call reads the entry's current
        // setting.
        var from = band is null ? null : (Func<float>)(() => band.Value);
        k.Menus.Add(new Offer(Name, Event, event_, In, phase => Fits(k) ? WeightIn(phase) : 0,
            MaxInARow, ForcedAfter, from));
        // The wall entry has a flat weight of one instead of the phase weight, allows at most
        // WallMostRunning picks in a row, and carries no band.
        if (AnswersWall)
            k.Menus.Add(new Offer(Name, Event, event_, Ranges.Wall,
                phase => WeightIn(phase) > 0 && FitsWall(k) ? 1 : 0, WallMostRunning, ForcedAfter, null));
    }

    /// <summary>
    /// The cfg weight for his phase; the last one given holds for later phases.
    /// Read on every call, so edits to the file take effect.
    /// </summary>
    protected float WeightIn(int phase)
    {
        // Parsing the entry on every call means an edited Weights value takes effect without
        // rebuilding; an empty string splits into one empty stage.
        var stages = (weights.Value ?? "").Split(',');
        // Phases below one count as one, and phases past the list use its last entry: with "3,
        // 1.5", phase 0 gives index 0 (weight 3) and phase 5 gives min(5, 2) - 1 = 1 (weight 1.5).
        int at = Math.Min(Math.Max(phase, 1), stages.Length) - 1;
        // Invariant culture makes the dot the decimal separator on every system; a blank or
        // unparseable stage gives weight zero, which keeps the move off the menu in that phase.
        return at < 0 || !float.TryParse(stages[at].Trim(),
                   System.Globalization.NumberStyles.Float,
                   System.Globalization.CultureInfo.InvariantCulture, out var weight)
            ? 0
            : weight;
    }
}
