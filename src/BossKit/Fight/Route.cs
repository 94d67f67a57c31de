/*
 * A branch state that picks where a move goes next. Start adds the branch; After also repoints
 * the given transitions of an existing state into it. The builder lists the ways out: gates and
 * When conditions, tried in order on entry, and weighted rolls, among them Continue, the way its
 * FINISHED takes. Build adds the transitions and one action that tries the gates, then a forced
 * outcome if practice names one, then the When conditions; when none of them sends an event, the
 * stock picker that Table installs after it rolls among the weighted ways.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BossKit.Core;
using HutongGames.PlayMaker;
using Silksong.FsmUtil;

namespace BossKit.Fight;

/// <summary>
/// A move's branch: hard gates first, then conditions, then a weighted roll, each way an event
/// that leads to a state.
/// </summary>
internal sealed class Route
{
    private const string Finished = "FINISHED";

    private readonly Rig k;
    private readonly FsmState branch;
    private readonly List<(string Event, Func<bool> When, string Note)> gates = new();
    private readonly List<(string Event, Func<bool> When, string Note)> whens = new();
    private readonly List<Option> rolls = new();
    /// <summary>Each way's event to its state; the first way given for an event decides.</summary>
    private readonly Dictionary<string, string> ways = new();

    /// <summary>
    /// Handed the outcomes a practice may force (every way but the gates), it names one or null.
    /// A named outcome whose state the machine lacks is passed over.
    /// </summary>
    public Func<IReadOnlyCollection<string>, string> Forced;

    /// <summary>The branch state's name.</summary>
    public string BranchState => branch.Name;

    private Route(Rig k, string move, string branch)
    {
        this.k = k;
        this.branch = k.New(move, branch);
    }

    /// <summary>A new branch state, which something else has to lead into.</summary>
    public static Route Start(Rig k, string move, string branch) => new(k, move, branch);

    /// <summary>A new branch state that the given events of <paramref name="from"/> now lead to.</summary>
    public static Route After(Rig k, string move, string branch, string from, params string[] events)
    {
        var route = new Route(k, move, branch);
        foreach (var evt in events) k.Fsm.ChangeTransition(from, evt, branch);
        return route;
    }

    /// <summary>A way taken whenever its condition holds, before anything else, practice included.</summary>
    public Route Gate(string evt, string to, Func<bool> when, string note = null)
    {
        gates.Add((evt, when, note));
        ways.TryAdd(evt, to);
        return this;
    }

    /// <summary>A way taken when its condition holds, tried after the gates in the order given.</summary>
    public Route When(string evt, string to, Func<bool> when, string note = null)
    {
        whens.Add((evt, when, note));
        ways.TryAdd(evt, to);
        return this;
    }

    /// <summary>A way in the roll, its weight read at each entry.</summary>
    public Route Roll(string evt, string to, Func<float> weight, int maxInARow = 99, int forcedAfter = 99)
    {
        rolls.Add(new Option(evt, weight, maxInARow, forcedAfter));
        ways.TryAdd(evt, to);
        return this;
    }

    /// <summary>The roll's way on to the rest of the move, through the branch's FINISHED.</summary>
    public Route Continue(string to, Func<float> weight, int maxInARow = 99, int forcedAfter = 99) =>
        Roll(Finished, to, weight, maxInARow, forcedAfter);

    /// <summary>Adds the ways to the branch state.</summary>
    public Route Build()
    {
        foreach (var (evt, to) in ways) branch.AddTransition(evt, to);
        var outcomes = whens.Select(w => w.Event).Concat(rolls.Select(r => r.Event)).Distinct().ToArray();
        branch.AddAction(new Do
        {
            What = "",
            Enter = () =>
            {
                foreach (var gate in gates)
                    if (gate.When()) { Take(gate.Event, gate.Note); return; }
                if (Forced?.Invoke(outcomes) is { } forced && ways.TryGetValue(forced, out var to)
                    && k.Fsm.Fsm.GetState(to) != null)
                {
                    Take(forced, "forced");
                    return;
                }
                foreach (var when in whens)
                    if (when.When()) { Take(when.Event, when.Note); return; }
            },
        });
        if (rolls.Count > 0) Table.Add(branch, rolls.ToArray());
        return this;
    }

    private void Take(string evt, string note)
    {
        if (Kit.LogNotes())
            Kit.Log.LogInfo($"{k.Self.name}: {BranchState} {evt}" + (string.IsNullOrEmpty(note) ? "" : $" ({note})"));
        k.Fsm.SendEvent(evt);
    }
}
