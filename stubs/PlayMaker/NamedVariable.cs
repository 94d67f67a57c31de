/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.NamedVariable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker
{
    public abstract class NamedVariable
    {
        public bool UseVariable { get; set; }
    }
}
