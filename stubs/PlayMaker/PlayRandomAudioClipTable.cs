/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.Actions.PlayRandomAudioClipTable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker.Actions
{
    public class PlayRandomAudioClipTable : FsmStateAction
    {
        public FsmObject Table;
    }
}
