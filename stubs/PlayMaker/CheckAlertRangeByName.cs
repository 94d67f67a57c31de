/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.Actions.CheckAlertRangeByName —
 * a plain action the plug-in finds by type; it does nothing when its state runs and never finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker.Actions
{
    public class CheckAlertRangeByName : FsmStateAction
    {
    }
}
