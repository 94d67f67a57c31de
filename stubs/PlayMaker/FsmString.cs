/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.FsmString — a text machine variable: its value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker
{
    /// <summary>A text machine variable.</summary>
    public class FsmString : NamedVariable
    {
        public string Value { get; set; }
        /// <summary>A variable holding that value.</summary>
        public static implicit operator FsmString(string v) => new() { Value = v };
    }
}
