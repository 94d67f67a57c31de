/*
 * Stand-in for the BepInEx loader: BepInEx.BepInDependency — the attribute naming a plug-in
 * another one needs; the stand-in loader loads no other plug-ins and ignores it.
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
        /// <summary>Names the dependency and how strongly it is needed; the stand-in loader checks neither.</summary>
        public BepInDependency(string DependencyGUID, BepInDependency.DependencyFlags Flags = BepInDependency.DependencyFlags.HardDependency) {  }
        /// <summary>How strongly a dependency is needed.</summary>
        public enum DependencyFlags
        {
            /// <summary>The plug-in does not load without it.</summary>
            HardDependency = 1,
        }
    }
}
