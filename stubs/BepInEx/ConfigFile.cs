/*
 * Stand-in for the BepInEx loader: BepInEx.Configuration.ConfigFile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null) => default;
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) => default;
        public ICollection<ConfigDefinition> Keys { get; set; }
        public ConfigFile(string configPath, bool saveOnInit) {  }
        public bool SaveOnConfigSet { get; set; }
        public ConfigEntryBase this[ConfigDefinition key] { get => default; set { } }
    }
}
