/*
 * Stand-in for the game's own types: ForceCameraAspect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class ForceCameraAspect : MonoBehaviour
{
    public void SetFovOffset(float offset, float transitionTime, AnimationCurve curve) {  }
}
