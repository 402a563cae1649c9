// Stand-in for the BepInEx mod loader's configuration (BepInEx.Configuration): settings bound from a
// config file in the loader's format, with "[Section]" lines and "Key = value" lines ("#" starts a
// comment), booleans as true/false and colours as RRGGBBAA hex.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<(string, string), string> m_fileValues = new Dictionary<(string, string), string>();
        private readonly Dictionary<(string, string), ConfigEntryBase> m_entries = new Dictionary<(string, string), ConfigEntryBase>();

        public ConfigFile(string configPath)
        {
            if (!File.Exists(configPath)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(configPath))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith('[') && line.EndsWith(']'))
                    section = line[1..^1].Trim();
                else if (!line.StartsWith('#') && equals > 0)
                    m_fileValues[(section, line[..equals].Trim())] = line[(equals + 1)..].Trim();
            }
        }

        // The entry takes the file's value where the file has one, else its default.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntry<T> entry = new ConfigEntry<T>(defaultValue);
            if (m_fileValues.TryGetValue((section, key), out string text)) entry.SetSerializedValue(text);
            m_entries[(section, key)] = entry;
            return entry;
        }

        public ConfigEntryBase this[string section, string key] => m_entries[(section, key)];
    }

    public abstract class ConfigEntryBase
    {
        // Parses the text as the file holds it; a value that does not parse is reported and ignored.
        public abstract void SetSerializedValue(string value);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        internal ConfigEntry(T defaultValue)
        {
            Value = defaultValue;
        }

        public T Value { get; set; }

        public override void SetSerializedValue(string value)
        {
            try
            {
                Value = typeof(T) == typeof(Color) ? (T)(object)ParseColor(value)
                    : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                Console.WriteLine($"[Warning:  BepInEx] \"{value}\" is no {typeof(T).Name} and is ignored");
            }
        }

        private static Color ParseColor(string hex)
        {
            if (hex.Length != 6 && hex.Length != 8) throw new FormatException();
            uint rgba = uint.Parse(hex.Length == 6 ? hex + "FF" : hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return new Color((rgba >> 24) / 255f, (rgba >> 16 & 0xFF) / 255f, (rgba >> 8 & 0xFF) / 255f, (rgba & 0xFF) / 255f);
        }
    }
}
