/*
 * Stand-in for the BepInEx loader: BepInEx.Configuration.ConfigEntryBase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        public object BoxedValue { get; set; }
        public ConfigDescription Description { get; set; }
        public object DefaultValue { get; set; }
        public ConfigDefinition Definition { get; set; }
        public void SetSerializedValue(string value) {  }
        public Type SettingType { get; set; }
    }
}
