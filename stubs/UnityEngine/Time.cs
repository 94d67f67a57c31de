/*
 * Stand-in for the Unity engine: UnityEngine.Time — the clock, advanced by the engine's frame step
 * (Engine.Step): frame time, frame count and one fixed step per frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>The engine's clock.</summary>
    public static class Time
    {
        /// <summary>Seconds the current frame stands for; the fixed step's length during FixedUpdate.</summary>
        public static float deltaTime { get; internal set; }

        /// <summary>Game seconds since the start.</summary>
        public static float time { get; internal set; }

        /// <summary>The length of the fixed step.</summary>
        public static float fixedDeltaTime { get; set; } = 0.02f;

        /// <summary>Seconds of fixed steps run so far.</summary>
        public static float fixedTime { get; internal set; }

        /// <summary>Frames stepped so far.</summary>
        public static int frameCount { get; internal set; }

        /// <summary>Real seconds since the start (the frame steps' total here).</summary>
        public static float realtimeSinceStartup { get; internal set; }

        /// <summary>The current frame's seconds, unscaled.</summary>
        public static float unscaledDeltaTime { get; internal set; }

        /// <summary>Back to the start: no frames, no time, the default fixed step.</summary>
        internal static void Reset()
        {
            deltaTime = time = fixedTime = realtimeSinceStartup = unscaledDeltaTime = 0f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }

        /// <summary>Starts a frame of dt seconds.</summary>
        internal static void Advance(float dt)
        {
            frameCount++;
            deltaTime = unscaledDeltaTime = dt;
            time += dt;
            realtimeSinceStartup += dt;
        }
    }
}
