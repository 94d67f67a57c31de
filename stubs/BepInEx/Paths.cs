/*
 * Stand-in for the BepInEx loader: BepInEx.Paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace BepInEx
{
    public static class Paths
    {
        public static string ConfigPath { get; set; }
        public static string PluginPath { get; set; }
    }
}
