/*
 * Stand-in for the game's own types: CameraShakeManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class CameraShakeManager : MonoBehaviour
{
    public void CancelShake(CameraShakeProfile profile) {  }
    public void DoShake(CameraShakeProfile profile, Object source, bool doFreeze, bool vibrate, bool sendWorldForce) {  }
}
