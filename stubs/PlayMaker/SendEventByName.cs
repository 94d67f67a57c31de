/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.Actions.SendEventByName.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker.Actions
{
    public class SendEventByName : FsmStateAction
    {
    }
}
