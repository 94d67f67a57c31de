/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.Actions.SetVelocityAsAngle —
 * holds the fields the plug-in reads and writes; it does nothing when its state runs and never finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker.Actions
{
    public class SetVelocityAsAngle : FsmStateAction
    {
        public FsmFloat speed;
    }
}
