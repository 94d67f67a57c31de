/*
 * Stand-in for the BepInEx loader: BepInEx.Configuration.ConfigDefinition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace BepInEx.Configuration
{
    public class ConfigDefinition
    {
        public string Section { get; set; }
        public string Key { get; set; }
    }
}
