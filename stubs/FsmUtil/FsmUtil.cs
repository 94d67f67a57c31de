/*
 * Stand-in for Silksong.FsmUtil's helpers: Silksong.FsmUtil.FsmUtil — extension methods that rewrite
 * machines: add states, add or insert actions (tied to their state), add transitions and global
 * transitions (registering their event with the machine), repoint or find transitions, find states
 * (MustGetState throws when one is missing) and find actions by type.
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
            Fsm fsm = state.Fsm;
            FsmEvent e = Known(fsm, eventName);
            state.Transitions = [.. state.Transitions ?? [], new FsmTransition { FsmEvent = e, ToState = toState, ToFsmState = fsm?.GetState(toState) }];
            return e;
        }

        /// <summary>Adds an empty state of that name to the machine and returns it.</summary>
        public static FsmState AddState(this PlayMakerFSM fsm, string stateName)
        {
            var state = new FsmState(fsm.Fsm) { Name = stateName };
            fsm.Fsm.States = [.. fsm.Fsm.States, state];
            return state;
        }

        /// <summary>Adds a global transition on the event (made if new, and added to the machine's events)
        /// to the named state; returns the event.</summary>
        public static FsmEvent AddGlobalTransition(this PlayMakerFSM fsm, string globalEventName, string toState)
        {
            Fsm f = fsm.Fsm;
            FsmEvent e = Known(f, globalEventName);
            f.GlobalTransitions = [.. f.GlobalTransitions ?? [], new FsmTransition { FsmEvent = e, ToState = toState, ToFsmState = f.GetState(toState) }];
            return e;
        }

        /// <summary>The event of that name, added to the machine's events if they lack it.</summary>
        private static FsmEvent Known(Fsm fsm, string eventName)
        {
            FsmEvent e = FsmEvent.GetFsmEvent(eventName);
            if (fsm != null && !Array.Exists(fsm.Events ?? [], x => x != null && x.Name == eventName))
                fsm.Events = [.. fsm.Events ?? [], e];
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
