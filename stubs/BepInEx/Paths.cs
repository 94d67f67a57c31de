/*
 * Stand-in for the BepInEx loader: BepInEx.Paths — the folders the loader keeps configs and
 * plug-ins in, set by the host (by default folders under the current directory).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
namespace BepInEx
{
    /// <summary>The loader's folders; a host may point them elsewhere.</summary>
    public static class Paths
    {
        /// <summary>Where plug-ins' .cfg files are kept.</summary>
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
        /// <summary>Where plug-ins are installed.</summary>
        public static string PluginPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "plugins");
    }
}
