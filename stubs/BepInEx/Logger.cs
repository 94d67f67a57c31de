/*
 * Stand-in for the BepInEx loader: BepInEx.Logging.Logger — makes named log sources.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace BepInEx.Logging
{
    /// <summary>The loader's logging hub.</summary>
    public static class Logger
    {
        /// <summary>A new log source writing under the given name.</summary>
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }
}
