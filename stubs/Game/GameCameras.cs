/*
 * Stand-in for the game's own types: GameCameras.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class GameCameras : MonoBehaviour
{
    public static GameCameras instance { get; set; }
    public Camera mainCamera;
    public void HUDOut() {  }
    public ForceCameraAspect forceCameraAspect;
    public void HUDIn() {  }
}
