/*
 * Stand-in for the PlayMaker state machines: PlayAudioEvent —
 * holds the fields the plug-in reads and writes; it does nothing when its state runs and never finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class PlayAudioEvent : FsmStateAction
{
    public FsmObject audioClip;
}
