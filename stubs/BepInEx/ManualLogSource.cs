/*
 * Stand-in for the BepInEx loader: BepInEx.Logging.ManualLogSource.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public void LogWarning(object data) {  }
        public void LogError(object data) {  }
        public void LogInfo(object data) {  }
    }
}
