/*
 * Stand-in for the BepInEx loader: BepInEx.Logging.Logger.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace BepInEx.Logging
{
    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => default;
    }
}
