/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.FsmObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker
{
    public class FsmObject : NamedVariable
    {
        public Object Value { get; set; }
    }
}
