/*
 * Stand-in for the BepInEx loader: BepInEx.Configuration.ConfigEntry — a bound setting of type T.
 * Setting its Value runs it through the acceptable values and, when it changes, raises
 * SettingChanged and saves the file if the file saves on set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace BepInEx.Configuration
{
    /// <summary>A bound setting of type T.</summary>
    public class ConfigEntry<T> : ConfigEntryBase
    {
        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(configFile, definition, typeof(T), defaultValue, description)
        {
            value = (T)ClampValue(defaultValue);
        }
        private T value;
        /// <summary>The current value; a new one is clamped to the acceptable values.</summary>
        public T Value
        {
            get => value;
            set
            {
                var clamped = (T)ClampValue(value);
                if (EqualityComparer<T>.Default.Equals(this.value, clamped)) return;
                this.value = clamped;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                ConfigFile.Changed();
            }
        }
        /// <inheritdoc/>
        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }
        /// <summary>Raised after the value changes.</summary>
        public event EventHandler SettingChanged;
    }
}
