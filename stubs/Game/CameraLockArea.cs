/*
 * Stand-in for the game's own types: CameraLockArea.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class CameraLockArea : MonoBehaviour
{
    public float cameraXMax;
    public float cameraXMin;
}
