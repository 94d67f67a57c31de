/*
 * The shape every piece of a boss's fight takes. A part reads its settings once (Bind), then,
 * each time the boss's machine is built, makes ready (Prepare) and rewrites the machine (Build).
 * The interface takes the rig contravariantly, so a part written against the plain Rig also sits
 * in a list of parts for a boss's own rig.
 */
using BepInEx.Configuration;

namespace BossKit.Fight;

/// <summary>
/// One piece of a boss's fight: a move, or something that is not a move, built onto the rig
/// <typeparamref name="TRig"/> or any rig derived from it.
/// </summary>
internal interface IPart<in TRig> where TRig : Rig
{
    /// <summary>The part's name, also the name its states are grouped under.</summary>
    string Name { get; }

    /// <summary>Reads the part's settings; runs once, before any build.</summary>
    void Bind(ConfigFile config);

    /// <summary>Makes ready on the machine before any part builds.</summary>
    void Prepare(TRig k);

    /// <summary>Rewrites the machine.</summary>
    void Build(TRig k);
}

/// <summary>
/// A part with nothing to bind or prepare unless it says so.
/// </summary>
internal abstract class Part<TRig> : IPart<TRig> where TRig : Rig
{
    public abstract string Name { get; }

    public virtual void Bind(ConfigFile config)
    {
    }

    public virtual void Prepare(TRig k)
    {
    }

    public abstract void Build(TRig k);
}

/// <summary>
/// A part that needs nothing beyond the plain rig, so it serves any boss.
/// </summary>
internal abstract class Part : Part<Rig>
{
}
