/*
 * Stand-in for the BepInEx loader: BepInEx.BepInDependency.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace BepInEx
{
    public class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID, BepInDependency.DependencyFlags Flags = BepInDependency.DependencyFlags.HardDependency) {  }
        public enum DependencyFlags
        {
            HardDependency,
        }
    }
}
