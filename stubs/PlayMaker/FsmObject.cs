/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.FsmObject — a machine variable holding an engine object (a cue, a snapshot, a table): its value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker
{
    /// <summary>A machine variable holding an engine object (a cue, a snapshot, a table).</summary>
    public class FsmObject : NamedVariable
    {
        public Object Value { get; set; }
    }
}
