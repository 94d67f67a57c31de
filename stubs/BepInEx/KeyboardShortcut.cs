/*
 * Stand-in for the BepInEx loader: BepInEx.Configuration.KeyboardShortcut.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace BepInEx.Configuration
{
    public struct KeyboardShortcut
    {
        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers) {  }
        public bool IsDown() => default;
    }
}
