/*
 * Stand-in for the BepInEx loader: BepInEx.BepInPlugin — the attribute naming a plug-in; its
 * GUID names the plug-in's .cfg file and its Name the plug-in's log source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace BepInEx
{
    /// <summary>Marks a class as a plug-in and names it.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        /// <summary>Names the plug-in: a unique id, a readable name and its version.</summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
        /// <summary>The plug-in's unique id.</summary>
        public string GUID { get; }
        /// <summary>The plug-in's readable name.</summary>
        public string Name { get; }
        /// <summary>The plug-in's version text.</summary>
        public string Version { get; }
    }
}
