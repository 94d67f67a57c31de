/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.FsmBool — a true/false machine variable: its value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker
{
    /// <summary>A true/false machine variable.</summary>
    public class FsmBool : NamedVariable
    {
        public bool Value { get; set; }
        public FsmBool() {  }
    }
}
