/*
 * Stand-in for the BepInEx loader: BepInEx.Logging.ManualLogSource — a named log source writing
 * "[Level:Source] text" lines to the console.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace BepInEx.Logging
{
    /// <summary>A named source of log lines, written to the console.</summary>
    public class ManualLogSource
    {
        internal ManualLogSource(string sourceName) { SourceName = sourceName; }
        /// <summary>The name shown with each line.</summary>
        internal string SourceName { get; }
        /// <summary>Logs a warning.</summary>
        public void LogWarning(object data) => Log("Warning", data);
        /// <summary>Logs an error.</summary>
        public void LogError(object data) => Log("Error", data);
        /// <summary>Logs a piece of information.</summary>
        public void LogInfo(object data) => Log("Info", data);
        private void Log(string level, object data) => Console.WriteLine("[" + level + ":" + SourceName + "] " + data);
    }
}
