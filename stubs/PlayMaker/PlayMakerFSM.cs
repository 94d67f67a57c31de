/*
 * Stand-in for the PlayMaker state machines: PlayMakerFSM — the component that runs a machine on its
 * object. Start (a real method, so a Harmony prefix can patch it) enters the start state; Update,
 * FixedUpdate and LateUpdate step the active state; SendEvent sends an event by name. A clone of the
 * component (Object.Instantiate shares the original's machine) is given a copy of its own the first
 * time its machine is read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
/// <summary>Runs a PlayMaker machine on its object.</summary>
public class PlayMakerFSM : MonoBehaviour
{
    private Fsm fsm = new();

    /// <summary>A component with an empty machine of its own.</summary>
    public PlayMakerFSM() { fsm.FsmComponent = this; }

    /// <summary>Sends the event of that name to the machine.</summary>
    public void SendEvent(string eventName) => Fsm.Event(FsmEvent.GetFsmEvent(eventName));
    /// <summary>The machine. One still belonging to another component (this one's original, when
    /// this is a clone) is first copied.</summary>
    public Fsm Fsm
    {
        get
        {
            if ((object)fsm.FsmComponent != this)
            {
                fsm = fsm.Copy();
                fsm.FsmComponent = this;
            }
            return fsm;
        }
        set { fsm = value; fsm.FsmComponent = this; }
    }
    public FsmVariables FsmVariables => Fsm.Variables;
    /// <summary>The machine on the object with that name, or null.</summary>
    public static PlayMakerFSM FindFsmOnGameObject(GameObject go, string fsmName)
        => go == null ? null : Array.Find(go.GetComponents<PlayMakerFSM>(), f => f.FsmName == fsmName);
    /// <summary>The active state's name; null before Start.</summary>
    public string ActiveStateName => Fsm.ActiveStateName;
    public string FsmName { get => Fsm.Name; set => Fsm.Name = value; }
    public FsmState[] FsmStates => Fsm.States;
    /// <summary>Enters the machine's start state, once.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() { Fsm.Start(); }
    private void Update() => Fsm.Update();
    private void FixedUpdate() => Fsm.FixedUpdate();
    private void LateUpdate() => Fsm.LateUpdate();
}
