/*
 * Stand-in for the game's own types: GlobalSettings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public static class GlobalSettings
{
    public static class Camera
    {
        public static CameraShakeProfile BigShake { get; set; }
        public static CameraShakeProfile MedRumble { get; set; }
        public static CameraShakeManager MainCameraShakeManager { get; set; }
    }
}
