/*
 * Stand-in for the BepInEx loader: BepInEx.Configuration.ConfigEntry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace BepInEx.Configuration
{
    public class ConfigEntry<T> : ConfigEntryBase
    {
        public T Value { get; set; }
        public event EventHandler SettingChanged;
    }
}
