/*
 * Stand-in for the BepInEx loader: BepInEx.Configuration.KeyboardShortcut — a key with optional
 * modifier keys, written in a .cfg file as key names joined by " + ". IsDown reads the main key
 * from the engine's Input; the modifiers are kept but not read, since the engine stand-in has no
 * reading of held keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace BepInEx.Configuration
{
    /// <summary>A main key and the modifier keys held with it.</summary>
    public struct KeyboardShortcut : IEquatable<KeyboardShortcut>
    {
        /// <summary>The main key, with any modifiers to hold.</summary>
        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            this.mainKey = mainKey;
            this.modifiers = modifiers ?? Array.Empty<KeyCode>();
        }
        private readonly KeyCode mainKey;
        private readonly KeyCode[] modifiers;
        private KeyCode[] Modifiers => modifiers ?? Array.Empty<KeyCode>();

        /// <summary>Whether the main key went down this frame (the modifiers are not read).</summary>
        public bool IsDown() => Input.GetKeyDown(mainKey);

        /// <summary>The key names, main key first, joined by " + ".</summary>
        internal string Serialize() => string.Join(" + ", new[] { mainKey }.Concat(Modifiers));

        /// <summary>The key names, as Serialize writes them.</summary>
        public override string ToString() => Serialize();

        /// <summary>Reads key names joined by "+", main key first.</summary>
        internal static KeyboardShortcut Deserialize(string text)
        {
            var keys = text.Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim(), true)).ToArray();
            return new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }

        /// <summary>Same main key and modifiers.</summary>
        public bool Equals(KeyboardShortcut other) => mainKey == other.mainKey && Modifiers.SequenceEqual(other.Modifiers);
        /// <inheritdoc/>
        public override bool Equals(object obj) => obj is KeyboardShortcut k && Equals(k);
        /// <inheritdoc/>
        public override int GetHashCode() => HashCode.Combine(mainKey, Modifiers.Length);
    }
}
