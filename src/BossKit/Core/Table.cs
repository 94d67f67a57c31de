/*
 * Builds a SendRandomEventV4 from a list of options and appends it, behind a refresh step, to a
 * state's existing actions. Weights are sampled once at install and again by the refresh lambda,
 * which also decides forcing. Without shared counts, the picker's own miss limits force moves.
 * With them, the lambda zeroes every weight but the most overdue move's, then counts a miss for
 * every named move. SharedCounts holds those per-move miss counts across pickers.
 */
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;

namespace BossKit.Core;

/// <summary>
/// One of a boss's choices: an event, a weight, how often it may come in a row, and after
/// how many misses it is forced.
/// </summary>
internal readonly struct Option(string evt, Func<float> weight, int maxInARow, int forcedAfter,
                                string move = null) {
    public readonly string Event = evt;
    public readonly Func<float> Weight = weight;
    public readonly int MaxInARow = maxInARow;
    /// <summary>
    /// Used as the picker's miss limit, and as the default ceiling when counts are shared.
    /// </summary>
    public readonly int ForcedAfter = forcedAfter;

    /// <summary>The move the option counts misses under, shared between pickers that name it.</summary>
    public readonly string Move = move;
}

/// <summary>
/// Miss counts per move, shared between the pickers that offer it.
/// </summary>
internal sealed class SharedCounts {
    private readonly Dictionary<string, int> missed = new();

    /// <summary>Told the event forced and the misses its move had.</summary>
    public Action<string, int> Forced { get; set; }

    /// <summary>The misses after which a move is forced; by default the option's own.</summary>
    public Func<string, int, int> ForcedAfter = (_, fallback) => fallback;

    /// <summary>One more miss for the move.</summary>
    public void Skipped(string move) => missed[move] = Missed(move) + 1;

    /// <summary>The move came up.</summary>
    public void Began(string move) => missed[move] = 0;

    public int Missed(string move) => missed.TryGetValue(move, out int n) ? n : 0;
}

/// <summary>Installs a boss's choices in a state as a stock picker.</summary>
internal static class Table {
    /// <summary>Installs the state's choices as a table, leaving what was already there.</summary>
    public static SendRandomEventV4 Add(FsmState state, params Option[] options) =>
        Add(state, false, options);

    /// <summary>See <see cref="Add(FsmState, Option[])"/>.</summary>
    public static SendRandomEventV4 Add(FsmState state, bool capsInWeights, params Option[] options) =>
        Add(state, capsInWeights, null, options);

    /// <summary>
    /// Installs the state's choices as a table, leaving what was already there. Weights are
    /// read again each time the state is entered; with <paramref name="shared"/> the move that
    /// has missed most past its ceiling is forced, and every named move counts a miss.
    /// </summary>
    public static SendRandomEventV4 Add(FsmState state, bool capsInWeights, SharedCounts shared,
                                        params Option[] options) {
        SendRandomEventV4 picker = new();
        picker.Reset();
        int n = options.Length;
        picker.events = new FsmEvent[n];
        picker.weights = new FsmFloat[n];
        picker.eventMax = new FsmInt[n];
        picker.missedMax = new FsmInt[n];
        for (int i = 0; i < n; i++) {
            picker.events[i] = FsmEvent.GetFsmEvent(options[i].Event);
            picker.weights[i] = new FsmFloat { Value = options[i].Weight() };
            // With capsInWeights, the picker's in-a-row cap is lifted for every option.
            picker.eventMax[i] = new FsmInt { Value = capsInWeights ? int.MaxValue : options[i].MaxInARow };
            picker.missedMax[i] = new FsmInt { Value = options[i].ForcedAfter };
        }
        picker.activeBool = new FsmBool { UseVariable = true };

        Do refresh = new() {
            What = "",
            Enter = () => {
                int forced = -1, most = int.MinValue;
                for (int i = 0; i < n; i++) {
                    // Negative weights are clamped to zero here, though the value read at install
                    // is used as is.
                    float w = Math.Max(0f, options[i].Weight());
                    picker.weights[i].Value = w;
                    // Miss limits are lifted when shared counts do the forcing, and for
                    // zero-weight options so that they are never forced.
                    picker.missedMax[i].Value = shared != null || w <= 0 ? int.MaxValue : options[i].ForcedAfter;
                    string move = options[i].Move;
                    if (shared == null || move == null || w <= 0) continue;
                    // How far past its ceiling the move is: missed 5 with ceiling 3 gives 2. The
                    // strict comparison keeps the earlier option on a tie.
                    int over = shared.Missed(move) - shared.ForcedAfter(move, options[i].ForcedAfter);
                    if (over >= 0 && over > most) {
                        most = over;
                        forced = i;
                    }
                }
                if (forced >= 0) {
                    for (int i = 0; i < n; i++)
                        if (i != forced) picker.weights[i].Value = 0;
                    shared.Forced?.Invoke(options[forced].Event, shared.Missed(options[forced].Move));
                }
                // Every named move counts a miss, the chosen one included, until Began sets it
                // back to zero. A move named by two options gains two.
                if (shared != null)
                    foreach (Option o in options)
                        if (o.Move != null) shared.Skipped(o.Move);
            },
        };
        // Existing actions stay first, and the refresh sits directly before the picker.
        state.Actions = new List<FsmStateAction>(state.Actions) { refresh, picker }.ToArray();
        return picker;
    }
}
