/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.Actions.CheckAlertRangeByName.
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
