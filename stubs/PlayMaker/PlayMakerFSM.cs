/*
 * Stand-in for the PlayMaker state machines: PlayMakerFSM.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class PlayMakerFSM : MonoBehaviour
{
    public void SendEvent(string eventName) {  }
    public Fsm Fsm { get; set; }
    public FsmVariables FsmVariables { get; set; }
    public static PlayMakerFSM FindFsmOnGameObject(GameObject go, string fsmName) => default;
    public string ActiveStateName { get; set; }
    public string FsmName { get; set; }
    public FsmState[] FsmStates { get; set; }
    public void Start() {  }
}
