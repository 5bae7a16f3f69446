// Stand-in for BepInEx (ConfigFile): a plug-in's settings, bound once per section and key. Kept in
// memory only, so every run starts from the defaults.
using System;
using System.Collections.Generic;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new();

        /// <summary>
        /// Returns the entry of that section and key, creating it with the default value the first
        /// time; binding the same key again with another type throws.
        /// </summary>
        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            if (_entries.TryGetValue(configDefinition, out var existing))
            {
                return existing as ConfigEntry<T> ?? throw new ArgumentException(
                    $"The setting {configDefinition} is already bound with the type {existing.SettingType.Name}");
            }
            var entry = new ConfigEntry<T>(configDefinition, defaultValue, configDescription);
            _entries[configDefinition] = entry;
            return entry;
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null) =>
            Bind(new ConfigDefinition(section, key), defaultValue, configDescription);
    }
}
