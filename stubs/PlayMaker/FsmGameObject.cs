/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.FsmGameObject — a machine variable holding an object: its value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker
{
    /// <summary>A machine variable holding an object.</summary>
    public class FsmGameObject : NamedVariable
    {
        public GameObject Value { get; set; }
    }
}
