/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.FsmString.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker
{
    public class FsmString : NamedVariable
    {
        public static implicit operator FsmString(string v) => default;
        public string Value { get; set; }
    }
}
