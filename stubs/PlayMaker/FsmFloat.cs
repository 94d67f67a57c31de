/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.FsmFloat.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker
{
    public class FsmFloat : NamedVariable
    {
        public float Value { get; set; }
        public FsmFloat() {  }
        public static implicit operator FsmFloat(float v) => default;
    }
}
