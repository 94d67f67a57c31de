/*
 * Stand-in for the BepInEx loader: BepInEx.Configuration.ConfigFile — a .cfg file of settings.
 * It reads the file when made, binds entries (taking a value found in the file, else the
 * default), and writes every entry grouped by section: on Bind and on a changed value when
 * SaveOnConfigSet is on, on Save, and when made with saveOnInit and no file yet. Values read for
 * keys not bound yet are kept, and written back, until they are bound.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
namespace BepInEx.Configuration
{
    /// <summary>A file of settings, by section and key.</summary>
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        /// <summary>Values read from the file whose keys are not bound yet, as text.</summary>
        private readonly Dictionary<ConfigDefinition, string> orphans = new Dictionary<ConfigDefinition, string>();
        /// <summary>Set while reading, so a value read does not write the file.</summary>
        private bool reading;

        /// <summary>Opens the file at configPath, reading it if it exists, else writing it if saveOnInit.</summary>
        public ConfigFile(string configPath, bool saveOnInit)
        {
            path = Path.GetFullPath(configPath);
            if (File.Exists(path)) Reload();
            else if (saveOnInit) Save();
        }

        /// <summary>Whether setting an entry's value writes the file (on by default).</summary>
        public bool SaveOnConfigSet { get; set; } = true;

        /// <summary>The bound settings.</summary>
        public ICollection<ConfigDefinition> Keys => entries.Keys;

        /// <summary>The bound entry at key.</summary>
        public ConfigEntryBase this[ConfigDefinition key] => entries[key];

        /// <summary>Binds a setting, or returns the entry already bound at section and key.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var definition = new ConfigDefinition(section, key);
            if (entries.TryGetValue(definition, out var bound)) return (ConfigEntry<T>)bound;
            var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
            entries[definition] = entry;
            if (orphans.TryGetValue(definition, out string text))
            {
                orphans.Remove(definition);
                Read(entry, text);
            }
            if (SaveOnConfigSet) Save();
            return entry;
        }

        /// <summary>Binds a setting with a plain description.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>Rereads the file, updating bound entries (which raise SettingChanged if changed).</summary>
        public void Reload()
        {
            orphans.Clear();
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                var definition = new ConfigDefinition(section, line.Substring(0, eq).Trim());
                string text = line.Substring(eq + 1).Trim();
                if (entries.TryGetValue(definition, out var entry)) Read(entry, text);
                else orphans[definition] = text;
            }
        }

        /// <summary>Writes every setting, sections and keys in order.</summary>
        public void Save()
        {
            var rows = entries.Keys.Concat(orphans.Keys)
                .OrderBy(d => d.Section, StringComparer.Ordinal).ThenBy(d => d.Key, StringComparer.Ordinal);
            var text = new StringBuilder();
            string section = null;
            foreach (var d in rows)
            {
                if (d.Section != section)
                {
                    section = d.Section;
                    text.Append('[').Append(section).Append("]\n\n");
                }
                if (entries.TryGetValue(d, out var e))
                {
                    string description = e.Description?.Description;
                    if (!string.IsNullOrEmpty(description))
                        foreach (string line in description.Split('\n'))
                            text.Append("## ").Append(line.TrimEnd('\r')).Append('\n');
                    text.Append("# Setting type: ").Append(e.SettingType.Name).Append('\n');
                    text.Append("# Default value: ").Append(ConfigEntryBase.ToText(e.DefaultValue)).Append('\n');
                    if (e.Description?.AcceptableValues != null)
                        text.Append(e.Description.AcceptableValues.Describe()).Append('\n');
                    text.Append(d.Key).Append(" = ").Append(e.GetSerializedValue()).Append("\n\n");
                }
                else text.Append(d.Key).Append(" = ").Append(orphans[d]).Append("\n\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text.ToString());
        }

        /// <summary>An entry's value changed: the file is written if it saves on set.</summary>
        internal void Changed()
        {
            if (SaveOnConfigSet && !reading) Save();
        }

        /// <summary>Sets an entry from file text without writing the file; text that does not read is left out.</summary>
        private void Read(ConfigEntryBase entry, string text)
        {
            reading = true;
            try { entry.SetSerializedValue(text); }
            catch (Exception) { }
            finally { reading = false; }
        }
    }
}
