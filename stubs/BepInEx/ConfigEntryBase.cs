/*
 * Stand-in for the BepInEx loader: BepInEx.Configuration.ConfigEntryBase — a bound setting seen
 * without its type: its place, description, default and current value, boxed or as .cfg text.
 * It also holds the text form the .cfg file uses for each supported type (bool, int, float,
 * string, enums, KeyboardShortcut).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
namespace BepInEx.Configuration
{
    /// <summary>A bound setting, whatever its type.</summary>
    public abstract class ConfigEntryBase
    {
        /// <summary>Made by a config file binding a setting.</summary>
        internal ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description;
        }
        /// <summary>The file the setting belongs to.</summary>
        internal ConfigFile ConfigFile { get; }
        /// <summary>The current value, boxed; setting it sets the typed value.</summary>
        public abstract object BoxedValue { get; set; }
        /// <summary>What the setting is for and the values it takes.</summary>
        public ConfigDescription Description { get; }
        /// <summary>The value given when it was bound.</summary>
        public object DefaultValue { get; }
        /// <summary>Where the setting sits.</summary>
        public ConfigDefinition Definition { get; }
        /// <summary>Sets the value from its .cfg text; throws if the text does not read as the setting's type.</summary>
        public void SetSerializedValue(string value) => BoxedValue = FromText(value, SettingType);
        /// <summary>The value as .cfg text.</summary>
        public string GetSerializedValue() => ToText(BoxedValue);
        /// <summary>The type of the value.</summary>
        public Type SettingType { get; }

        /// <summary>The value passed through the description's acceptable values, if any.</summary>
        private protected object ClampValue(object value) =>
            Description?.AcceptableValues != null ? Description.AcceptableValues.Clamp(value) : value;

        /// <summary>A value as .cfg text.</summary>
        internal static string ToText(object value) => value switch
        {
            null => "",
            bool b => b ? "true" : "false",
            KeyboardShortcut k => k.Serialize(),
            IConvertible c => c.ToString(CultureInfo.InvariantCulture),
            _ => value.ToString(),
        };

        /// <summary>.cfg text read as a value of the given type.</summary>
        internal static object FromText(string text, Type type)
        {
            text = text.Trim();
            if (type == typeof(string)) return text;
            if (type == typeof(KeyboardShortcut)) return KeyboardShortcut.Deserialize(text);
            if (type.IsEnum) return Enum.Parse(type, text, true);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
