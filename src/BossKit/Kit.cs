/*
 * Shared state for the kit: a log source and tag, switches a host can replace, and a list of
 * take-backs. The scene-hook helpers subscribe a handler to a Unity scene event and record the
 * matching unsubscribe in that list. Teardown runs the list newest first and then empties it, so
 * it removes every hook it was given. Init is meant to come before logging, since until then Log
 * is a source of the kit's own.
 */
using System;
using System.Collections.Generic;

namespace BossKit
{
    /// <summary>
    /// What the kit writes to the game's log, and what it has to take back.
    /// </summary>
    internal static class Kit
    {
        /// <summary>
        /// Usable before Init; Init swaps in the host's source.
        /// </summary>
        public static BepInEx.Logging.ManualLogSource Log = BepInEx.Logging.Logger.CreateLogSource("BossKit");
        public static string Tag = "BossKit";

        /// <summary>
        /// Whether the kit is switched on at all (the main switch).
        /// </summary>
        public static Func<bool> Enabled = () => true;

        /// <summary>
        /// These switches default to off; a host replaces the delegate to read its own settings.
        /// </summary>
        public static Func<bool> LiveRecipes = () => false;

        public static Func<bool> LogNotes = () => false;

        // What a revoked mod has to take back, in the order it was put in.
        private static readonly List<(string part, Action action)> undo = new();

        /// <summary>
        /// A mod's own detail for its log
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void Info(string text) =>
            Log.LogInfo(text);

        /// <summary>
        /// Hands over the log the kit writes to, and the tag it goes by.
        /// </summary>
        public static void Init(BepInEx.Logging.ManualLogSource log, string tag)
        {
            // A null log is refused outright, since every warning and error path calls Log
            // directly.
            Log = log ?? throw new ArgumentNullException(nameof(log));
            // A blank tag falls back to the default; the tag names the wave object BattleRoom
            // makes, e.g. "Wave BossKit".
            Tag = string.IsNullOrWhiteSpace(tag) ? "BossKit" : tag;
        }

        /// <summary>
        /// Remember how to take back something the mod put into the game;
        /// Teardown runs the take-backs newest first.
        /// </summary>
        public static void OnTeardown(string part, Action action) =>
            undo.Add((part, action));

        /// <summary>
        /// A handler that is taken back when the mod is.
        /// </summary>
        public static void OnSceneLoaded(
            UnityEngine.Events.UnityAction<UnityEngine.SceneManagement.Scene,
                                           UnityEngine.SceneManagement.LoadSceneMode> handler)
        {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += handler;
            // The same delegate instance is recorded for removal, so the take-back unsubscribes
            // exactly this handler.
            OnTeardown("scene hook",
                () => UnityEngine.SceneManagement.SceneManager.sceneLoaded -= handler);
        }

        public static void OnSceneUnloaded(
            UnityEngine.Events.UnityAction<UnityEngine.SceneManagement.Scene> handler)
        {
            UnityEngine.SceneManagement.SceneManager.sceneUnloaded += handler;
            OnTeardown("scene hook",
                () => UnityEngine.SceneManagement.SceneManager.sceneUnloaded -= handler);
        }

        /// <summary>
        /// Whether the player is at the title screen.
        /// </summary>
        public static bool AtTitle =>
            UnityEngine.SceneManagement.SceneManager
                .GetActiveScene().name == "Menu_Title";

        /// <summary>
        /// Runs the take-backs — everything the mods put into the game — and
        /// clears the list.
        /// </summary>
        public static void Teardown()
        {
            var count = 0;
            // Walking backwards undoes the newest first. Each take-back has its own try, so one
            // that throws is logged and the rest still run.
            for (var i = undo.Count - 1; i >= 0; i--)
            {
                try
                {
                    undo[i].action();
                    // Only take-backs that returned are counted: of three where one throws, the
                    // log reads "2 undos".
                    count++;
                }
                catch (Exception error)
                {
                    Log.LogWarning($"kit: tearing down {undo[i].part} failed: {error.Message}");
                }
            }
            // Cleared even after failures, so a second Teardown runs nothing twice.
            undo.Clear();
            Log.LogInfo($"kit: torn down ({count} undos)");
        }

        /// <summary>
        /// Destroys something the mod made, and the texture it paints with.
        /// </summary>
        public static void DestroyMade(UnityEngine.Object made)
        {
            // Unity's null check also catches an object already destroyed.
            if (made == null) return;
            // Destroying a sprite does not destroy the texture it was made from, so the texture
            // goes first.
            if (made is UnityEngine.Sprite sprite && sprite.texture != null)
                UnityEngine.Object.Destroy(sprite.texture);
            UnityEngine.Object.Destroy(made);
        }
    }
}
