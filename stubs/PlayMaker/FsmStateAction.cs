/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.FsmStateAction — the base of every
 * action: its state and machine, whether it is enabled and finished, and the hooks its state calls
 * (OnEnter, OnUpdate, OnFixedUpdate, OnLateUpdate, OnExit), which do nothing here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
namespace HutongGames.PlayMaker
{
    /// <summary>One step of a state. An action that never calls <see cref="Finish"/> keeps its state
    /// from finishing.</summary>
    public abstract class FsmStateAction
    {
        /// <summary>A disabled action is skipped by its state. On by default.</summary>
        public bool Enabled { get; set; } = true;
        /// <summary>Set by <see cref="Finish"/>; cleared each time the state is entered.</summary>
        public bool Finished { get; internal set; }
        public Fsm Fsm { get; set; }
        public FsmState State { get; set; }
        /// <summary>The object the action's machine is on.</summary>
        public GameObject Owner => Fsm?.GameObject;

        /// <summary>Ties the action to its state and that state's machine.</summary>
        public virtual void Init(FsmState state) { State = state; Fsm = state.Fsm; }
        /// <summary>Puts the action's fields back to their defaults.</summary>
        public virtual void Reset() {  }
        /// <summary>Marks the action finished: its state no longer steps it.</summary>
        public void Finish() => Finished = true;
        public virtual void OnEnter() {  }
        public virtual void OnUpdate() {  }
        public virtual void OnFixedUpdate() {  }
        public virtual void OnLateUpdate() {  }
        public virtual void OnExit() {  }

        /// <summary>This action for a machine copy: its variables (and arrays of them) replaced by
        /// the copy's own.</summary>
        internal FsmStateAction Copy(Dictionary<NamedVariable, NamedVariable> twins)
        {
            var copy = (FsmStateAction)MemberwiseClone();
            copy.Finished = false;
            for (Type t = GetType(); t != typeof(FsmStateAction); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.GetValue(copy) is NamedVariable v) f.SetValue(copy, Fsm.Twin(v, twins));
                    else if (f.GetValue(copy) is NamedVariable[] vs)
                    {
                        var all = (NamedVariable[])vs.Clone();
                        for (int i = 0; i < all.Length; i++) all[i] = Fsm.Twin(all[i], twins);
                        f.SetValue(copy, all);
                    }
            return copy;
        }
    }
}
