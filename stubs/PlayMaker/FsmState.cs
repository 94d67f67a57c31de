/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.FsmState — one state: its name,
 * actions and transitions. Entering runs each enabled action's OnEnter in order, stopping as soon as
 * one of them moves the machine on; each frame step runs the entered actions not yet finished; once
 * every entered action has finished the state sends FINISHED; leaving runs OnExit of every action
 * it entered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker
{
    /// <summary>A state of a machine, with the actions it runs and the transitions out of it.</summary>
    public class FsmState
    {
        /// <summary>The actions entered on the current visit, in order.</summary>
        private readonly List<FsmStateAction> entered = new();
        /// <summary>Counts visits, so a run started on one visit stops when the state is entered again.</summary>
        private int visits;
        private bool finished;

        public FsmState() { }
        /// <summary>A state of that machine.</summary>
        public FsmState(Fsm fsm) { Fsm = fsm; }

        public string Name { get; set; }
        /// <summary>The machine the state belongs to.</summary>
        public Fsm Fsm { get; set; }
        public FsmStateAction[] Actions { get; set; } = [];
        public FsmTransition[] Transitions { get; set; } = [];

        internal void Enter(Fsm fsm)
        {
            Fsm = fsm;
            int visit = ++visits;
            entered.Clear();
            finished = false;
            foreach (FsmStateAction a in Actions ?? [])
            {
                if (a == null || !a.Enabled) continue;
                a.Init(this);
                a.Finished = false;
                entered.Add(a);
                a.OnEnter();
                if (Left(visit)) return;
            }
            SendFinished();
        }

        /// <summary>One step of every entered action that is enabled and not finished.</summary>
        internal void Run(Action<FsmStateAction> step)
        {
            if (finished) return;
            int visit = visits;
            foreach (FsmStateAction a in entered.ToArray())
            {
                if (a.Finished || !a.Enabled) continue;
                step(a);
                if (Left(visit)) return;
            }
            SendFinished();
        }

        internal void Exit()
        {
            foreach (FsmStateAction a in entered.ToArray()) a.OnExit();
            entered.Clear();
        }

        private bool Left(int visit) => Fsm.ActiveState != this || visits != visit;

        private void SendFinished()
        {
            if (finished || entered.Exists(a => !a.Finished)) return;
            finished = true;
            Fsm.Event(FsmEvent.Finished);
        }

        /// <summary>This state for a machine copy (see <see cref="Fsm"/>), its actions tied to it.</summary>
        internal FsmState Copy(Fsm owner, Dictionary<NamedVariable, NamedVariable> twins)
        {
            var copy = new FsmState(owner) { Name = Name, Transitions = Array.ConvertAll(Transitions ?? [], t => t?.Copy()) };
            copy.Actions = Array.ConvertAll(Actions ?? [], a => a?.Copy(twins));
            foreach (FsmStateAction a in copy.Actions) a?.Init(copy);
            return copy;
        }
    }
}
