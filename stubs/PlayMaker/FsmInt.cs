/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.FsmInt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker
{
    public class FsmInt : NamedVariable
    {
        public int Value { get; set; }
        public FsmInt() {  }
    }
}
