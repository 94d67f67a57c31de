/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.Actions.PlayParticleEmitter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker.Actions
{
    public class PlayParticleEmitter : FsmStateAction
    {
    }
}
