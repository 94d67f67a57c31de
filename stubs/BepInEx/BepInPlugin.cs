/*
 * Stand-in for the BepInEx loader: BepInEx.BepInPlugin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) {  }
    }
}
