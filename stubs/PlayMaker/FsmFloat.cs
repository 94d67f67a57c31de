/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.FsmFloat — a number machine variable: its value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker
{
    /// <summary>A number machine variable.</summary>
    public class FsmFloat : NamedVariable
    {
        public float Value { get; set; }
        public FsmFloat() {  }
        /// <summary>A variable holding that value.</summary>
        public static implicit operator FsmFloat(float v) => new() { Value = v };
    }
}
