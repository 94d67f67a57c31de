/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.Actions.FaceObjectV2.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker.Actions
{
    public class FaceObjectV2 : FsmStateAction
    {
    }
}
