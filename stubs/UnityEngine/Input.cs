/*
 * Stand-in for the Unity engine: UnityEngine.Input — keys read from what the host pressed
 * (Engine.Press): a pressed key is down for the next frame step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>The keyboard as pressed by the host.</summary>
    public static class Input
    {
        private static HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        private static HashSet<KeyCode> down = new HashSet<KeyCode>();

        /// <summary>True during the frame the key went down.</summary>
        public static bool GetKeyDown(KeyCode k) => down.Contains(k);

        /// <summary>Presses a key for the next frame.</summary>
        internal static void Press(KeyCode key) => pressed.Add(key);

        /// <summary>Starts a frame: the keys pressed since the last one are down, the others up.</summary>
        internal static void NextFrame()
        {
            down = pressed;
            pressed = new HashSet<KeyCode>();
        }

        /// <summary>No keys pressed or down.</summary>
        internal static void Reset()
        {
            pressed.Clear();
            down.Clear();
        }
    }
}
