/*
 * Stand-in for the loader's fork of Harmony: the two calls the plug-in makes that Lib.Harmony
 * lacks, handed on to Lib.Harmony.
 */
using System;

namespace HarmonyLib
{
    /// <summary>The loader fork's PatchAll(Type) and UnpatchSelf, on top of Lib.Harmony.</summary>
    public static class HarmonyShim
    {
        /// <summary>Applies the patches one class declares, nested classes included.</summary>
        public static void PatchAll(this Harmony h, Type type)
        {
            h.CreateClassProcessor(type).Patch();
            foreach (var nested in type.GetNestedTypes(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                PatchAll(h, nested);
        }

        /// <summary>Removes every patch made under this instance's Id.</summary>
        public static void UnpatchSelf(this Harmony h) => h.UnpatchAll(h.Id);
    }
}
