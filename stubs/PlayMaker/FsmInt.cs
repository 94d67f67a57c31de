/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.FsmInt — a whole-number machine variable: its value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker
{
    /// <summary>A whole-number machine variable.</summary>
    public class FsmInt : NamedVariable
    {
        public int Value { get; set; }
        public FsmInt() {  }
    }
}
