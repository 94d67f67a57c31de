/*
 * Stand-in for the BepInEx loader: BepInEx.BaseUnityPlugin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ManualLogSource Logger { get; set; }
        public ConfigFile Config { get; set; }
        public PluginInfo Info { get; set; }
    }
}
