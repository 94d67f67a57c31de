/*
 * Stand-in for the game's own types: GlobalSettings — the game's shared settings: the camera's
 * shake profiles by name and its shake manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>The game's shared settings.</summary>
public static class GlobalSettings
{
    /// <summary>The camera's settings.</summary>
    public static class Camera
    {
        private static readonly Dictionary<string, CameraShakeProfile> profiles = new();

        /// <summary>A big shake.</summary>
        public static CameraShakeProfile BigShake => Profile(nameof(BigShake));
        /// <summary>A medium rumble.</summary>
        public static CameraShakeProfile MedRumble => Profile(nameof(MedRumble));
        /// <summary>The shake of an enemy's death.</summary>
        public static CameraShakeProfile EnemyKillShake => Profile(nameof(EnemyKillShake));
        /// <summary>A small shake.</summary>
        public static CameraShakeProfile SmallShake => Profile(nameof(SmallShake));
        /// <summary>A small rumble.</summary>
        public static CameraShakeProfile SmallRumble => Profile(nameof(SmallRumble));
        /// <summary>A tiny shake.</summary>
        public static CameraShakeProfile TinyShake => Profile(nameof(TinyShake));
        /// <summary>The shake manager on the main camera; null without one.</summary>
        public static CameraShakeManager MainCameraShakeManager
            => GameCameras.instance != null && GameCameras.instance.mainCamera != null
                ? GameCameras.instance.mainCamera.GetComponent<CameraShakeManager>() : null;

        /// <summary>The profile of that name, made again when the one held was destroyed.</summary>
        private static CameraShakeProfile Profile(string name)
        {
            if (!profiles.TryGetValue(name, out var profile) || profile == null)
                profiles[name] = profile = new CameraShakeProfile { name = name };
            return profile;
        }
    }
}
