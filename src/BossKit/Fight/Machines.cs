/*
 * Two Harmony prefixes route into callbacks kept in static dictionaries: one on PlayMakerFSM.Start
 * finds a builder by the object's name and the FSM's name, the other on HealthManager.Hit finds a
 * hook by the object's name. Both return at once while nothing is registered. A throwing callback
 * is caught and logged, so the patched method still runs.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace BossKit.Fight
{
    /// <summary>
    /// Hooks into other enemies' own PlayMaker machines. A builder is registered by object name and FSM
    /// name and applied when that machine starts; a hit hook is registered by object name and runs before
    /// the hit is dealt.
    /// </summary>
    [HarmonyPatch]
    internal static class Machines
    {
        /// <summary>
        /// Keyed by the exact object name and FSM name together.
        /// </summary>
        private static readonly Dictionary<(string, string), Action<PlayMakerFSM>> builders = new();
        private static readonly Dictionary<string, Action<HealthManager, HitInstance>> hits = new();
        /// <summary>
        /// Object names whose hit hook has already failed; later failures from them are not logged.
        /// </summary>
        private static readonly HashSet<string> hitFailed = new();

        /// <summary>Build an object's machine by its object's name and FSM name; it is applied in the
        /// machine's own Start. A later registration for the same names replaces the earlier one.</summary>
        public static void On(string objectName, string fsmName, Action<PlayMakerFSM> build)
            => builders[(objectName, fsmName)] = build;

        /// <summary>Act on an object's hit before it is dealt: a prefix, so the callback sees the health the
        /// hit is then dealt from. A failing callback is logged once per object.</summary>
        public static void OnHit(string objectName, Action<HealthManager, HitInstance> onHit)
            => hits[objectName] = onHit;

        [HarmonyPrefix]
        [HarmonyPatch(typeof(PlayMakerFSM), nameof(PlayMakerFSM.Start))]
        private static void OnFsmStart(PlayMakerFSM __instance)
        {
            if (builders.Count == 0 || __instance == null) return;

            if (!builders.TryGetValue((__instance.gameObject.name, __instance.FsmName), out var build)) return;

            // The build is timed under the object's name, then Rig.Relink runs on the machine; a
            // throwing build skips the relink and is logged.
            try
            { using (BossKit.Core.Clock.Time(__instance.gameObject.name)) { build(__instance); } Rig.Relink(__instance); }
            catch (Exception e) { Kit.Log.LogError($"{__instance.gameObject.name}: building its {__instance.FsmName} machine failed: {e}"); }
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(HealthManager), nameof(HealthManager.Hit))]
        private static void OnHitPrefix(HealthManager __instance, HitInstance hitInstance)
        {
            if (hits.Count == 0 || __instance == null) return;
            var name = __instance.gameObject.name;
            if (!hits.TryGetValue(name, out var onHit)) return;
            try { onHit(__instance, hitInstance); }
            catch (Exception e) { if (hitFailed.Add(name)) Kit.Log.LogError($"{name}: its hit hook failed (logged once): {e}"); }
        }
    }
}
