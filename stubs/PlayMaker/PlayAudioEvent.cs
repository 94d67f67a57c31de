/*
 * Stand-in for the PlayMaker state machines: PlayAudioEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class PlayAudioEvent : FsmStateAction
{
    public FsmObject audioClip;
}
