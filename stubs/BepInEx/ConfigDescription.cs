/*
 * Stand-in for the BepInEx loader: BepInEx.Configuration.ConfigDescription.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags) {  }
        public AcceptableValueBase AcceptableValues { get; set; }
        public string Description { get; set; }
    }
}
