/*
 * Stand-in for the BepInEx loader: BepInEx.Configuration.ConfigDefinition — a setting's section
 * and key, equal to any other with the same two.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace BepInEx.Configuration
{
    /// <summary>Where a setting sits: its section and key.</summary>
    public class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        /// <summary>Names a setting by section and key.</summary>
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }
        /// <summary>The section the setting is listed under.</summary>
        public string Section { get; }
        /// <summary>The setting's name within its section.</summary>
        public string Key { get; }
        /// <summary>Same section and key.</summary>
        public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
        /// <inheritdoc/>
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        /// <inheritdoc/>
        public override int GetHashCode() => HashCode.Combine(Section, Key);
        /// <inheritdoc/>
        public override string ToString() => Section + "." + Key;
    }
}
