/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.FsmGameObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker
{
    public class FsmGameObject : NamedVariable
    {
        public GameObject Value { get; set; }
    }
}
