/*
 * Adds PlayMaker pieces for timed finishes and for reading the stock random-event pickers. After
 * reads its duration from a delegate on entering, adds up frame time, then finishes through the
 * state's own FINISHED transition. StockPicker gives the several unrelated SendRandomEvent
 * versions one shape, exposing their events, weights and, where present, miss limits. Its static
 * helpers list, search and describe the pickers in a state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BossKit.Core;

/// <summary>
/// FSM pieces. Some states want to end after a while, and there is no stock action for
/// "after however long this turned out to be": the time is read when the state is entered.
/// </summary>
internal static class Steps {
    /// <summary>Finish after a seconds value read when the state is entered, sending
    /// whatever event the state already has the finish going through. Finishing through a
    /// transition the state already has means its exit and everything queued after it runs.</summary>
    public static After After(Func<float> seconds) => new() { Read = seconds };

    /// <summary>A stock Wait action, reset.</summary>
    public static Wait Wait(float seconds) {
        Wait w = new();
        // Reset comes first because it puts the action's fields back to their defaults, which
        // would wipe the time and event if they were set before it.
        w.Reset();
        w.time = seconds;
        w.finishEvent = FsmEvent.Finished;
        return w;
    }
}

/// <summary>Finishes its state a number of seconds after it is entered.</summary>
internal sealed class After : FsmStateAction {
    /// <summary>
    /// Called once per entry, so the duration can differ from one visit to the next.
    /// </summary>
    public Func<float> Read { get; set; }
    private float t, until;

    public override void OnEnter() {
        t = 0;
        // A null delegate gives zero, and zero or less finishes on entry without waiting a frame.
        until = Read?.Invoke() ?? 0;
        if (until <= 0) Done();
    }

    public override void OnUpdate() {
        t += Time.deltaTime;
        // Time.deltaTime is scaled game time, so a slowed clock stretches the wait.
        if (t >= until) Done();
    }

    private void Done() {
        Finish();
        FsmEvent e = null;
        // Looks up the FINISHED transition's own event object. When the state has no such
        // transition, the global Finished event is sent.
        foreach (FsmTransition tr in State.Transitions)
            if (tr.EventName == FsmEvent.Finished.Name) { e = tr.FsmEvent; break; }
        Fsm.Event(e ?? FsmEvent.Finished);
    }
}

/// <summary>
/// Reading a state's stock picker. A state may carry several of them, each with its own
/// events, weights and miss counts, and they have no common base.
/// </summary>
internal sealed class StockPicker {
    public readonly FsmStateAction Action;
    public readonly FsmEvent[] Events;
    public readonly FsmFloat[] Weights;
    public readonly FsmInt[] MissedMax;

    private StockPicker(FsmStateAction action, FsmEvent[] events, FsmFloat[] weights, FsmInt[] missedMax) {
        Action = action;
        Events = events ?? [];
        Weights = weights ?? [];
        // Left null for the older versions, which have no miss counts, so callers must check
        // before indexing.
        MissedMax = missedMax;
    }

    public static StockPicker Of(FsmStateAction a) => a switch {
        SendRandomEventV4 x => new(x, x.events, x.weights, x.missedMax),
        SendRandomEventV3ActiveBool x => new(x, x.events, x.weights, x.missedMax),
        SendRandomEventV3 x => new(x, x.events, x.weights, x.missedMax),
        SendRandomEventV2 x => new(x, x.events, x.weights, null),
        SendRandomEvent x => new(x, x.events, x.weights, null),
        _ => null,
    };

    public static List<StockPicker> In(FsmState state) {
        List<StockPicker> all = new();
        if (state?.Actions == null) return all;
        foreach (FsmStateAction a in state.Actions) {
            StockPicker p = Of(a);
            if (p != null) all.Add(p);
        }
        return all;
    }

    public static bool AnyLive(FsmState state) => In(state).Exists(p => p.Action.Enabled);

    /// <summary>The picker in the state that offers <paramref name="evt"/>: the first enabled
    /// one, or else the first switched-off one.</summary>
    public static StockPicker Offering(FsmState state, string evt) {
        StockPicker fallback = null;
        foreach (StockPicker p in In(state)) {
            if (p.IndexOf(evt) < 0) continue;
            if (p.Action.Enabled) return p;
            fallback ??= p;
        }
        return fallback;
    }

    /// <summary>The option's index into Weights and MissedMax, or -1 if the action has no such option.</summary>
    public int IndexOf(string evt) {
        int i = Array.FindIndex(Events, e => e != null && e.Name == evt);
        // Returns -1 both when the event is absent and when it lies past the weights array. With
        // three events and two weights, the third event gives -1.
        return i < Weights.Length ? i : -1;
    }

    public string Kind => Action.GetType().Name;

    public override string ToString() => $"{Kind} [{string.Join(", ",
        Events.Select(e => e != null ? e.Name : "none"))}]" + (Action.Enabled ? "" : " (off)");

    /// <summary>Plain words for what a state's stock pickers offer, for the dump.</summary>
    public static string Describe(FsmState state) {
        if (state?.Actions == null || state.Actions.Length == 0) return "no actions";
        List<string> parts = [];
        foreach (FsmStateAction a in state.Actions)
            if (a != null) parts.Add(Of(a)?.ToString() ?? a.GetType().Name + (a.Enabled ? "" : " (off)"));
        return string.Join(", ", parts);
    }
}
