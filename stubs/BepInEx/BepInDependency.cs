/*
 * Stand-in for the BepInEx loader: BepInEx.BepInDependency — the attribute naming a plug-in
 * another one needs; the stand-in loader only records it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace BepInEx
{
    /// <summary>Names a plug-in this one depends on.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        /// <summary>Records the dependency's id and how strongly it is needed.</summary>
        public BepInDependency(string DependencyGUID, BepInDependency.DependencyFlags Flags = BepInDependency.DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }
        /// <summary>The id of the plug-in depended on.</summary>
        public string DependencyGUID { get; }
        /// <summary>How strongly it is needed.</summary>
        public DependencyFlags Flags { get; }
        /// <summary>How strongly a dependency is needed.</summary>
        public enum DependencyFlags
        {
            /// <summary>The plug-in does not load without it.</summary>
            HardDependency = 1,
        }
    }
}
