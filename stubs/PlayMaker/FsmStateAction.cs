/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.FsmStateAction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker
{
    public abstract class FsmStateAction
    {
        public bool Enabled { get; set; }
        public virtual void Reset() {  }
        public void Finish() {  }
        public Fsm Fsm { get; set; }
        public virtual void OnEnter() {  }
        public virtual void OnUpdate() {  }
        public virtual void OnExit() {  }
        public virtual void OnFixedUpdate() {  }
        public FsmState State { get; set; }
    }
}
