/*
 * Stand-in for the Unity engine: UnityEngine.LayerMask — layer names and masks. The named layers
 * are the engine's built-in ones and those the code names: 8 Terrain (the ground its casts hit)
 * and 13 Interactive Object Detector. Every other layer is unnamed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>Layer names and masks of layer bits.</summary>
    public struct LayerMask
    {
        private static readonly string[] names = Names();

        /// <summary>The mask with the bit of each named layer set; unknown names add nothing.</summary>
        public static int GetMask(params string[] names)
        {
            int mask = 0;
            foreach (string name in names)
            {
                int layer = Array.IndexOf(LayerMask.names, name);
                if (!string.IsNullOrEmpty(name) && layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
        /// <summary>The name of a layer, or "" when it has none.</summary>
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? names[layer] : "";

        private static string[] Names()
        {
            var n = new string[32];
            for (int i = 0; i < n.Length; i++) n[i] = "";
            n[0] = "Default";
            n[1] = "TransparentFX";
            n[2] = "Ignore Raycast";
            n[4] = "Water";
            n[5] = "UI";
            n[8] = "Terrain";
            n[13] = "Interactive Object Detector";
            return n;
        }
    }
}
