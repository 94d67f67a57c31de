/*
 * Stand-in for the game's own types: CameraShakeManager — runs camera shakes; no camera moves
 * here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>The camera's shakes.</summary>
public class CameraShakeManager : MonoBehaviour
{
    /// <summary>No camera moves here.</summary>
    public void CancelShake(CameraShakeProfile profile) {  }
    /// <summary>No camera moves here.</summary>
    public void DoShake(CameraShakeProfile profile, Object source, bool doFreeze, bool vibrate, bool sendWorldForce) {  }
}
