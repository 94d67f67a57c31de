/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.Actions.ApplyMusicCue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker.Actions
{
    public class ApplyMusicCue : FsmStateAction
    {
        public FsmObject musicCue;
    }
}
