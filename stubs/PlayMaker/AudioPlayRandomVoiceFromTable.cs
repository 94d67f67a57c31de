/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.Actions.AudioPlayRandomVoiceFromTable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker.Actions
{
    public class AudioPlayRandomVoiceFromTable : FsmStateAction
    {
        public RandomAudioClipTable audioClipTable;
    }
}
