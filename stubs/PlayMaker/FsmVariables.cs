/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.FsmVariables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker
{
    public class FsmVariables
    {
        public FsmBool FindFsmBool(string n) => default;
        public FsmFloat FindFsmFloat(string n) => default;
        public FsmString FindFsmString(string n) => default;
        public FsmGameObject FindFsmGameObject(string n) => default;
    }
}
