/*
 * Stand-in for the BepInEx loader: BepInEx.BaseUnityPlugin — the base of a plug-in component.
 * On creation it reads the class's BepInPlugin attribute and sets up the plug-in's log source
 * (named after Name), its config file (Paths.ConfigPath/GUID.cfg, written at once if new) and its
 * info (the assembly's location).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
namespace BepInEx
{
    /// <summary>A plug-in: a component with its own log, config file and info.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>Sets up the log, config and info from the class's BepInPlugin attribute.</summary>
        protected BaseUnityPlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>()
                ?? throw new InvalidOperationException(GetType().FullName + " has no BepInPlugin attribute");
            Logger = BepInEx.Logging.Logger.CreateLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), true);
            Info = new PluginInfo { Location = GetType().Assembly.Location };
        }
        /// <summary>The plug-in's log source, named after its Name.</summary>
        public ManualLogSource Logger { get; }
        /// <summary>The plug-in's own config file.</summary>
        public ConfigFile Config { get; }
        /// <summary>What the loader knows of the plug-in.</summary>
        public PluginInfo Info { get; }
    }
}
