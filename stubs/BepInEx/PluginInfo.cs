/*
 * Stand-in for the BepInEx loader: BepInEx.PluginInfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace BepInEx
{
    public class PluginInfo
    {
        public string Location { get; set; }
    }
}
