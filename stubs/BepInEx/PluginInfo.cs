/*
 * Stand-in for the BepInEx loader: BepInEx.PluginInfo — what the loader knows of a loaded plug-in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace BepInEx
{
    /// <summary>A loaded plug-in's details.</summary>
    public class PluginInfo
    {
        /// <summary>The path of the plug-in's assembly file.</summary>
        public string Location { get; internal set; }
    }
}
