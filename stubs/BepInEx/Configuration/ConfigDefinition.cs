// Stand-in for BepInEx (ConfigDefinition): the section and key that name one setting.
using System;

namespace BepInEx.Configuration
{
    public class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public ConfigDefinition(string section, string key)
        {
            // BepInEx also rejects edge whitespace and characters such as '=' or '['; only
            // blankness is checked here.
            if (string.IsNullOrWhiteSpace(section)) throw new ArgumentException("Section is blank", nameof(section));
            if (string.IsNullOrWhiteSpace(key)) throw new ArgumentException("Key is blank", nameof(key));
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }

        public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => (Section, Key).GetHashCode();
        public override string ToString() => Section + "." + Key;
    }
}
