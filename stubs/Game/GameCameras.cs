/*
 * Stand-in for the game's own types: GameCameras — the game's cameras, kept across scenes; the
 * HUD is not drawn here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>The game's cameras; the live ones are instance.</summary>
public class GameCameras : MonoBehaviour
{
    /// <summary>The live cameras, set by their Awake.</summary>
    public static GameCameras instance { get; set; }
    /// <summary>The main camera, set by the host.</summary>
    public Camera mainCamera;
    /// <summary>No HUD is drawn here.</summary>
    public void HUDOut() {  }
    /// <summary>The field-of-view control, set by the host.</summary>
    public ForceCameraAspect forceCameraAspect;
    /// <summary>No HUD is drawn here.</summary>
    public void HUDIn() {  }

    /// <summary>Becomes instance, kept across scene loads.</summary>
    private void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }
}
