/*
 * Stand-in for Silksong.FsmUtil's helpers: Silksong.FsmUtil.FsmUtil — extension methods that rewrite
 * machines: add or insert actions (tied to their state), add transitions (registering their event
 * with the machine), repoint or find transitions, find states (MustGetState throws when one is
 * missing) and find actions by type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace Silksong.FsmUtil
{
    /// <summary>Helpers for rewriting PlayMaker machines.</summary>
    public static class FsmUtil
    {
        /// <summary>Appends the action to the state's actions.</summary>
        public static void AddAction(this FsmState state, FsmStateAction action)
            => state.InsertAction((state.Actions ?? []).Length, action);

        /// <summary>Adds a transition on the event (made if new, and added to the machine's events) to the
        /// named state, after the state's own; returns the event.</summary>
        public static FsmEvent AddTransition(this FsmState state, string eventName, string toState)
        {
            FsmEvent e = FsmEvent.GetFsmEvent(eventName);
            Fsm fsm = state.Fsm;
            if (fsm != null && !Array.Exists(fsm.Events ?? [], x => x != null && x.Name == eventName))
                fsm.Events = [.. fsm.Events ?? [], e];
            state.Transitions = [.. state.Transitions ?? [], new FsmTransition { FsmEvent = e, ToState = toState, ToFsmState = fsm?.GetState(toState) }];
            return e;
        }

        /// <summary>The state of that name; throws when the machine has none.</summary>
        public static FsmState MustGetState(this PlayMakerFSM fsm, string stateName)
            => fsm.Fsm.GetState(stateName)
               ?? throw new ArgumentException($"{fsm.name}'s machine \"{fsm.FsmName}\" has no state \"{stateName}\"", nameof(stateName));

        /// <summary>Puts the action at that index among the state's actions.</summary>
        public static void InsertAction(this FsmState state, int index, FsmStateAction action)
        {
            var all = new List<FsmStateAction>(state.Actions ?? []);
            all.Insert(index, action);
            state.Actions = all.ToArray();
            action.Init(state);
        }

        /// <summary>The state's first action of that type, or null.</summary>
        public static T GetFirstActionOfType<T>(this FsmState state) where T : FsmStateAction
        {
            foreach (FsmStateAction a in state.Actions ?? [])
                if (a is T t) return t;
            return null;
        }

        /// <summary>Points the named state's transition on the event to another state; false when
        /// there is no such state or transition.</summary>
        public static bool ChangeTransition(this PlayMakerFSM fsm, string stateName, string eventName, string toState)
            => fsm.Fsm.GetState(stateName)?.ChangeTransition(eventName, toState) ?? false;

        /// <summary>The state's actions of that type, in order.</summary>
        public static T[] GetActionsOfType<T>(this FsmState state) where T : FsmStateAction
        {
            var all = new List<T>();
            foreach (FsmStateAction a in state.Actions ?? [])
                if (a is T t) all.Add(t);
            return all.ToArray();
        }

        /// <summary>The state's first transition on the event, or null.</summary>
        public static FsmTransition GetTransition(this FsmState state, string eventName)
            => Array.Find(state.Transitions ?? [], t => t != null && t.EventName == eventName);

        /// <summary>Points the state's transition on the event to another state; false when it has none.</summary>
        public static bool ChangeTransition(this FsmState state, string eventName, string toState)
        {
            FsmTransition t = state.GetTransition(eventName);
            if (t == null) return false;
            t.ToState = toState;
            t.ToFsmState = state.Fsm?.GetState(toState);
            return true;
        }
    }
}
