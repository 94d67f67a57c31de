/*
 * Stand-in for the BepInEx loader: BepInEx.Configuration.ConfigDescription — a setting's
 * description text and the values it accepts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace BepInEx.Configuration
{
    /// <summary>What a setting is for and which values it takes.</summary>
    public class ConfigDescription
    {
        /// <summary>Describes a setting; acceptableValues, if given, limits its values.</summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }
        /// <summary>The values the setting takes, or null for any.</summary>
        public AcceptableValueBase AcceptableValues { get; }
        /// <summary>The description text.</summary>
        public string Description { get; }
    }
}
