/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.Fsm — the machine itself. It holds
 * its states, events, global transitions and variables; Start enters the start state, each frame step
 * runs the active state's actions, and an event follows the active state's transition for it, or else
 * a global one, leaving the old state and entering the new one at once. A copy made for a cloned
 * component gets its own states, actions and variables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker
{
    /// <summary>A state machine: states found by name, one active state, events followed through its
    /// transitions and then the global ones.</summary>
    public class Fsm
    {
        /// <summary>States entered in one chain of instant transitions before the machine is taken to
        /// be looping and stopped.</summary>
        private const int MaxLoops = 1000;
        private FsmState[] states = [];
        private bool started, exiting;
        private int loops, depth;

        /// <summary>The machine's name (the component's FsmName).</summary>
        public string Name { get; set; }
        /// <summary>Every state; each state set here belongs to this machine.</summary>
        public FsmState[] States
        {
            get => states;
            set { states = value ?? []; foreach (FsmState s in states) if (s != null) s.Fsm = this; }
        }
        /// <summary>The events the machine knows.</summary>
        public FsmEvent[] Events { get; set; } = [];
        /// <summary>Transitions taken from any state when the active state has none for the event.</summary>
        public FsmTransition[] GlobalTransitions { get; set; } = [];
        /// <summary>The machine's named variables.</summary>
        public FsmVariables Variables { get; set; } = new();
        /// <summary>The name of the state entered on Start.</summary>
        public string StartState { get; set; }
        /// <summary>While set, each fixed step runs OnFixedUpdate of the active state's actions.</summary>
        public bool HandleFixedUpdate { get; set; }
        /// <summary>The component running this machine.</summary>
        public PlayMakerFSM FsmComponent { get; internal set; }
        /// <summary>The object the machine is on.</summary>
        public GameObject GameObject => FsmComponent is null ? null : FsmComponent.gameObject;
        /// <summary>The state the machine is in; null before Start or once stopped.</summary>
        public FsmState ActiveState { get; private set; }
        /// <summary>The active state's name; null when there is none.</summary>
        public string ActiveStateName => ActiveState?.Name;

        /// <summary>The state of that name, or null.</summary>
        public FsmState GetState(string stateName) => Array.Find(states, s => s != null && s.Name == stateName);

        /// <summary>Follows the active state's transition for the event, or else the global one; an
        /// event nothing answers, or one sent while a state is being left, does nothing.</summary>
        public void Event(FsmEvent fsmEvent)
        {
            if (fsmEvent == null || ActiveState == null || exiting) return;
            FsmTransition t = Find(ActiveState.Transitions, fsmEvent.Name) ?? Find(GlobalTransitions, fsmEvent.Name);
            FsmState to = t == null ? null : GetState(t.ToState) ?? t.ToFsmState;
            if (to != null) SwitchTo(to);
        }

        /// <summary>Leaves the active state (if any) and enters the named one; a machine not yet
        /// started then counts as started.</summary>
        public void SetState(string stateName)
        {
            FsmState to = GetState(stateName);
            if (to == null) return;
            started = true;
            SwitchTo(to);
        }

        private static FsmTransition Find(FsmTransition[] all, string eventName)
            => Array.Find(all ?? [], t => t != null && t.EventName == eventName);

        /// <summary>Enters the start state (or else the first state), once.</summary>
        internal void Start()
        {
            if (started) return;
            started = true;
            FsmState first = GetState(StartState) ?? Array.Find(states, s => s != null);
            if (first != null) SwitchTo(first);
        }

        internal void Update() => ActiveState?.Run(a => a.OnUpdate());
        internal void FixedUpdate() { if (HandleFixedUpdate) ActiveState?.Run(a => a.OnFixedUpdate()); }
        internal void LateUpdate() => ActiveState?.Run(a => a.OnLateUpdate());

        private void SwitchTo(FsmState to)
        {
            if (depth == 0) loops = 0;
            if (++loops > MaxLoops)
            {
                Console.Error.WriteLine($"PlayMaker: {Name} looped more than {MaxLoops} times without waiting a frame (at {to.Name}); stopped");
                ActiveState = null;
                return;
            }
            if (ActiveState != null)
            {
                exiting = true;
                try { ActiveState.Exit(); }
                finally { exiting = false; }
            }
            ActiveState = to;
            depth++;
            try { to.Enter(this); }
            finally { depth--; }
        }

        /// <summary>A machine of its own for a cloned component: states, transitions, actions and
        /// variables copied, a variable shared by actions staying shared among the copies; not started.</summary>
        internal Fsm Copy()
        {
            var twins = new Dictionary<NamedVariable, NamedVariable>();
            var copy = new Fsm
            {
                Name = Name,
                StartState = StartState,
                HandleFixedUpdate = HandleFixedUpdate,
                Events = (FsmEvent[])Events?.Clone(),
                GlobalTransitions = Array.ConvertAll(GlobalTransitions ?? [], t => t?.Copy()),
                Variables = Variables?.Copy(twins),
            };
            copy.States = Array.ConvertAll(states, s => s?.Copy(copy, twins));
            return copy;
        }

        /// <summary>The one copy of a variable within a machine copy.</summary>
        internal static NamedVariable Twin(NamedVariable v, Dictionary<NamedVariable, NamedVariable> twins)
        {
            if (v == null) return null;
            if (!twins.TryGetValue(v, out NamedVariable twin)) twins[v] = twin = v.Clone();
            return twin;
        }
    }
}
