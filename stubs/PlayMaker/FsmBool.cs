/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.FsmBool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker
{
    public class FsmBool : NamedVariable
    {
        public bool Value { get; set; }
        public FsmBool() {  }
    }
}
